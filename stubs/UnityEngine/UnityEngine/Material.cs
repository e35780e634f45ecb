// Stand-in of the Unity engine's Material: keeps its shader, properties and keywords; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each set value in one dictionary keyed by property ID and each keyword in a set, so a
    /// getter finds only what was set on this material, and a copy gets its own dictionary and set.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _properties = new Dictionary<int, object>(source._properties);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>A property counts as present once it is set.</summary>
        public bool HasProperty(string name) => _properties.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public void SetInt(string name, int value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _properties[nameID] = value;
        public Color GetColor(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : default;
        public void SetVector(string name, Vector4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;
        public void SetVectorArray(string name, Vector4[] values) => _properties[Shader.PropertyToID(name)] = values;
        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
        public Texture GetTexture(string name) => _properties.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        /// <summary>No shader declares tags: the default is given.</summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => defaultValue;

        /// <summary>Nothing is drawn: no pass is ever set.</summary>
        public bool SetPass(int pass) => false;
    }
}
