// Stand-in of the Unity engine's PlayerPrefs: preferences kept in the file PlayerPrefs.json of
// Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>Values are kept as "i:", "f:" or "s:" and the text, so a value read as another type gives the default.</summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        private static string Get(string key, string prefix) =>
            Values.TryGetValue(key, out string value) && value.StartsWith(prefix) ? value.Substring(prefix.Length) : null;

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Every Set writes the whole dictionary to the file at once, unlike Unity, which
            // writes preferences to disk only on PlayerPrefs.Save or when the application quits.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value = Get(key, "i:");
            return value != null ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));

        public static string GetString(string key, string defaultValue) => Get(key, "s:") ?? defaultValue;

        public static void SetString(string key, string value) => Set(key, "s:" + value);
    }
}
