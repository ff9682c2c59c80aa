// Stand-in for the Unity engine: ParticleSystem with its modules, Gradient (state only, no particles).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private bool m_Paused;
        internal Color m_StartColor = Color.white;
        internal MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);
        internal bool m_ColorOverLifetimeEnabled;
        internal bool m_EmissionEnabled = true;
        internal float m_Duration = 5f;
        internal bool m_Loop = true;
        internal float m_SimulationSpeed = 1f;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isEmitting { get { return isPlaying; } }
        /// <summary>
        /// No particles exist in this stub, so the count stays 0 and time never advances while
        /// playing; Unity tracks both.
        /// </summary>
        public int particleCount { get { return 0; } }
        public float time { get; set; }

        public MainModule main { get { return new MainModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { m_Playing = true; m_Paused = false; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { m_Playing = false; m_Paused = false; ForChildren(withChildren, p => p.Stop(false)); }
        /// <summary>
        /// stopBehavior is ignored; with no particles kept, StopEmittingAndClear and StopEmitting
        /// act alike here.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { m_Paused = true; ForChildren(withChildren, p => p.Pause(false)); }
        /// <summary>
        /// Clear, Emit and Simulate do nothing here; in Unity they remove, spawn and advance
        /// particles, and Simulate then leaves the system paused.
        /// </summary>
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        /// <summary>
        /// IsAlive only reports whether Play ran since the last Stop and ignores withChildren;
        /// Unity also counts live particles and child systems.
        /// </summary>
        public bool IsAlive() { return m_Playing; }
        public bool IsAlive(bool withChildren) { return m_Playing; }

        private void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this)
                {
                    action(p);
                }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            /// <summary>
            /// The setter keeps only value.color, so gradient and two-color settings are dropped;
            /// Unity stores the whole MinMaxGradient.
            /// </summary>
            public MinMaxGradient startColor { get { return new MinMaxGradient(m_System.m_StartColor); } set { m_System.m_StartColor = value.color; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
            /// <summary>
            /// These auto-properties live in a module struct that main builds afresh on each get,
            /// so values set here are lost, and playOnAwake never starts the system; Unity keeps
            /// them on the system.
            /// </summary>
            public bool playOnAwake { get; set; }
            public MinMaxCurve startLifetime { get; set; }
            public MinMaxCurve startSize { get; set; }
            public MinMaxCurve startSpeed { get; set; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_ColorOverLifetimeEnabled; } set { m_System.m_ColorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return m_System.m_ColorOverLifetime; } set { m_System.m_ColorOverLifetime = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            /// <summary>
            /// As in MainModule, a rateOverTime set here is lost on the next emission get.
            /// </summary>
            public MinMaxCurve rateOverTime { get; set; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; colorMin = color; colorMax = color; mode = ParticleSystemGradientMode.Color; }
            public MinMaxGradient(Color min, Color max) : this() { color = max; colorMin = min; colorMax = max; mode = ParticleSystemGradientMode.TwoColors; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; color = gradient.Evaluate(0f); mode = ParticleSystemGradientMode.Gradient; }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public Color Evaluate(float time) { return gradient != null ? gradient.Evaluate(time) : color; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { constant = max; constantMin = min; constantMax = max; }

            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }

            public float Evaluate(float time) { return curve != null ? curve.Evaluate(time) : constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get { return m_ColorKeys; } set { m_ColorKeys = value; } }
        public GradientAlphaKey[] alphaKeys { get { return m_AlphaKeys; } set { m_AlphaKeys = value; } }
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys;
            m_AlphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                GradientColorKey a = m_ColorKeys[0];
                GradientColorKey b = a;
                foreach (GradientColorKey k in m_ColorKeys)
                {
                    if (k.time <= time) { a = k; }
                    if (k.time >= time) { b = k; break; }
                }
                c = mode == GradientMode.Fixed || b.time <= a.time ? (mode == GradientMode.Fixed ? b.color : a.color) : Color.Lerp(a.color, b.color, (time - a.time) / (b.time - a.time));
            }
            float alpha = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                GradientAlphaKey a = m_AlphaKeys[0];
                GradientAlphaKey b = a;
                foreach (GradientAlphaKey k in m_AlphaKeys)
                {
                    if (k.time <= time) { a = k; }
                    if (k.time >= time) { b = k; break; }
                }
                alpha = b.time <= a.time ? a.alpha : Mathf.Lerp(a.alpha, b.alpha, (time - a.time) / (b.time - a.time));
            }
            c.a = alpha;
            return c;
        }
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }
}
