using System;
using System.Collections.Generic;

namespace Base.Utils
{
    /// <summary>
    /// A list for every value of an enum, all made at construction, so a lookup never fails and
    /// clearing a list while going through the others is safe.
    /// </summary>
    public class EnumLists<TEnum, T> : Dictionary<TEnum, IList<T>> where TEnum : struct, Enum
    {
        public EnumLists()
        {
            foreach (TEnum value in Enum.GetValues(typeof(TEnum))) {
                this[value] = new List<T>();
            }
        }
    }
}
