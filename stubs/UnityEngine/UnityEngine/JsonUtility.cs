// Stand-in of the Unity engine's JsonUtility: writes and reads the fields that the engine serializes
// (public or [SerializeField] fields of serializable types) as JSON. An engine object reference is
// written as its instance id and read back as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        public static string ToJson(object obj) => obj == null ? string.Empty : (ToNode(obj, 0) ?? new JsonObject()).ToJsonString();

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return FromNode(JsonNode.Parse(json), type, 0);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in ObjectCopier.FieldsOf(t))
                {
                    if (t.Assembly == EngineAssembly ? !field.IsStatic : ObjectCopier.IsSerializedField(field))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static JsonNode ToNode(object value, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return JsonValue.Create(text);
                case bool flag:
                    return JsonValue.Create(flag);
                case Enum _:
                    return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case Object engineObject:
                    return new JsonObject { ["instanceID"] = engineObject.GetInstanceID() };
                case IList list:
                    var itemNodes = new JsonArray();
                    foreach (object item in list)
                    {
                        itemNodes.Add(ToNode(item, depth + 1));
                    }
                    return itemNodes;
            }
            if (value.GetType().IsPrimitive)
            {
                // Every number passes through double here, so a long beyond 2^53 loses digits,
                // where Unity writes integer fields exactly.
                return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            var node = new JsonObject();
            if (depth < ObjectCopier.MaxDepth)
            {
                foreach (FieldInfo field in Fields(value.GetType()))
                {
                    node[field.Name] = ToNode(field.GetValue(value), depth + 1);
                }
            }
            return node;
        }

        private static object FromNode(JsonNode node, Type type, int depth)
        {
            // A top-level target type that is an engine object gives null in this stub, where
            // Unity's FromJson throws an ArgumentException for it.
            if (node == null || typeof(Object).IsAssignableFrom(type))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return node.GetValue<string>();
            }
            if (type == typeof(bool))
            {
                return node.GetValue<bool>();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, node.GetValue<long>());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (JsonNode item in node.AsArray())
                {
                    items.Add(FromNode(item, itemType, depth + 1));
                }
                if (!type.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(itemType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            object target = ObjectCopier.NewInstance(type);
            if (depth < ObjectCopier.MaxDepth && node is JsonObject fields)
            {
                foreach (FieldInfo field in Fields(type))
                {
                    if (fields.TryGetPropertyValue(field.Name, out JsonNode fieldNode))
                    {
                        field.SetValue(target, FromNode(fieldNode, field.FieldType, depth + 1));
                    }
                }
            }
            return target;
        }
    }
}
