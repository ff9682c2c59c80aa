// Stand-in for the Unity engine: Ray, RaycastHit, Collider and Physics (a raycast hits the object the host's pointer is on).
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        /// <summary>Hits the Input.pointerTarget object (its Collider, one added if it has none) when it lies in the layer mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            GameObject target = Input.pointerTarget;
            // The ray and maxDistance are never used, unlike Unity, which casts along the ray
            // against colliders; here only the pointer's object can be hit, and its collider's
            // enabled and isTrigger flags are not checked.
            if (target == null || !target.activeInHierarchy || (layerMask & (1 << target.layer)) == 0)
            {
                return false;
            }
            // Unity never adds components during a query; here a target without a Collider is
            // given a BoxCollider.
            Collider collider = target.GetComponent<Collider>() ?? target.AddComponent<BoxCollider>();
            hitInfo.collider = collider;
            // The target's position and a normal facing back along the ray stand in for the
            // surface point and normal Unity reports.
            hitInfo.point = target.transform.position;
            hitInfo.normal = -ray.direction;
            hitInfo.distance = Vector3.Distance(ray.origin, target.transform.position);
            return true;
        }

        public static bool Raycast(Ray ray, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray)
        {
            RaycastHit hit;
            return Raycast(ray, out hit);
        }
    }
}
