/*
 * Shows a chat message in a panel and closes the panel once m_DelayInSeconds have elapsed. Text
 * set while the object is inactive is buffered and applied on enable, which also restarts the
 * timer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LastChatMessage : MonoBehaviour
{
    [SerializeField]
    private Image m_ProfileImage;

    [SerializeField]
    private TextMeshProUGUI m_MessageBody;

    [SerializeField]
    private PanelController m_Panel;

    [SerializeField]
    private float m_DelayInSeconds;

    private string m_Text;
    private Sprite m_Sprite;
    private bool m_Showing;
    private float m_Elapsed;

    public void OnEnable()
    {
        m_MessageBody.text = m_Text;

        m_Elapsed = 0;
        m_Showing = true;
    }

    public void SetImage(Sprite aProfileImage)
    {
    }

    public void SetText(string aText)
    {
        if (!gameObject.activeInHierarchy)
        {
            m_Text = aText;
        }
        else
        {
            m_MessageBody.text = aText;
        }

        m_Elapsed = 0;
    }

    public void Update()
    {
        if (m_Showing)
        {
            m_Elapsed += Time.deltaTime;

            // Strictly greater: with a 3-second delay, the panel closes on the first frame after 3
            // seconds have accumulated, and only once per enable.
            if (m_Elapsed > m_DelayInSeconds)
            {
                m_Showing = false;
                m_Panel.ClosePanel();
            }
        }
    }
}
