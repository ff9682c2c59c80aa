// Stand-in for the Unity engine's UI: the data of an event sent by the event system.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public bool used { get; private set; }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) { m_EventSystem.SetSelectedGameObject(value, this); } }
        }

        public void Use()
        {
            used = true;
        }
    }
}
