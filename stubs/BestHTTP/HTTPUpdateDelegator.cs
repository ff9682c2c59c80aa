// Stand-in for BestHTTP: the hidden object whose Update delivers finished requests each frame.
using UnityEngine;

namespace BestHTTP
{
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator s_Instance;

        /// <summary>Creates the object on first use (and again after it was destroyed), kept across scenes.</summary>
        public static void CheckInstance()
        {
            if (s_Instance == null)
            {
                GameObject vHost = new GameObject("HTTP Update Delegator");
                DontDestroyOnLoad(vHost);
                s_Instance = vHost.AddComponent<HTTPUpdateDelegator>();
            }
        }

        private void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
