// Stand-in for the Unity engine: the legacy Animation, AnimationState and AnimationClip (plain state; a played clip has ended by the next frame).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Records only the name and frame of the last Play. No state's time, weight or enabled flag
    /// changes, fade lengths and play modes are ignored, and Rewind and Sample do nothing.
    /// </summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private string m_Playing;
        private int m_PlayFrame = -1;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

        /// <summary>True only in the frame Play was called: the stand-in's clips take no time.</summary>
        public bool isPlaying { get { return m_Playing != null && m_PlayFrame == Time.frameCount; } }

        /// <summary>
        /// Unity gives null for a name without a clip. This indexer instead creates and keeps an
        /// empty state, which GetClipCount then counts.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!m_States.TryGetValue(name, out state))
                {
                    state = new AnimationState(name);
                    m_States[name] = state;
                }
                return state;
            }
        }

        public bool Play() { return Play(clip != null ? clip.name : string.Empty); }

        public bool Play(PlayMode mode) { return Play(); }

        /// <summary>
        /// Always returns true, even for a name with no clip, where Unity returns false.
        /// </summary>
        public bool Play(string animation)
        {
            m_Playing = animation;
            m_PlayFrame = Time.frameCount;
            return true;
        }

        public bool Play(string animation, PlayMode mode) { return Play(animation); }

        public void CrossFade(string animation) { Play(animation); }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }

        public bool IsPlaying(string name) { return isPlaying && m_Playing == name; }

        public void Stop() { m_Playing = null; }

        public void Stop(string name)
        {
            if (m_Playing == name)
            {
                m_Playing = null;
            }
        }

        public void Rewind() { }

        public void Rewind(string name) { }

        public void Sample() { }

        public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; }

        public void RemoveClip(string clipName) { m_States.Remove(clipName); }

        public int GetClipCount() { return m_States.Count; }

        public AnimationClip GetClip(string name) { AnimationState s; return m_States.TryGetValue(name, out s) ? s.clip : null; }

        public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States.Values).GetEnumerator(); }
    }

    public class AnimationState
    {
        internal AnimationState(string name) { this.name = name; }

        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float normalizedSpeed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty { get { return length <= 0f; } }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }
}
