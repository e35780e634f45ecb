// Stand-in of the Unity engine's LayerMask: a bit mask of the 32 layers, and the layers' names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The engine's built-in layers; a project names the others in its settings, which this stand-in has not got.
        private static readonly string[] LayerNames = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null,
        };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] ?? string.Empty : string.Empty;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(LayerNames, layerName);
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
