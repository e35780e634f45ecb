using System.Reflection;
using System.Text.RegularExpressions;

namespace Base.Utils
{
    /// <summary>
    /// Fills the {[key]} parameters of a text with values from an object: its GetValue when it is
    /// an IInterpolatableObject, else its field or property of that name. A parameter without a
    /// value stays as written.
    /// </summary>
    public static class InterpolatableParser
    {
        private static readonly Regex _parameter = new Regex(@"\{\[([^\]]+)\]\}");

        public static string Parse(object source, string text)
        {
            if (source == null || string.IsNullOrEmpty(text))
            {
                return text;
            }
            return _parameter.Replace(text, match =>
            {
                string key = match.Groups[1].Value;
                object value = source is IInterpolatableObject interpolatable ? interpolatable.GetValue(key) : source.GetDefaultValue(key);
                return value?.ToString() ?? match.Value;
            });
        }

        /// <summary>
        /// The value of the object's field or property of that name, public or not; a dotted key
        /// walks into members of members. Null when there is none.
        /// </summary>
        public static object GetDefaultValue(this object obj, string key)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            object current = obj;
            foreach (string name in key.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                var type = current.GetType();
                FieldInfo field = type.GetField(name, flags);
                if (field != null)
                {
                    current = field.GetValue(current);
                    continue;
                }
                PropertyInfo property = type.GetProperty(name, flags);
                if (property == null || property.GetIndexParameters().Length > 0)
                {
                    return null;
                }
                current = property.GetValue(current);
            }
            return current;
        }
    }
}
