using System;
using System.Collections.Generic;

namespace Base.Utils
{
    /// <summary>
    /// A queue for every value of an enum, all made at construction, so a lookup never fails.
    /// </summary>
    public class EnumQueues<TEnum, T> : Dictionary<TEnum, Queue<T>> where TEnum : struct, Enum
    {
        public EnumQueues()
        {
            foreach (TEnum value in Enum.GetValues(typeof(TEnum))) {
                this[value] = new Queue<T>();
            }
        }
    }
}
