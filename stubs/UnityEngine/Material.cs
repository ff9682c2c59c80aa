// Stand-in for the Unity engine: Material and Shader (properties kept in memory, never drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            foreach (KeyValuePair<string, object> p in source.m_Properties)
            {
                m_Properties[p.Key] = p.Value;
            }
            name = source.name;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string name) { return m_Properties.ContainsKey(name); }

        public void SetColor(string name, Color value) { m_Properties[name] = value; }

        public Color GetColor(string name) { object v; return m_Properties.TryGetValue(name, out v) && v is Color ? (Color)v : Color.white; }

        public void SetFloat(string name, float value) { m_Properties[name] = value; }

        public float GetFloat(string name) { object v; return m_Properties.TryGetValue(name, out v) && v is float ? (float)v : 0f; }

        public void SetInt(string name, int value) { m_Properties[name] = (float)value; }

        public int GetInt(string name) { return (int)GetFloat(name); }

        public void SetVector(string name, Vector4 value) { m_Properties[name] = value; }

        public Vector4 GetVector(string name) { object v; return m_Properties.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }

        public void SetTexture(string name, Texture value) { m_Properties[name] = value; }

        public Texture GetTexture(string name) { object v; return m_Properties.TryGetValue(name, out v) ? v as Texture : null; }

        public void EnableKeyword(string keyword) { m_Properties["keyword:" + keyword] = true; }

        public void DisableKeyword(string keyword) { m_Properties.Remove("keyword:" + keyword); }

        public bool IsKeywordEnabled(string keyword) { return m_Properties.ContainsKey("keyword:" + keyword); }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// A new Shader carrying the given name comes back for any name, where Unity returns null
        /// when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }

        /// <summary>
        /// IDs come from string.GetHashCode, so two names can share an ID, where Unity gives each
        /// property name its own ID.
        /// </summary>
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }
}
