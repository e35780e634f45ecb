// Stand-in of the Unity engine's asset database in a player: the game's data, read from
// Application.dataPath in the form that Data/README.md lays out. The first time something asks
// (a scene load, Resources), every def of Data/Defs and Data/Resources and every prefab of
// Data/Prefabs and Data/Resources, and every engine asset of Data/Assets, is read in one pass, so that names resolve across files; defs
// then get Awake and OnEnable, and prefabs stay dormant assets that Instantiate copies. A name that
// resolves to nothing or a def name given twice is logged with its file and key, and the rest loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A Unity player loads its serialized assets and scenes itself; this class reads JSON instead,
    /// in stages. First every def and prefab is made empty, so names resolve in any order. Then
    /// prefab trees and defs get their fields. Then defs get their creation messages. Prefab states
    /// keep a tree from holding itself, and Placeholders keeps one blank engine asset for each type
    /// and name.
    /// </summary>
    internal static class GameData
    {
        /// <summary>
        /// A prefab goes None, BuildingObjects, Built, Filling, Filled. Reaching BuildingObjects or
        /// Filling again while that same prefab is still being worked on means it holds a copy of
        /// itself.
        /// </summary>
        private enum PrefabState
        {
            None,
            BuildingObjects,
            Built,
            Filling,
            Filled,
        }

        private sealed class PrefabEntry
        {
            public string Name;
            public string File;
            public JsonElement Json;
            public GameObject Root;
            public PrefabState State;
            public TreeBuild Build;
        }

        /// <summary>The objects of a tree under construction, and the JSON that fills each of its components.</summary>
        private sealed class TreeBuild
        {
            public readonly List<KeyValuePair<Component, JsonElement>> Components = new List<KeyValuePair<Component, JsonElement>>();
            public readonly List<string> Keys = new List<string>();
        }

        private static readonly HashSet<string> ObjectKeys = new HashSet<string>
        {
            "name", "tag", "layer", "active", "position", "rotation", "scale", "components", "children", "prefab",
        };
        private static readonly JsonDocumentOptions JsonOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        private static readonly List<KeyValuePair<ScriptableObject, JsonElement>> DefJson = new List<KeyValuePair<ScriptableObject, JsonElement>>();
        private static readonly Dictionary<ScriptableObject, string> DefFiles = new Dictionary<ScriptableObject, string>();
        private static readonly Dictionary<string, ScriptableObject> DefsByName = new Dictionary<string, ScriptableObject>(StringComparer.Ordinal);
        private static readonly Dictionary<string, PrefabEntry> PrefabsByName = new Dictionary<string, PrefabEntry>(StringComparer.Ordinal);
        private static readonly Dictionary<string, PrefabEntry> ResourcePrefabs = new Dictionary<string, PrefabEntry>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, ScriptableObject> ResourceDefs = new Dictionary<string, ScriptableObject>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(Type, string), Object> Placeholders = new Dictionary<(Type, string), Object>();
        private static string loadedDataPath;

        /// <summary>Reads the data folder if it has not been read yet (again when Application.dataPath changes).</summary>
        public static void EnsureLoaded()
        {
            string dataPath = Path.GetFullPath(Application.dataPath);
            if (loadedDataPath == dataPath)
            {
                return;
            }
            Forget();
            loadedDataPath = dataPath;
            try
            {
                // Loads the game's script assembly so that type names can resolve. A missing
                // assembly gives FileNotFoundException, an IOException, and is ignored.
                Assembly.Load("Assembly-CSharp");
            }
            catch (IOException)
            {
            }

            foreach ((string file, JsonElement json) in JsonFiles(Path.Combine(dataPath, "Defs")))
            {
                AddDefs(file, json, null);
            }
            foreach ((string file, JsonElement json) in JsonFiles(Path.Combine(dataPath, "Prefabs")))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (PrefabsByName.TryGetValue(name, out PrefabEntry other))
                {
                    Debug.LogError($"{file}: name: a prefab named '{name}' is already in {other.File}.");
                    continue;
                }
                PrefabsByName[name] = new PrefabEntry { Name = name, File = file, Json = json };
            }
            string resources = Path.Combine(dataPath, "Resources");
            foreach ((string file, JsonElement json) in JsonFiles(resources))
            {
                // A resource key is the path under Resources without its extension, with forward
                // slashes, matched ignoring case. Resources/Items/Sword.json becomes Items/Sword.
                string path = Path.ChangeExtension(Path.GetRelativePath(resources, file), null).Replace('\\', '/');
                // An object without $type is a prefab; an array, or an object with $type, is read
                // as defs.
                if (json.ValueKind == JsonValueKind.Object && !json.TryGetProperty("$type", out _))
                {
                    ResourcePrefabs[path] = new PrefabEntry { Name = Path.GetFileName(path), File = file, Json = json };
                }
                else
                {
                    AddDefs(file, json, path);
                }
            }

            foreach ((string file, JsonElement json) in JsonFiles(Path.Combine(dataPath, "Assets")))
            {
                foreach (JsonElement asset in json.EnumerateArray())
                {
                    InlineAsset(asset, typeof(Object), new DataContext { File = file }, string.Empty);
                }
            }

            // All prefabs are filled before any def, and all defs before any creation message, so
            // Awake and OnEnable see every field, Guid and repository already set.
            foreach (PrefabEntry prefab in PrefabsByName.Values.Concat(ResourcePrefabs.Values).ToArray())
            {
                FilledPrefab(prefab, prefab.File, "prefab");
            }
            foreach (KeyValuePair<ScriptableObject, JsonElement> def in DefJson)
            {
                Fill(def.Key, def.Value, new DataContext { File = DefFiles[def.Key] }, string.Empty);
            }
            List<ScriptableObject> defs = DefJson.Select(d => d.Key).ToList();
            foreach (ScriptableObject def in defs)
            {
                SetGuidFromName(def);
                FillRepository(def, defs);
            }
            foreach (ScriptableObject def in defs)
            {
                def.RunCreationMessages();
            }
        }

        /// <summary>Drops what was read, its defs, prefabs and placeholders: the next load reads the data again.</summary>
        internal static void Forget()
        {
            loadedDataPath = null;
            DefJson.Clear();
            DefFiles.Clear();
            DefsByName.Clear();
            PrefabsByName.Clear();
            ResourcePrefabs.Clear();
            ResourceDefs.Clear();
            Placeholders.Clear();
        }

        private static IEnumerable<(string, JsonElement)> JsonFiles(string folder)
        {
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            // Files are read in ordinal path order, so when two defs or prefabs share a name, the
            // same one (the first read) wins on every run.
            foreach (string file in Directory.EnumerateFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                JsonElement? json = ReadJson(file);
                if (json != null)
                {
                    yield return (file, json.Value);
                }
            }
        }

        private static JsonElement? ReadJson(string file)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), JsonOptions))
                {
                    return document.RootElement.Clone();
                }
            }
            catch (JsonException e)
            {
                Debug.LogError($"{file}: {e.Message}");
                return null;
            }
        }

        // ---- defs ----

        private static void AddDefs(string file, JsonElement json, string resourcePath)
        {
            JsonElement[] entries = json.ValueKind == JsonValueKind.Array ? json.EnumerateArray().ToArray() : new[] { json };
            for (int i = 0; i < entries.Length; i++)
            {
                JsonElement entry = entries[i];
                string key = entries.Length > 1 ? $"[{i}]" : string.Empty;
                if (entry.ValueKind != JsonValueKind.Object || !entry.TryGetProperty("$type", out JsonElement typeName))
                {
                    Debug.LogError($"{file}: {key}$type: a def must give its class.");
                    continue;
                }
                string name = entry.TryGetProperty("name", out JsonElement nameValue) ? nameValue.GetString() : null;
                if (string.IsNullOrEmpty(name))
                {
                    Debug.LogError($"{file}: {key}name: a def must have a name.");
                    continue;
                }
                if (DefsByName.TryGetValue(name, out ScriptableObject other))
                {
                    Debug.LogError($"{file}: {key}name: a def named '{name}' is already in {DefFiles[other]}.");
                    continue;
                }
                Type type = SerializedDataReader.ResolveType(typeName.GetString(), typeof(ScriptableObject), file, key + "$type");
                if (type == null)
                {
                    continue;
                }
                ScriptableObject def = ScriptableObject.Construct(type);
                def.name = name;
                DefsByName[name] = def;
                DefFiles[def] = file;
                DefJson.Add(new KeyValuePair<ScriptableObject, JsonElement>(def, entry));
                // A Resources file holding several defs gives no resource; only a single-def file
                // can be loaded by its path.
                if (resourcePath != null && entries.Length == 1)
                {
                    ResourceDefs[resourcePath] = def;
                }
            }
        }

        /// <summary>A def that gives no Guid gets one made from its name, the same from run to run.</summary>
        private static void SetGuidFromName(ScriptableObject def)
        {
            FieldInfo guid = def.GetType().GetField("Guid", BindingFlags.Instance | BindingFlags.Public);
            if (guid != null && guid.FieldType == typeof(string) && string.IsNullOrEmpty((string)guid.GetValue(def)))
            {
                using (MD5 md5 = MD5.Create())
                {
                    // The 16-byte MD5 of the UTF-8 name becomes the Guid, so a given name always
                    // gets the same Guid.
                    guid.SetValue(def, new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(def.name))).ToString());
                }
            }
        }

        /// <summary>Every def loaded goes into AllDefs of every DefRepositoryDef, as the engine's editor gathers them.</summary>
        private static void FillRepository(ScriptableObject repository, List<ScriptableObject> defs)
        {
            bool isRepository = false;
            for (Type type = repository.GetType(); type != null; type = type.BaseType)
            {
                // The check goes by type name along the base chain, so any class named
                // DefRepositoryDef counts, in any namespace.
                isRepository |= type.Name == "DefRepositoryDef";
            }
            FieldInfo field = isRepository ? repository.GetType().GetField("AllDefs", BindingFlags.Instance | BindingFlags.Public) : null;
            if (field == null)
            {
                return;
            }
            // AllDefs may be an array or a generic list, and its element type decides which defs
            // go in.
            Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
            var all = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (ScriptableObject def in defs.Where(element.IsInstanceOfType))
            {
                all.Add(def);
            }
            if (field.FieldType.IsArray)
            {
                Array array = Array.CreateInstance(element, all.Count);
                all.CopyTo(array, 0);
                field.SetValue(repository, array);
            }
            else
            {
                field.SetValue(repository, all);
            }
        }

        // ---- prefabs ----

        private static GameObject FilledPrefab(PrefabEntry prefab, string file, string key)
        {
            // The objects are built first. If the prefab is already being filled, a reference
            // reached it again during its own fill.
            PrefabObjects(prefab, file, key);
            if (prefab.State == PrefabState.Filling)
            {
                Debug.LogError($"{file}: {key}: prefab '{prefab.Name}' holds a copy of itself.");
                return null;
            }
            if (prefab.State == PrefabState.Built)
            {
                prefab.State = PrefabState.Filling;
                FillTree(prefab.Build, new DataContext { File = prefab.File, TreeRoot = prefab.Root });
                prefab.Build = null;
                prefab.State = PrefabState.Filled;
            }
            return prefab.Root;
        }

        /// <summary>The prefab of that name, or null: what an addressable asset reference gives.</summary>
        internal static GameObject PrefabNamed(string name)
        {
            return !string.IsNullOrEmpty(name) && PrefabsByName.TryGetValue(name, out PrefabEntry prefab) ? FilledPrefab(prefab, prefab.File, "asset") : null;
        }

        /// <summary>Builds the prefab's objects and components (not yet their fields), so that references to it resolve.</summary>
        private static GameObject PrefabObjects(PrefabEntry prefab, string file, string key)
        {
            if (prefab.State == PrefabState.BuildingObjects)
            {
                Debug.LogError($"{file}: {key}: prefab '{prefab.Name}' holds a copy of itself.");
                return null;
            }
            if (prefab.State == PrefabState.None)
            {
                prefab.State = PrefabState.BuildingObjects;
                prefab.Build = new TreeBuild();
                prefab.Root = BuildObject(prefab.Json, null, prefab.Build, prefab.File, prefab.Name);
                if (prefab.Root != null && !prefab.Json.TryGetProperty("name", out _))
                {
                    prefab.Root.name = prefab.Name;
                }
                prefab.State = PrefabState.Built;
            }
            return prefab.Root;
        }

        private static GameObject BuildObject(JsonElement json, Transform parent, TreeBuild build, string file, string key)
        {
            GameObject go;
            if (json.TryGetProperty("prefab", out JsonElement prefabName))
            {
                string name = prefabName.GetString();
                GameObject source = PrefabsByName.TryGetValue(name, out PrefabEntry entry) ? FilledPrefab(entry, file, key + ".prefab") : null;
                if (source == null)
                {
                    if (entry == null)
                    {
                        Debug.LogError($"{file}: {key}.prefab: no prefab named '{name}'.");
                    }
                    return null;
                }
                // A nested prefab is a full copy of the filled source and brings its components
                // with it, so a components key on that object only draws a warning.
                go = ObjectCopier.CloneHierarchy(source, new Dictionary<Object, Object>());
                Place(go, parent);
            }
            else
            {
                Type transformType = typeof(Transform);
                // A RectTransform entry makes the object start with a RectTransform in place of a
                // Transform, because the transform is chosen when the object is created.
                foreach (JsonElement component in Components(json))
                {
                    if (component.TryGetProperty("$type", out JsonElement typeName) && typeName.GetString() == "RectTransform")
                    {
                        transformType = typeof(RectTransform);
                    }
                }
                go = new GameObject("GameObject", transformType, (Transform)null);
                Place(go, parent);
            }
            if (json.TryGetProperty("name", out JsonElement objectName))
            {
                go.name = objectName.GetString();
            }
            string path = parent == null ? key : key + "/" + go.name;
            foreach (JsonProperty property in json.EnumerateObject())
            {
                if (!ObjectKeys.Contains(property.Name) || (property.Name == "components" && json.TryGetProperty("prefab", out _)))
                {
                    Debug.LogWarning($"{file}: {path}.{property.Name}: an object takes no such key.");
                }
            }
            ReadState(go, json, file, path);
            if (!json.TryGetProperty("prefab", out _))
            {
                var claimed = new HashSet<Component>();
                int index = 0;
                foreach (JsonElement entry in Components(json))
                {
                    string componentKey = $"{path}.components[{index++}]";
                    Component component = AddComponent(go, entry, claimed, file, componentKey);
                    if (component != null)
                    {
                        build.Components.Add(new KeyValuePair<Component, JsonElement>(component, entry));
                        build.Keys.Add(componentKey);
                    }
                }
            }
            if (json.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildObject(child, go.transform, build, file, path);
                }
            }
            return go;
        }

        private static IEnumerable<JsonElement> Components(JsonElement json) =>
            json.TryGetProperty("components", out JsonElement components) ? components.EnumerateArray() : Enumerable.Empty<JsonElement>();

        /// <summary>Takes a new object out of the scene it was made in, and puts it under its parent.</summary>
        private static void Place(GameObject go, Transform parent)
        {
            go.transform.Detach();
            if (parent != null)
            {
                go.transform.AttachTo(parent);
            }
        }

        private static void ReadState(GameObject go, JsonElement json, string file, string key)
        {
            var context = new DataContext { File = file };
            if (json.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (json.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
            }
            if (json.TryGetProperty("active", out JsonElement active))
            {
                go.SetActive(active.GetBoolean());
            }
            Transform transform = go.transform;
            if (json.TryGetProperty("position", out JsonElement position))
            {
                transform.localPosition = (Vector3)SerializedDataReader.Read(position, typeof(Vector3), context, key + ".position", transform.localPosition);
            }
            if (json.TryGetProperty("rotation", out JsonElement rotation))
            {
                transform.localRotation = Quaternion.Euler((Vector3)SerializedDataReader.Read(rotation, typeof(Vector3), context, key + ".rotation", Vector3.zero));
            }
            if (json.TryGetProperty("scale", out JsonElement scale))
            {
                transform.localScale = (Vector3)SerializedDataReader.Read(scale, typeof(Vector3), context, key + ".scale", transform.localScale);
            }
        }

        private static Component AddComponent(GameObject go, JsonElement entry, HashSet<Component> claimed, string file, string key)
        {
            string typeName = entry.TryGetProperty("$type", out JsonElement value) ? value.GetString() : null;
            Type type = SerializedDataReader.ResolveType(typeName, typeof(Component), file, key + ".$type");
            if (type == null)
            {
                return null;
            }
            // A Transform or RectTransform entry fills the object's existing transform and adds
            // none.
            if (type.IsInstanceOfType(go.transform))
            {
                return go.transform;
            }
            // A component that an earlier one's RequireComponent added is the one the entry describes.
            Component component = go.ComponentList.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c)) ?? go.AddComponent(type);
            if (component != null)
            {
                claimed.Add(component);
            }
            return component;
        }

        private static void FillTree(TreeBuild build, DataContext context)
        {
            for (int i = 0; i < build.Components.Count; i++)
            {
                Fill(build.Components[i].Key, build.Components[i].Value, context, build.Keys[i]);
            }
        }

        private static void Fill(Object target, JsonElement json, DataContext context, string key)
        {
            try
            {
                SerializedDataReader.Fill(target, json, context, key, "name");
            }
            catch (Exception e)
            {
                Debug.LogError($"{context.File}: {key}: {target.GetType().Name} could not be filled: {(e as TargetInvocationException)?.InnerException ?? e}");
            }
        }

        // ---- scenes ----

        /// <summary>Builds the objects of Data/Scenes/NAME.json into a scene that is loading, then wakes them.</summary>
        public static void BuildScene(SceneManager.SceneData scene)
        {
            EnsureLoaded();
            string file = Path.Combine(loadedDataPath, "Scenes", scene.Name + ".json");
            if (!File.Exists(file))
            {
                return;
            }
            JsonElement? json = ReadJson(file);
            if (json?.ValueKind != JsonValueKind.Object || !json.Value.TryGetProperty("objects", out JsonElement objects))
            {
                return;
            }
            var build = new TreeBuild();
            var roots = new List<GameObject>();
            foreach (JsonElement entry in objects.EnumerateArray())
            {
                GameObject root = BuildObject(entry, null, build, file, "objects");
                if (root != null)
                {
                    SceneManager.AddRoot(root, scene);
                    roots.Add(root);
                }
            }
            FillTree(build, new DataContext { File = file, SceneRoots = roots.Select(r => r.transform).ToList() });
            foreach (GameObject root in roots)
            {
                foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
                {
                    // Scene objects leave the dormant state only after every field is filled, and
                    // are then activated together.
                    transform.gameObject.dormant = false;
                }
            }
            GameObject.Activate(roots.ToArray());
        }

        // ---- names ----

        /// <summary>
        /// The object that a field of the given type names: a path in the tree or scene, else a prefab,
        /// else a def; a text asset is the Resources file of that path; an engine asset that is none of those is a
        /// blank placeholder of that name.
        /// </summary>
        public static Object ResolveName(string name, Type type, DataContext context, string key)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool sceneObject = type == typeof(Object) || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);
            if (sceneObject)
            {
                // A path in the tree or scene is tried before a prefab name. A prefab found here
                // is only built, not filled, which is enough to hand out its objects.
                GameObject go = context.FindPath(name)
                    ?? (PrefabsByName.TryGetValue(name, out PrefabEntry prefab) ? PrefabObjects(prefab, context.File, key) : null);
                if (go != null)
                {
                    if (type.IsInstanceOfType(go))
                    {
                        return go;
                    }
                    Component component = go.GetComponent(type);
                    if (component == null)
                    {
                        Debug.LogError($"{context.File}: {key}: '{name}' has no {type.Name}.");
                    }
                    return component;
                }
            }
            if (DefsByName.TryGetValue(name, out ScriptableObject def))
            {
                if (type.IsInstanceOfType(def))
                {
                    return def;
                }
                Debug.LogError($"{context.File}: {key}: def '{name}' is a {def.GetType().Name}, not a {type.Name}.");
                return null;
            }
            if (type == typeof(TextAsset) && Resources.Load<TextAsset>(name) is TextAsset text)
            {
                return text;
            }
            if (!sceneObject && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return Placeholder(type, name);
            }
            Debug.LogError($"{context.File}: {key}: nothing named '{name}' ({(sceneObject ? "no path in the tree, no prefab, no def" : "no def")}).");
            return null;
        }

        /// <summary>
        /// An engine asset given as an object ({ "$type": "AnimationClip", "name": "…", …fields }): the asset of that
        /// name, its fields filled, so that the fields that give only its name get the same one.
        /// </summary>
        public static Object InlineAsset(JsonElement value, Type type, DataContext context, string key)
        {
            Type actual = value.TryGetProperty("$type", out JsonElement typeName)
                ? SerializedDataReader.ResolveType(typeName.GetString(), type, context.File, key) ?? type
                : type;
            // Without a name, the asset is keyed by its JSON key. Placeholder hands this same
            // object to later references that give only its type and name.
            Object asset = Placeholder(actual, value.TryGetProperty("name", out JsonElement name) ? name.GetString() : key);
            if (asset != null)
            {
                SerializedDataReader.Fill(asset, value, context, key, "name");
            }
            return asset;
        }

        /// <summary>A blank engine asset (sprite, texture, material, clip, font, mesh...) of that name, one a name (with the fields Data/Assets gives it).</summary>
        internal static Object Placeholder(Type type, string name)
        {
            // The cache is keyed by type and name, so a Sprite and a Texture2D of the same name
            // are two separate assets.
            if (Placeholders.TryGetValue((type, name), out Object asset))
            {
                return asset;
            }
            if (type == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                asset = new Texture2D(1, 1);
            }
            else if (type == typeof(Material))
            {
                asset = new Material((Shader)null);
            }
            else if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            else
            {
                Debug.LogError($"No blank {type.Name} can be made for '{name}'.");
                return null;
            }
            asset.name = name;
            Placeholders[(type, name)] = asset;
            return asset;
        }

        // ---- Resources ----

        /// <summary>The def or prefab of Data/Resources/PATH.json, or null.</summary>
        public static Object ResourceAsset(string path)
        {
            EnsureLoaded();
            path = path.Replace('\\', '/');
            if (ResourceDefs.TryGetValue(path, out ScriptableObject def))
            {
                return def;
            }
            return ResourcePrefabs.TryGetValue(path, out PrefabEntry prefab) ? FilledPrefab(prefab, prefab.File, "prefab") : null;
        }
    }
}
