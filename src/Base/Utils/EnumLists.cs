using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Base.Utils
{
    /// <summary>
    /// One list for each value of an enum, all created up front, so every value can be read and
    /// enumerated without a missing entry.
    /// </summary>
    public class EnumLists<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, IList<TValue>>> where TEnum : struct, Enum
    {
        private readonly Dictionary<TEnum, IList<TValue>> _lists = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Distinct()
            .ToDictionary(e => e, e => (IList<TValue>)new List<TValue>());

        public IList<TValue> this[TEnum key]
        {
            get
            {
                if (!_lists.TryGetValue(key, out IList<TValue> list))
                {
                    list = new List<TValue>();
                    _lists[key] = list;
                }
                return list;
            }
        }

        public IEnumerator<KeyValuePair<TEnum, IList<TValue>>> GetEnumerator()
        {
            return _lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
