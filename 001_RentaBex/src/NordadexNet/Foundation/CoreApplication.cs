using RentaBex.Common.Plugin.Manager.Event;
using UnityEngine;

namespace NordadexNet.Foundation
{
    /// <summary>
    /// The online plugin's host object: runs its coroutines and, each frame, the callbacks that
    /// network threads queued on its EventManager. Created on first use and kept across scenes.
    /// </summary>
    public class CoreApplication : MonoBehaviour
    {
        private static CoreApplication s_Instance;

        public static CoreApplication Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    GameObject host = new GameObject("CoreApplication");
                    DontDestroyOnLoad(host);
                    s_Instance = host.AddComponent<CoreApplication>();
                }
                return s_Instance;
            }
        }

        public EventManager EventManager { get; } = new EventManager();

        private void Awake()
        {
            if (s_Instance == null)
            {
                s_Instance = this;
            }
        }

        private void Update()
        {
            EventManager.Update();
        }
    }
}
