using System;

namespace Base.Utils
{
    /// <summary>
    /// Marks a field that Binder fills from the hierarchy: from the object with the given Name
    /// (by default the field's name without its leading underscore), or with BindByType from the
    /// first component of the field's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class Bind : Attribute
    {
        public string Name;
        public bool BindByType;
        /// <summary>
        /// The object may be inactive when the fields are bound; Binder finds inactive objects too.
        /// </summary>
        public bool Disabled;
    }
}
