// Stand-in of the Unity engine's object cloning: Instantiate copies what the engine would serialize
// (public or [SerializeField] fields of serializable types; engine types keep all their state), and
// references into the copied hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        internal const int MaxDepth = 10;
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly HashSet<Type> BookkeepingTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject),
        };
        private static readonly Dictionary<Type, List<FieldInfo>> FieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Copies an object that lives outside the hierarchy (a ScriptableObject or an engine asset).</summary>
        public static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.Construct(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
            }
            else
            {
                copy = (Object)MemberwiseCloneOf(original);
                copy.AssignNewInstanceId();
            }
            return copy;
        }

        /// <summary>Copies a GameObject with its components and children; the copy stays dormant until activated.</summary>
        public static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject clone = CreateShells(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, pair.Value, map);
                }
            }
            return clone;
        }

        private static GameObject CreateShells(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, original.ComponentList[0].GetType(), parent);
            clone.CopyStateFrom(original);
            map[original] = clone;
            map[original.transform] = clone.transform;
            clone.transform.CopyLocalPoseFrom(original.transform);
            foreach (Component component in original.ComponentList)
            {
                if (component is Transform || component == null)
                {
                    continue;
                }
                Component copy = clone.AddComponentDormant(component.GetType());
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copy).SetEnabledSilently(behaviour.enabled);
                }
                map[component] = copy;
            }
            foreach (Transform child in original.transform.ChildList.ToArray())
            {
                CreateShells(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type type = source.GetType(); type != null && !BookkeepingTypes.Contains(type); type = type.BaseType)
            {
                bool engineType = type.Assembly == EngineAssembly;
                foreach (FieldInfo field in FieldsOf(type))
                {
                    if (engineType || IsSerializedField(field))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), map, engineType, 0));
                    }
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        internal static List<FieldInfo> FieldsOf(Type type)
        {
            lock (FieldCache)
            {
                if (!FieldCache.TryGetValue(type, out List<FieldInfo> fields))
                {
                    fields = new List<FieldInfo>();
                    foreach (FieldInfo field in type.GetFields(InstanceFields))
                    {
                        if (!field.IsLiteral)
                        {
                            fields.Add(field);
                        }
                    }
                    FieldCache[type] = fields;
                }
                return fields;
            }
        }

        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            // An abstract or interface field (or a list of them) holds the subclass that the data's "$type" picks.
            Type type = field.FieldType;
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : type;
            // This differs from Unity's default serializer, which skips abstract and interface
            // fields unless they carry [SerializeReference]. Here, any public or [SerializeField]
            // field of such a type outside System is copied.
            bool ownAbstract = (element.IsAbstract || element.IsInterface) && element.Assembly != typeof(object).Assembly && element.Namespace?.StartsWith("System") != true;
            return IsSerializableType(type) || ownAbstract;
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // This recursion counts nested collections, such as a list of lists or a list of
                // arrays, as serializable. Unity's serializer does not support them.
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            if (type.Assembly == EngineAssembly)
            {
                return true;
            }
            if (type.IsAbstract || type.IsInterface || type.Assembly == typeof(object).Assembly || type.Namespace?.StartsWith("System") == true)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType, int depth)
        {
            // Null is copied as null here. For a serialized field, Unity's serializer turns a null
            // string, array or list into an empty one, and a null [Serializable] class without
            // [SerializeReference] into a default instance.
            if (value == null || value is string || value is Type || value is Delegate)
            {
                return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            }
            if (depth >= MaxDepth)
            {
                return engineType ? value : null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, engineType, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                var copy = (IList)Activator.CreateInstance(type, list.Count);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, engineType, depth + 1));
                }
                return copy;
            }
            bool copyAllFields = type.Assembly == EngineAssembly;
            if (copyAllFields && type.IsValueType)
            {
                return value;
            }
            if (!copyAllFields && !IsSerializableType(type))
            {
                return engineType ? value : null;
            }
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            object target = type.IsValueType ? value : NewInstance(type);
            for (Type declaring = type; declaring != null && declaring != typeof(object) && declaring != typeof(ValueType); declaring = declaring.BaseType)
            {
                bool declaringIsEngine = declaring.Assembly == EngineAssembly;
                foreach (FieldInfo field in FieldsOf(declaring))
                {
                    if (declaringIsEngine || IsSerializedField(field))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(value), map, declaringIsEngine, depth + 1));
                    }
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        internal static object NewInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object MemberwiseCloneOf(object original)
        {
            MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return memberwiseClone.Invoke(original, null);
        }
    }
}
