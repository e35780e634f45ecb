using System;

namespace Base.Utils.Dbg
{
    /// <summary>
    /// Marks a field of a DbgContext that a debug inspector shows and edits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DbgContextFieldAttribute : Attribute
    {
    }
}
