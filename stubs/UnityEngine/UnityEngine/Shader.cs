// Stand-in of the Unity engine's Shader: a named asset; global properties and keywords are kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();
        private static readonly HashSet<string> Keywords = new HashSet<string>();

        /// <summary>No shader files exist: each name gives one plain shader of that name.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name that no shader has; here only a null or empty name
            // gives null, and every other name gets a shader, the same object on each call.
            if (string.IsNullOrEmpty(name)) return null;
            if (!Shaders.TryGetValue(name, out Shader shader)) Shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!PropertyIds.TryGetValue(name, out int id)) PropertyIds[name] = id = PropertyIds.Count + 1;
            return id;
        }

        public static void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);

        public static void SetGlobalFloat(string name, float value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
        public static void SetGlobalInt(string name, int value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalColor(string name, Color value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => Globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => Globals[nameID] = value;
    }
}
