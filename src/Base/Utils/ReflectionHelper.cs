using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Base.Utils
{
    /// <summary>
    /// Type hierarchy and field helpers.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// The base class and the interfaces the type implements that its base class does not.
        /// </summary>
        public static IEnumerable<Type> GetImmediateBaseTypes(Type type)
        {
            var inherited = type.BaseType != null ? type.BaseType.GetInterfaces() : Type.EmptyTypes;
            if (type.BaseType != null) {
                yield return type.BaseType;
            }
            foreach (Type i in type.GetInterfaces().Except(inherited)) {
                yield return i;
            }
        }

        /// <summary>
        /// All base classes, nearest first. Interfaces are left out: their members are not found
        /// by name along the BaseType chain, where the serializer looks them up.
        /// </summary>
        public static IEnumerable<Type> GetBaseTypes(this Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType) {
                yield return t;
            }
        }

        /// <summary>
        /// The base classes above the type up to and including baseType; none when baseType is the type.
        /// </summary>
        public static IEnumerable<Type> GetInheritanceToBaseType(Type type, Type baseType)
        {
            for (Type t = type == baseType ? null : type.BaseType; t != null; t = t.BaseType) {
                yield return t;
                if (t == baseType) {
                    yield break;
                }
            }
        }

        /// <summary>
        /// The values of the object's fields of type T.
        /// </summary>
        public static IEnumerable<T> GetVariableValues<T>(object obj)
        {
            return obj.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(obj));
        }

        /// <summary>
        /// Copies the fields that both objects' types declare, along the whole hierarchy.
        /// </summary>
        public static void CopyFields(object source, object destination, BindingFlags flags)
        {
            for (Type t = source.GetType(); t != null; t = t.BaseType) {
                if (!t.IsAssignableFrom(destination.GetType())) {
                    continue;
                }
                foreach (FieldInfo field in t.GetFields(flags | BindingFlags.DeclaredOnly)) {
                    field.SetValue(destination, field.GetValue(source));
                }
            }
        }
    }
}
