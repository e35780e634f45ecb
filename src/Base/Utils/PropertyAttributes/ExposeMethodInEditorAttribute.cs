using System;

namespace Base.Utils.PropertyAttributes
{
    /// <summary>
    /// Marks a parameterless method that the inspector offers as a button; it changes nothing at
    /// run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExposeMethodInEditorAttribute : Attribute
    {
    }
}
