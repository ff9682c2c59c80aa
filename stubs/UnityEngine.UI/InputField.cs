// Stand-in for the Unity engine's UI: a legacy text input field.
namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity, reading textComponent when none is set creates a child Text that holds the
    /// current text.
    /// </summary>
    public class InputField : TextInputField
    {
        [SerializeField]
        protected Text m_TextComponent;

        public Text textComponent
        {
            get
            {
                if (m_TextComponent == null)
                {
                    GameObject child = new GameObject("Text");
                    child.transform.SetParent(transform, false);
                    m_TextComponent = child.AddComponent<Text>();
                    m_TextComponent.text = m_Text;
                }
                return m_TextComponent;
            }
            set { m_TextComponent = value; }
        }

        protected override void ShowText(string aText)
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = aText;
            }
        }
    }
}
