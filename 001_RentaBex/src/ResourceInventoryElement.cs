using UnityEngine;

/// <summary>
/// One good in a player's inventory panel: its count and where its floating score appears.
/// </summary>
public class ResourceInventoryElement : MonoBehaviour
{
    public ETradersResources m_ResourceType = ETradersResources.None;
    public TMPro.TextMeshProUGUI m_CountText;
    public Transform m_ResourcesScoreFXContent;
    public GameObject m_ShineObject;

    private int m_Count;

    public int Count
    {
        get { return m_Count; }
    }

    public void SetCount(int aCount)
    {
        m_Count = aCount;
        if (m_CountText != null)
        {
            m_CountText.text = aCount.ToString();
        }
    }

    public void Shine()
    {
        if (m_ShineObject != null)
        {
            m_ShineObject.SetActive(false);
            m_ShineObject.SetActive(true);
        }
    }
}
