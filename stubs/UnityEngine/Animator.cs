// Stand-in for the Unity engine: Animator (parameters and state kept as plain values; nothing animates).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, int> m_LayerStates = new Dictionary<int, int>();

        /// <summary>The clip events of the controllers (Resources/Animator.json); a clip plays to its end at once.</summary>
        public List<AnimatorClipEvent> m_ClipEvents = new List<AnimatorClipEvent>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isInitialized { get { return true; } }
        public int layerCount { get { return 1; } }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>
        /// Uses string.GetHashCode, which in .NET can change from one process to the next, so
        /// unlike Unity's fixed hashes these values must not be saved or written into code.
        /// </summary>
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// The trigger stays true until ResetTrigger or Rebind, while Unity clears a trigger once a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(int id) { m_Parameters[id] = true; PlayClipEvents(id, true); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; PlayClipEvents(id, value); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is int ? (int)v : 0; }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        /// <summary>
        /// Damping is ignored and the value is set at once, whereas Unity moves toward it over
        /// dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is float ? (float)v : 0f; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        /// <summary>
        /// normalizedTime is ignored and the state counts as entered at once; layer -1 goes to
        /// layer 0 rather than Unity's search of every layer.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_LayerStates[Mathf.Max(0, layer)] = stateNameHash; }
        /// <summary>
        /// No blend happens; the state switches at once, so IsInTransition stays false.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Play(stateName); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int hash;
            m_LayerStates.TryGetValue(layerIndex, out hash);
            return new AnimatorStateInfo(hash);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(0); }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>The events of the clips that the parameter's new value plays go to this object and the one it belongs to.</summary>
        private void PlayClipEvents(int id, bool value)
        {
            foreach (AnimatorClipEvent e in m_ClipEvents.ToArray())
            {
                if (StringToHash(e.Parameter) == id && e.Value == value)
                {
                    if (e.NextFrame)
                    {
                        global::LeanTween.delayedCall(0f, () => SendClipEvent(e.Message));
                    }
                    else
                    {
                        SendClipEvent(e.Message);
                    }
                }
            }
        }

        /// <summary>The clips the controller starts with end on the next frame.</summary>
        internal void PlayStartClips()
        {
            foreach (AnimatorClipEvent e in m_ClipEvents)
            {
                if (e.OnStart)
                {
                    global::LeanTween.delayedCall(0f, () => { if (isActiveAndEnabled) SendClipEvent(e.Message); });
                }
            }
        }

        private void SendClipEvent(string message)
        {
            gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            if (transform.parent != null)
            {
                transform.parent.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void Rebind() { m_Parameters.Clear(); m_LayerStates.Clear(); }
        /// <summary>
        /// Does nothing, unlike Unity, which steps the animation by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public float GetLayerWeight(int layerIndex) { return 1f; }
    }

    /// <summary>The state an Animator is in; the stand-in's states have always played to their end.</summary>
    public struct AnimatorStateInfo
    {
        private readonly int m_Hash;

        internal AnimatorStateInfo(int hash) { m_Hash = hash; }

        public int fullPathHash { get { return m_Hash; } }
        public int shortNameHash { get { return m_Hash; } }
        public int nameHash { get { return m_Hash; } }
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }

        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
        public bool IsTag(string tag) { return false; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }
}
