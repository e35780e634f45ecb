/*
 * Marks a class with a component type, stored in Type; a class may carry several of these.
 */
using System;

namespace Base.Defs {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponentOnValidateAttribute : Attribute {
        public Type Type;

        public RequireComponentOnValidateAttribute(Type type) {
            Type = type;
        }
    }
}
