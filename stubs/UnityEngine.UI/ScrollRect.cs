// Stand-in for the Unity engine's UI: a scroll view with its content and scroll positions.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Stores a clamped scroll position instead of deriving it from the content and viewport as
    /// Unity does. Reading content when none is set makes a child object.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        private Vector2 m_NormalizedPosition = new Vector2(0.0f, 1.0f);

        public RectTransform content
        {
            get
            {
                if (m_Content == null)
                {
                    GameObject child = new GameObject("Content");
                    child.transform.SetParent(transform, false);
                    m_Content = (RectTransform)child.transform;
                }
                return m_Content;
            }
            set { m_Content = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }
    }
}
