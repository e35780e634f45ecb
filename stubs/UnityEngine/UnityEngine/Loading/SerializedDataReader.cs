// Stand-in of the Unity engine's deserialization of assets: fills objects from the JSON of the player's
// data folder (Data/README.md) by Unity's serialization rules. Public fields and [SerializeField]
// non-public ones, base classes' included; [NonSerialized], static, readonly and const fields are
// skipped; engine types take their public fields and settable properties. A serialized string, list,
// array or [Serializable] class left null is made empty, as the engine never leaves one null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Where a value is read: the file, for the errors, and the tree or scene that paths are taken in.</summary>
    internal sealed class DataContext
    {
        public string File;
        public GameObject TreeRoot;
        public List<Transform> SceneRoots;

        /// <summary>The object at a path of the tree ("." is its root) or of the scene ("Root/Child"), or null.</summary>
        public GameObject FindPath(string path)
        {
            if (TreeRoot != null)
            {
                return path == "." ? TreeRoot : TreeRoot.transform.Find(path)?.gameObject;
            }
            if (SceneRoots == null)
            {
                return null;
            }
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (Transform root in SceneRoots)
            {
                if (root.name == rootName)
                {
                    Transform found = slash < 0 ? root : root.Find(path.Substring(slash + 1));
                    if (found != null)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }
    }

    internal static class SerializedDataReader
    {
        /// <summary>
        /// Nested [Serializable] objects left null are created only this many levels down in this
        /// stub, where Unity's serializer goes as far as its depth limit of ten levels before it
        /// stops.
        /// </summary>
        private const int MaxDepth = 7;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly HashSet<Type> BookkeepingTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(ScriptableObject), typeof(GameObject),
        };
        private static Dictionary<string, List<Type>> typesByName;
        private static int indexedAssemblies;

        /// <summary>Sets the object's fields from the keys of a JSON object ("$type" and the given skipped keys aside).</summary>
        public static void Fill(object target, JsonElement json, DataContext context, string key, params string[] skipped)
        {
            foreach (JsonProperty property in json.EnumerateObject())
            {
                if (property.Name == "$type" || skipped.Contains(property.Name))
                {
                    continue;
                }
                string memberKey = key.Length == 0 ? property.Name : key + "." + property.Name;
                try
                {
                    if (!SetMember(target, property.Name, property.Value, context, memberKey))
                    {
                        Debug.LogWarning($"{context.File}: {memberKey}: {target.GetType().Name} has no serialized field of that name.");
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError($"{context.File}: {memberKey}: setting it failed: {e.InnerException ?? e}");
                }
            }
            FillNulls(target, 0);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static bool SetMember(object target, string name, JsonElement value, DataContext context, string key)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object) && type != typeof(ValueType) && !BookkeepingTypes.Contains(type); type = type.BaseType)
            {
                bool engineType = type.Assembly == EngineAssembly;
                foreach (FieldInfo field in ObjectCopier.FieldsOf(type))
                {
                    if (field.Name == name && (engineType ? (field.IsPublic && !field.IsInitOnly) || field.IsDefined(typeof(SerializeField)) : ObjectCopier.IsSerializedField(field)))
                    {
                        field.SetValue(target, Read(value, field.FieldType, context, key, field.GetValue(target)));
                        return true;
                    }
                }
                PropertyInfo property = engineType ? type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly) : null;
                if (property?.SetMethod != null && property.SetMethod.IsPublic && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(target, Read(value, property.PropertyType, context, key, null));
                    return true;
                }
            }
            return false;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>Reads a value of the given type; current is the value that the field holds now.</summary>
        public static object Read(JsonElement value, Type type, DataContext context, string key, object current)
        {
            try
            {
                return ReadValue(value, type, context, key, current);
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException || e is OverflowException)
            {
                Debug.LogError($"{context.File}: {key}: {value.GetRawText()} is no {type.Name} ({e.Message})");
                return type.IsValueType ? current ?? Activator.CreateInstance(type) : current;
            }
        }

        private static object ReadValue(JsonElement value, Type type, DataContext context, string key, object current)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, value.GetInt64()) : Enum.Parse(type, value.GetString());
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    return type == typeof(char) ? value.GetString()[0] : Convert.ChangeType(value.GetString(), type, CultureInfo.InvariantCulture);
                }
                return type == typeof(float) || type == typeof(double) || type == typeof(decimal)
                    ? Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(value.GetInt64(), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return value.ValueKind == JsonValueKind.Object
                    ? GameData.InlineAsset(value, type, context, key)
                    : GameData.ResolveName(value.GetString(), type, context, key);
            }
            Type element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                int index = 0;
                foreach (JsonElement item in value.EnumerateArray())
                {
                    // A JSON null element in a list or array of a [Serializable] class stays null
                    // here, because FillNulls never visits elements. Unity's serializer keeps no
                    // null for such classes and gives each of those elements a new instance.
                    items.Add(Read(item, element, context, $"{key}[{index++}]", null));
                }
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                    {
                        list[i] = items[i];
                    }
                    else
                    {
                        list.Add(items[i]);
                    }
                }
                return list;
            }
            if (typeof(AddressableAssets.AssetReference).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.String)
            {
                return Activator.CreateInstance(type, value.GetString());
            }
            if (type == typeof(LayerMask))
            {
                if (value.ValueKind == JsonValueKind.Number)
                {
                    return (LayerMask)value.GetInt32();
                }
                string[] names = value.ValueKind == JsonValueKind.Array
                    ? value.EnumerateArray().Select(e => e.GetString()).ToArray()
                    : value.GetString().Split(',').Select(n => n.Trim()).ToArray();
                return (LayerMask)LayerMask.GetMask(names);
            }
            if (type.IsValueType && type.Assembly == EngineAssembly && value.ValueKind == JsonValueKind.Array)
            {
                return Construct(type, value.EnumerateArray().ToArray());
            }
            Type actual = type;
            if (value.TryGetProperty("$type", out JsonElement typeName))
            {
                actual = ResolveType(typeName.GetString(), type, context.File, key);
                if (actual == null)
                {
                    return current;
                }
            }
            if (actual.IsAbstract || actual.IsInterface)
            {
                Debug.LogError($"{context.File}: {key}: {type.Name} is abstract: \"$type\" must name its class.");
                return current;
            }
            object target = actual.IsValueType ? current ?? Activator.CreateInstance(actual) : ObjectCopier.NewInstance(actual);
            Fill(target, value, context, key);
            return target;
        }

        /// <summary>An engine value type from an array of its numbers ([1,2,3] for a Vector3), by the constructor of that many numbers.</summary>
        private static object Construct(Type type, JsonElement[] numbers)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length == numbers.Length && parameters.All(p => p.ParameterType.IsPrimitive))
                {
                    object[] arguments = parameters.Select((p, i) => Convert.ChangeType(numbers[i].GetDouble(), p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                    return constructor.Invoke(arguments);
                }
            }
            throw new FormatException($"{type.Name} takes no {numbers.Length} numbers");
        }

        /// <summary>Makes the serialized strings, lists, arrays and [Serializable] classes that are null empty, as the engine does.</summary>
        internal static void FillNulls(object target, int depth)
        {
            for (Type type = target.GetType(); type != null && type.Assembly != EngineAssembly; type = type.BaseType)
            {
                foreach (FieldInfo field in ObjectCopier.FieldsOf(type))
                {
                    if (!ObjectCopier.IsSerializedField(field) || field.GetValue(target) != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(target, string.Empty);
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (ElementType(fieldType) != null)
                    {
                        field.SetValue(target, Activator.CreateInstance(fieldType));
                    }
                    else if (depth < MaxDepth && !fieldType.IsValueType && !fieldType.IsAbstract && !fieldType.IsInterface
                        && !typeof(Object).IsAssignableFrom(fieldType) && !typeof(Delegate).IsAssignableFrom(fieldType))
                    {
                        object instance = ObjectCopier.NewInstance(fieldType);
                        FillNulls(instance, depth + 1);
                        field.SetValue(target, instance);
                    }
                }
            }
        }

        /// <summary>
        /// The class of a "$type": its short name (or full name, where the short one is ambiguous) over the
        /// loaded assemblies, among the concrete classes that are the given base type.
        /// </summary>
        public static Type ResolveType(string name, Type baseType, string file, string key)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (typesByName == null || indexedAssemblies != assemblies.Length)
            {
                typesByName = new Dictionary<string, List<Type>>(StringComparer.Ordinal);
                foreach (Assembly assembly in assemblies)
                {
                    foreach (Type type in TypesOf(assembly))
                    {
                        AddTypeName(type.Name, type);
                        if (type.FullName != null)
                        {
                            AddTypeName(type.FullName.Replace('+', '.'), type);
                        }
                    }
                }
                indexedAssemblies = assemblies.Length;
            }
            List<Type> candidates = typesByName.TryGetValue(name ?? string.Empty, out List<Type> found)
                ? found.Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters).Distinct().ToList()
                : new List<Type>();
            if (candidates.Count == 1)
            {
                return candidates[0];
            }
            Debug.LogError(candidates.Count == 0
                ? $"{file}: {key}: no class {name} that is a {baseType.Name}."
                : $"{file}: {key}: {name} is ambiguous; give one of {string.Join(", ", candidates.Select(t => t.FullName))}.");
            return null;
        }

        private static void AddTypeName(string name, Type type)
        {
            if (!typesByName.TryGetValue(name, out List<Type> types))
            {
                typesByName[name] = types = new List<Type>();
            }
            types.Add(type);
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
