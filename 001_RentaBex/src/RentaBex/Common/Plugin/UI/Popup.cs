/*
 * Shows and hides a popup panel together with its optional blocker, sets its title and message
 * texts, and keeps one optional action that ActionOnClick runs. Each Show overload builds on the
 * simpler one, and the plain Show clears the stored action first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.Common.Plugin.UI
{
    public class Popup : MonoBehaviour
    {
        [Header("User Interface (\"Popup\")")]
        public UI ui;

        [Serializable]
        public class UI
        {
            public Text Title;
            public Text Message;
            public Button[] Buttons;
            public Button CloseButton;
            public Transform Blocker;
        }

        private Action _actionOnClick = null;

        public virtual void Show()
        {
            _actionOnClick = null;
            if (ui.Blocker != null) { ui.Blocker.gameObject.SetActive(true); }
            if (this.gameObject != null) { this.gameObject.SetActive(true); }
        }

        public virtual void Show(string title, string message)
        {
            Show();
            ui.Title.text = title;
            ui.Message.text = message;
        }

        /// <summary>
        /// The action is stored after Show(title, message), because Show() clears it.
        /// </summary>
        public virtual void Show(string title, string message, Action actionOnClick)
        {
            Show(title, message);
            _actionOnClick = actionOnClick;
        }

        public virtual void Hide()
        {
            if (ui.Blocker != null) { ui.Blocker.gameObject.SetActive(false); }
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// The action is not cleared after running, so it repeats on each call until the next Show.
        /// </summary>
        public void ActionOnClick()
        {
            if (_actionOnClick != null)
            {
                _actionOnClick();
            }
        }
    }
}
