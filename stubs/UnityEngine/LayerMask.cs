// Stand-in for the Unity engine: LayerMask, with the engine's built-in layers and the layers the game names.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        private static readonly List<string> s_Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI" };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

        /// <summary>The layer's index; a name not seen before gets the next free index (up to 31).</summary>
        public static int NameToLayer(string layerName)
        {
            int index = s_Layers.IndexOf(layerName);
            if (index < 0 && !string.IsNullOrEmpty(layerName) && s_Layers.Count < 32)
            {
                while (s_Layers.Count < 8)
                {
                    s_Layers.Add(string.Empty);
                }
                s_Layers.Add(layerName);
                index = s_Layers.Count - 1;
            }
            return index;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Layers.Count ? s_Layers[layer] : string.Empty; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
