// Stand-in for the Unity engine's UI: the event system that holds the current selection.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_CurrentSelected;

        public int pixelDragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                // Unlike Unity, where current is null when no event system exists, this stub
                // creates one on first read.
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set
            {
                s_Current = value;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_Current == null)
            {
                s_Current = this;
            }
        }

        protected override void OnDisable()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == m_CurrentSelected)
            {
                return;
            }
            if (m_CurrentSelected != null)
            {
                // This stub calls handlers on disabled components too, whereas Unity skips any
                // component that is not active and enabled.
                foreach (IDeselectHandler handler in m_CurrentSelected.GetComponents<IDeselectHandler>())
                {
                    handler.OnDeselect(pointer);
                }
            }
            m_CurrentSelected = selected;
            if (m_CurrentSelected != null)
            {
                foreach (ISelectHandler handler in m_CurrentSelected.GetComponents<ISelectHandler>())
                {
                    handler.OnSelect(pointer);
                }
            }
        }
    }
}
