// Stand-in for TextMesh Pro: a text input field.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : TextInputField
    {
        [SerializeField]
        protected TMP_Text m_TextComponent;

        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();

        public TMP_Text textComponent
        {
            get
            {
                // Unlike TextMesh Pro, which returns null here, this stub builds a child
                // TextMeshProUGUI that shows the current text.
                if (m_TextComponent == null)
                {
                    GameObject child = new GameObject("Text");
                    child.transform.SetParent(transform, false);
                    m_TextComponent = child.AddComponent<TextMeshProUGUI>();
                    m_TextComponent.text = m_Text;
                }
                return m_TextComponent;
            }
            set { m_TextComponent = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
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
