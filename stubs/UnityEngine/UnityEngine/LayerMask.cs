// Stand-in of the Unity engine's LayerMask: a bit mask of the 32 layers, and the layers' names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The engine's built-in layers. The game names its own layers in project settings, which are not
        // here: the first time a name is asked for, it takes the next free layer, as if the settings held it.
        private static readonly string[] LayerNames = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null,
        };

        private const int FirstUserLayer = 8;

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32) return string.Empty;
            lock (LayerNames) return LayerNames[layer] ?? string.Empty;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (LayerNames)
            {
                int layer = Array.IndexOf(LayerNames, layerName);
                if (layer != -1) return layer;
                layer = Array.IndexOf(LayerNames, null, FirstUserLayer);
                if (layer != -1) LayerNames[layer] = layerName;
                return layer;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
