using System;

namespace Base.UI.MessageBox
{
    /// <summary>
    /// Tags an enum value with the text that stands for it, such as a name suffix.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IndexAttribute : Attribute
    {
        public string Index { get; }

        public IndexAttribute(string index)
        {
            Index = index;
        }
    }
}
