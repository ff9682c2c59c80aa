/*
 * Keeps a compass marker on the HUD that follows a world-space target. Each frame the target is
 * projected to the screen through the gameplay camera, mapped back into the HUD plane through the
 * screen camera, clamped to a radius and eased toward that spot. An arrow points at the target
 * only while it lies outside the radius, and the compass fades out as the distance nears the
 * radius. ActiveCompass and RemoveCompass set the target and visibility, SetCompass supplies the
 * gameplay camera, and Update does nothing until the compass, target and camera are all set.
 */
using UnityEngine;
using TMPro;

public class HudCompass : MonoBehaviour
{

    [SerializeField]
    private float m_RadiusCompass;
    [SerializeField]
    private float m_UiPixelUnit = 100f;
    [SerializeField]
    private float m_Speed = 0.5f;
    /// <summary>
    /// Half the width of the fade band centred on m_RadiusCompass; Start derives the fade
    /// thresholds from it.
    /// </summary>
    [SerializeField]
    private float m_NearToTarget;


    [SerializeField]
    private GameObject m_Compass;

    [SerializeField]
    private Transform m_ArrowCompass;

    [SerializeField]
    private TextMeshProUGUI m_LabelPoints;

    [SerializeField]
    private Transform m_Target;
    [SerializeField]
    private Camera m_GamePlayCamera;
    [SerializeField]
    private Camera m_ScreenCamera;

    private CanvasGroup m_CanvasGroup;

    /// <summary>
    /// Derived once in Start, so later changes to radius or near value do not move the fade band.
    /// Example: radius 2 and near 0.5 give a total of 1, a max of 2.5 and a min of 1.5.
    /// </summary>
    private float m_TotalDistNear;
    private float m_MaxDist;
    private float m_MinDist;

    // Start is called before the first frame update
    void Start()
    {
        if (m_Compass == null)
        {
            Debug.LogError("HudCompass::Start no abbot compass");
        }
        else
        {
            // Update writes the fade alpha to this CanvasGroup.
            m_CanvasGroup = m_Compass.GetComponent<CanvasGroup>();
        }

        if (m_ArrowCompass == null)
        {
            Debug.LogError("HudCompass::Start no arrow");
        }

        if (m_LabelPoints == null)
        {
            Debug.LogError("HudCompass::Start no label points");
        }

        m_TotalDistNear = m_NearToTarget * 2f;
        m_MaxDist = m_RadiusCompass + m_NearToTarget;
        m_MinDist = m_RadiusCompass - m_NearToTarget;
    }

    /// <summary>
    /// Reparents the compass under this object and restores an identity local transform.
    /// ActiveCompass calls it after activating, so the compass starts at the centre and then eases
    /// out.
    /// </summary>
    void ResetCompass()
    {
        m_Compass.transform.parent = transform;
        m_Compass.transform.localPosition = Vector3.zero;
        m_Compass.transform.localRotation = Quaternion.identity;
        m_Compass.transform.localScale = Vector3.one;
    }

    public void SetCompass(Camera aGamePlayCamera)
    {
        m_GamePlayCamera = aGamePlayCamera;
    }

    public void ActiveCompass(EMeepleType aType, Transform aTarget, int aPoints)
    {
        m_Target = aTarget;
        
        m_Compass.SetActive(true);

        UpdatePoints(aPoints);
        ResetCompass();
    }

    public void RemoveCompass()
    {
        ResetCompass();
        m_Compass.SetActive(false);
        m_Target = null;
        UpdatePoints(0);
    }

    public void UpdatePoints(int aPoints)
    {
        m_LabelPoints.text = aPoints.ToString();
    }

    /// <summary>
    /// For points on or behind the camera plane, removes 1.01 times their component along forward.
    /// With a dot of -10 this leaves a dot of 0.1, so the point sits just in front of the plane and
    /// keeps its sideways offset. A dot of exactly 0 leaves the point unchanged.
    /// </summary>
    public Vector2 WorldToScreenPointProjected(Camera camera, Vector3 worldPos)
    {
        Vector3 camNormal = camera.transform.forward;
        Vector3 vectorFromCam = worldPos - camera.transform.position;
        float camNormDot = Vector3.Dot(camNormal, vectorFromCam);
        if (camNormDot <= 0)
        {
            // we are behind the camera forward facing plane, project the position in front of the plane
            const float klowPositive = 1.01f;
            Vector3 proj = camNormal * camNormDot * klowPositive;
            worldPos = camera.transform.position + (vectorFromCam - proj);
        }

        return RectTransformUtility.WorldToScreenPoint(camera, worldPos);
    }

    public void Update()
    {
        if (m_Compass != null && m_Target != null && m_GamePlayCamera != null)
        {
            // The compass is frozen while the game is loading.
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading)
            {
                return;
            }
            if (!m_Compass.activeSelf)
            {
                return;
            }

            Vector3 screenPoint = WorldToScreenPointProjected(m_GamePlayCamera, m_Target.position);
            Vector3 posTarget = m_ScreenCamera.ScreenToWorldPoint(screenPoint);
            // Flattens the mapped point onto the HUD's plane so the distance and direction ignore
            // depth.
            posTarget.z = transform.position.z;

            Vector3 posLocal = transform.InverseTransformPoint(posTarget);

            float dist = Vector3.Distance(transform.position, posTarget);
            // The direction is scaled by min(dist, radius), so the marker never leaves the circle.
            // Example: radius 2, dist 5, unit 100 gives a local offset of length 200.
            posLocal = dist > m_RadiusCompass ? posLocal.normalized * m_RadiusCompass : posLocal.normalized * dist;
            posLocal *= m_UiPixelUnit;
            // Using deltaTime times m_Speed as the blend covers about 0.8% of the remaining gap
            // per frame at 60 fps, which gives smoothing that slows as it nears the point.
            m_Compass.transform.localPosition = Vector3.Lerp(m_Compass.transform.localPosition, posLocal, Time.deltaTime * m_Speed);

            if (m_ArrowCompass != null)
            {
                // The arrow is hidden inside the radius. Outside it, the arrow's up axis points
                // from the HUD centre toward the target.
                if (dist < m_RadiusCompass)
                {
                    m_ArrowCompass.gameObject.SetActive(false);
                }
                else
                {
                    m_ArrowCompass.gameObject.SetActive(true);
                    Vector3 look = (posTarget - transform.position).normalized;
                    m_ArrowCompass.up = look;
                }
            }

            // Alpha is 1 beyond max, 0 at or below min, and falls linearly in between. Example
            // with radius 2 and near 0.5: dist 2.25 gives 0.25 / 1 = 0.25, so alpha is 0.75. With
            // near 0, max equals min and the alpha cuts straight from 1 to 0.
            if (dist > m_MaxDist)
            {
                m_CanvasGroup.alpha = 1f;
            }
            else if (dist > m_MinDist)
            {
                float currentDist = m_MaxDist - dist;
                float fadeValue = currentDist / m_TotalDistNear;
                fadeValue = Mathf.Clamp01(fadeValue);
                m_CanvasGroup.alpha = 1f - fadeValue;
            }
            else
            {
                m_CanvasGroup.alpha = 0f;
            }
        }
    }
}
