// Stand-in for the node-graph editor framework: its run-time drop-down menu; items are kept and can be chosen in code.
using System.Collections.Generic;
using UnityEngine;

namespace NodeEditorFramework.Utilities
{
    public class GenericMenu
    {
        public delegate void MenuFunction();
        public delegate void MenuFunction2(object userData);

        private class MenuItem
        {
            public GUIContent content;
            public bool on;
            public MenuFunction func;
            public MenuFunction2 func2;
            public object userData;
        }

        private readonly List<MenuItem> m_Items = new List<MenuItem>();

        public bool IsShown { get; private set; }

        public int ItemCount
        {
            get { return m_Items.Count; }
        }

        public void AddItem(GUIContent content, bool on, MenuFunction func)
        {
            m_Items.Add(new MenuItem { content = content, on = on, func = func });
        }

        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData)
        {
            m_Items.Add(new MenuItem { content = content, on = on, func2 = func, userData = userData });
        }

        /// <summary>
        /// Nothing is drawn and position and width are ignored, whereas the framework opens a popup
        /// menu here; items in this stub are chosen only through Select.
        /// </summary>
        public void Show(Vector2 position, float width = 40)
        {
            IsShown = true;
        }

        /// <summary>
        /// Chooses item index, as a click on it would.
        /// </summary>
        public void Select(int index)
        {
            if (index < 0 || index >= m_Items.Count)
            {
                return;
            }
            MenuItem lItem = m_Items[index];
            IsShown = false;
            if (lItem.func != null)
            {
                lItem.func();
            }
            else if (lItem.func2 != null)
            {
                lItem.func2(lItem.userData);
            }
        }
    }
}
