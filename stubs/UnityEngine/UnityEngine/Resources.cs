// Stand-in of the Unity engine's Resources: the player's Resources folder is Application.dataPath/Resources.
// Its files load as TextAssets (by path without extension); no other asset kind exists as a file,
// so loading one gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static string Folder => Path.Combine(Application.dataPath, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string directory = Path.GetDirectoryName(Path.Combine(Folder, path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string file = Directory.EnumerateFiles(directory).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            return file == null ? null : LoadFile(file);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string directory = Path.Combine(Folder, path);
            var assets = new List<T>();
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(directory))
            {
                foreach (string file in Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    assets.Add((T)(Object)LoadFile(file));
                }
            }
            return assets.ToArray();
        }

        private static TextAsset LoadFile(string file) => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
    }
}
