// Stand-in for the Unity engine: Renderer, MeshRenderer and MaterialPropertyBlock (state only, nothing drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_MaterialsInstanced;
        private MaterialPropertyBlock m_PropertyBlock;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Only enabled and active are checked, unlike Unity, where isVisible means some camera
        /// sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// A zero-size box at the position, unlike Unity, which bounds the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { m_SharedMaterials = new Material[] { value }; m_MaterialsInstanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_MaterialsInstanced = false; }
        }

        /// <summary>The renderer's own copies of its materials, made on first use as the engine does.</summary>
        public Material[] materials
        {
            get
            {
                if (!m_MaterialsInstanced)
                {
                    if (m_SharedMaterials.Length == 0)
                    {
                        m_SharedMaterials = new Material[] { new Material(Shader.Find("Standard")) };
                    }
                    for (int i = 0; i < m_SharedMaterials.Length; i++)
                    {
                        m_SharedMaterials[i] = m_SharedMaterials[i] == null ? null : new Material(m_SharedMaterials[i]);
                    }
                    m_MaterialsInstanced = true;
                }
                return (Material[])m_SharedMaterials.Clone();
            }
            set { sharedMaterials = value; m_MaterialsInstanced = true; }
        }

        public Material material
        {
            get { return materials[0]; }
            set { sharedMaterial = value; m_MaterialsInstanced = true; }
        }

        public bool HasPropertyBlock() { return m_PropertyBlock != null; }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_PropertyBlock = properties == null ? null : properties.Copy(); }

        /// <summary>
        /// materialIndex is ignored and the one block replaces any other, unlike Unity, which keeps
        /// a block per material.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { SetPropertyBlock(properties); }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_PropertyBlock != null)
            {
                dest.CopyFrom(m_PropertyBlock);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public bool isEmpty { get { return m_Values.Count == 0; } }

        public void Clear() { m_Values.Clear(); }

        public void SetColor(string name, Color value) { m_Values[name] = value; }
        /// <summary>
        /// A value set by ID is kept under its own key, so a get by name never sees it, unlike
        /// Unity, where the ID and its property name refer to the same property.
        /// </summary>
        public void SetColor(int nameID, Color value) { m_Values["#" + nameID] = value; }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetFloat(int nameID, float value) { m_Values["#" + nameID] = value; }
        public void SetInt(string name, int value) { m_Values[name] = (float)value; }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }

        public Color GetColor(string name) { object v; return m_Values.TryGetValue(name, out v) && v is Color ? (Color)v : Color.clear; }
        public float GetFloat(string name) { object v; return m_Values.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public Vector4 GetVector(string name) { object v; return m_Values.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public Texture GetTexture(string name) { object v; return m_Values.TryGetValue(name, out v) ? v as Texture : null; }

        internal MaterialPropertyBlock Copy()
        {
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            copy.CopyFrom(this);
            return copy;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (KeyValuePair<string, object> p in other.m_Values)
            {
                m_Values[p.Key] = p.Value;
            }
        }
    }
}
