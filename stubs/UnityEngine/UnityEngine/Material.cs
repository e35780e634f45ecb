// Stand-in of the Unity engine's Material: keeps its shader, properties, keywords and tags; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            _properties = new Dictionary<int, object>(source._properties);
            _tags = new Dictionary<string, string>(source._tags);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public int passCount => 1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] shaderKeywords
        {
            get => new List<string>(_keywords).ToArray();
            set
            {
                _keywords.Clear();
                foreach (string k in value) _keywords.Add(k);
            }
        }

        /// <summary>A property counts as present once it is set.</summary>
        public bool HasProperty(string name) => _properties.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => _properties.ContainsKey(nameID);

        public void SetFloat(string name, float value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetInt(string name, int value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => _properties[nameID] = value;
        public int GetInt(string name) => Get(Shader.PropertyToID(name), 0);
        public int GetInt(int nameID) => Get(nameID, 0);
        public void SetColor(string name, Color value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _properties[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), default(Color));
        public Color GetColor(int nameID) => Get(nameID, default(Color));
        public void SetVector(string name, Vector4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;
        public Vector4 GetVector(string name) => Get(Shader.PropertyToID(name), default(Vector4));
        public Vector4 GetVector(int nameID) => Get(nameID, default(Vector4));
        public void SetVectorArray(string name, Vector4[] values) => _properties[Shader.PropertyToID(name)] = values;
        public void SetVectorArray(int nameID, Vector4[] values) => _properties[nameID] = values;
        public void SetVectorArray(string name, List<Vector4> values) => _properties[Shader.PropertyToID(name)] = values.ToArray();
        public void SetVectorArray(int nameID, List<Vector4> values) => _properties[nameID] = values.ToArray();
        public void SetMatrix(string name, Matrix4x4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, string.Empty);
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => _tags.TryGetValue(tag, out string v) ? v : defaultValue;

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (KeyValuePair<int, object> p in source._properties) _properties[p.Key] = p.Value;
        }

        /// <summary>Nothing is drawn: no pass is ever set.</summary>
        public bool SetPass(int pass) => false;

        private T Get<T>(int nameID, T fallback) => _properties.TryGetValue(nameID, out object v) && v is T t ? t : fallback;
    }
}
