// Stand-in of the Unity engine's MaterialPropertyBlock: keeps the per-renderer property overrides that are set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public void SetFloat(string name, float value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetInt(string name, int value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Vector4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVectorArray(string name, List<Vector4> values) => _properties[Shader.PropertyToID(name)] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => _properties[Shader.PropertyToID(name)] = values;
        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;

        /// <summary>
        /// Unity's MaterialPropertyBlock.Clear is public; here only this assembly can call it.
        /// </summary>
        internal void Clear() => _properties.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (KeyValuePair<int, object> p in other._properties) _properties[p.Key] = p.Value;
        }
    }
}
