/*
 * Registers static fields and properties marked with this attribute as named console variables,
 * and reads or writes them as strings. LoadVariables scans every type of the executing assembly
 * and rejects members whose type has no converter in Helper.TypeToConvertFunc. It stores each
 * attribute instance, with its FieldInfo or PropertyInfo, in a shared sorted table keyed by alias.
 * SetValue converts text through the same converter table before assigning, while GetValue and
 * GetInfo render the current value with ToString. Looking up a name that was not loaded raises
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Base.Utils.GameConsole {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ConsoleVariableAttribute : Attribute {
        /// <summary>
        /// Shared registry sorted by alias; a later member with the same alias overwrites the
        /// earlier one.
        /// </summary>
        private static readonly SortedList<string, ConsoleVariableAttribute> VariableToInfo =
            new SortedList<string, ConsoleVariableAttribute>();
		
        /// <summary>
        /// Once LoadVariables registers a member, this always holds the registered name, since a
        /// null alias is replaced by the member name.
        /// </summary>
        public string Alias;
        public string Description;
        public bool Persistent;
        /// <summary>
        /// Can be set in the attribute. For properties, LoadVariables also forces it to true when
        /// there is no public setter, and SetValue refuses any readonly variable.
        /// </summary>
        public bool Readonly;

        /// <summary>
        /// Exactly one of these is set per registered variable; every accessor uses the field when
        /// it is non-null and the property otherwise.
        /// </summary>
        private FieldInfo _fieldInfo;
        private PropertyInfo _propertyInfo;

        public Type VariableType => _fieldInfo != null ? _fieldInfo.FieldType : _propertyInfo.PropertyType;

        public static void LoadVariables() {
            var executingAssembly = Assembly.GetExecutingAssembly();
            foreach (var type in executingAssembly.GetTypes()) {
                // Fields of any visibility are taken here.
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                    var attribute = GetCustomAttribute(field, typeof(ConsoleVariableAttribute)) as ConsoleVariableAttribute;
                    if (attribute == null)
                        continue;

                    if (!Helper.TypeToConvertFunc.ContainsKey(field.FieldType)) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on field " +
                                                            field.DeclaringType.FullName + "." + field.Name +
                                                            " with incompatible type " + field.FieldType.FullName);
                    }

                    if (!field.IsStatic) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on field " +
                                                            field.DeclaringType.FullName + "." + field.Name +
                                                            " that is not static.");
                    }

                    attribute._fieldInfo = field;

                    string name = attribute.Alias ?? field.Name;
                    attribute.Alias = name;
                    VariableToInfo[name] = attribute;
                }

                // Properties are checked in order: convertible type, no indexer, a public getter,
                // and a static getter.
                foreach (var prop in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                    var attribute = GetCustomAttribute(prop, typeof(ConsoleVariableAttribute)) as ConsoleVariableAttribute;
                    if (attribute == null)
                        continue;

                    if (!Helper.TypeToConvertFunc.ContainsKey(prop.PropertyType)) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on field " +
                                                            prop.DeclaringType.FullName + "." + prop.Name +
                                                            " with incompatible type " + prop.PropertyType.FullName);
                    }

                    if (prop.GetIndexParameters().Length > 0) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on field " +
                                                            prop.DeclaringType.FullName + "." + prop.Name +
                                                            " that is an indexed property");
                    }

                    // GetGetMethod without arguments returns only a public getter, so a property
                    // whose getter is not public is rejected here, even though non-public
                    // properties are enumerated.
                    var getter = prop.GetGetMethod();
                    if (getter == null) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on property " +
                                                            prop.DeclaringType.FullName + "." + prop.Name +
                                                            " that does not have get accessor.");
                    }

                    if (!getter.IsStatic) {
                        throw new InvalidOperationException("ConsoleVariableAttribute is defined on property " +
                                                            prop.DeclaringType.FullName + "." + prop.Name +
                                                            " that is not static.");
                    }
                    
                    // Likewise, only a public setter is returned, so a property with a non-public
                    // setter becomes readonly instead of failing.
                    var setter = prop.GetSetMethod();
                    if (setter == null || setter.IsPrivate)
                        attribute.Readonly = true;

                    attribute._propertyInfo = prop;

                    string name = attribute.Alias ?? prop.Name;
                    attribute.Alias = name;
                    VariableToInfo[name] = attribute;
                }
            }
        }

        public static bool HasVariable(string variableName) {
            return VariableToInfo.ContainsKey(variableName);
        }

        public static IList<ConsoleVariableAttribute> GetVariables() {
            return VariableToInfo.Values;
        }

        /// <summary>
        /// Converter exceptions such as FormatException are not caught here and reach the caller.
        /// </summary>
        public static void SetValue(string variableName, string value) {
            ConsoleVariableAttribute info;
            if (!VariableToInfo.TryGetValue(variableName, out info))
                throw new ApplicationException("Unknown variable name: " + variableName);

            if (info.Readonly)
                throw new ApplicationException("Trying to set value to a readonly variable: " + variableName);

            if (info._fieldInfo != null) {
                var conversionFunc = Helper.TypeToConvertFunc[info._fieldInfo.FieldType];
                info._fieldInfo.SetValue(null, conversionFunc(value));
            } else {
                var conversionFunc = Helper.TypeToConvertFunc[info._propertyInfo.PropertyType];
                info._propertyInfo.SetValue(null, conversionFunc(value), null);
            }
        }

        public static string GetValue(string variableName) {
            ConsoleVariableAttribute info;
            if (!VariableToInfo.TryGetValue(variableName, out info))
                throw new ApplicationException("Unknown variable name: " + variableName);

            if (info._fieldInfo != null) {
                // A variable holding null makes ToString throw NullReferenceException rather than
                // returning text.
                return info._fieldInfo.GetValue(null).ToString();
            }

            return info._propertyInfo.GetValue(null, null).ToString();
        }

        /// <summary>
        /// Combines the lookup of the registration with the same value rendering as GetValue, using
        /// a single table access.
        /// </summary>
        public static void GetInfo(string variableName, out string value, out ConsoleVariableAttribute info) {
            if (!VariableToInfo.TryGetValue(variableName, out info))
                throw new ApplicationException("Unknown variable name: " + variableName);

            value = info._fieldInfo != null
                ? info._fieldInfo.GetValue(null).ToString()
                : info._propertyInfo.GetValue(null, null).ToString();
        }
    }
}
