// Stand-in for the Unity engine's UI: what the legacy and the TextMesh Pro input fields share (text, limit, focus, events).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Each set turns null into an empty string and cuts the text to a positive character limit. It
    /// shows and announces the text only when it changed. Unlike Unity's input fields, no
    /// content-type validation is applied.
    /// </summary>
    public abstract class TextInputField : Selectable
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
        protected string m_Text = string.Empty;

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_IsFocused;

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
            ShowText(m_Text);
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Shows the text on the field's text component, if it has one.</summary>
        protected abstract void ShowText(string aText);

        /// <summary>
        /// Focus is set at once, whereas Unity's input fields take focus on the next update.
        /// </summary>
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
