// Stand-in of the Unity engine's Resources: the player's Resources folder is Application.dataPath/Resources.
// Its files load as TextAssets (by path without extension); a .json file that holds a def or a prefab
// (GameData) loads as that def or prefab when it is asked for as an Object, a def or a GameObject or
// component. No other asset kind exists as a file, so loading one gives null.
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
            Object asset = AssetOfType(GameData.ResourceAsset(path), systemTypeInstance);
            if (asset != null)
            {
                return asset;
            }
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
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string assetPath = Path.ChangeExtension(Path.GetRelativePath(Folder, file), null);
                    if (AssetOfType(GameData.ResourceAsset(assetPath), typeof(T)) is T asset)
                    {
                        assets.Add(asset);
                    }
                    else if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
                    {
                        assets.Add((T)(Object)LoadFile(file));
                    }
                }
            }
            return assets.ToArray();
        }

        /// <summary>A def or prefab as the type asked for: itself, or the prefab root's component of that type.</summary>
        private static Object AssetOfType(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            return asset is GameObject prefab && typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
        }

        private static TextAsset LoadFile(string file) => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
    }
}
