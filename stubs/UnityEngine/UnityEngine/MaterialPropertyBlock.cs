// Stand-in of the Unity engine's MaterialPropertyBlock: keeps the per-renderer property overrides that are set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public bool isEmpty => _properties.Count == 0;

        public void Clear() => _properties.Clear();

        public void SetFloat(string name, float value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public void SetInt(string name, int value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => _properties[nameID] = value;
        public void SetColor(string name, Color value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _properties[nameID] = value;
        public void SetVector(string name, Vector4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;
        public void SetVectorArray(string name, Vector4[] values) => _properties[Shader.PropertyToID(name)] = values;
        public void SetVectorArray(int nameID, Vector4[] values) => _properties[nameID] = values;
        public void SetVectorArray(string name, List<Vector4> values) => _properties[Shader.PropertyToID(name)] = values.ToArray();
        public void SetVectorArray(int nameID, List<Vector4> values) => _properties[nameID] = values.ToArray();
        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;

        public float GetFloat(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) && v is float f ? f : 0f;
        public Color GetColor(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : default;
        public Vector4 GetVector(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) && v is Vector4 c ? c : default;
        public Texture GetTexture(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _properties.Clear();
            foreach (KeyValuePair<int, object> p in other._properties) _properties[p.Key] = p.Value;
        }
    }
}
