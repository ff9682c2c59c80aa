// Stand-in for the Unity engine's UI: a legacy text input field.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected Text m_TextComponent;

        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_IsFocused;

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

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
        }

        public bool isFocused
        {
            get { return m_IsFocused; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            string newText = value ?? string.Empty;
            if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
            {
                newText = newText.Substring(0, m_CharacterLimit);
            }
            if (m_Text == newText)
            {
                return;
            }
            m_Text = newText;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            m_IsFocused = true;
        }

        public void DeactivateInputField()
        {
            if (m_IsFocused)
            {
                m_IsFocused = false;
                m_OnEndEdit.Invoke(m_Text);
            }
        }
    }
}
