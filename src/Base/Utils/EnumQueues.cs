using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Base.Utils
{
    /// <summary>
    /// One queue for each value of an enum, all created up front, such as a pool of objects for
    /// each kind.
    /// </summary>
    public class EnumQueues<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, Queue<TValue>>> where TEnum : struct, Enum
    {
        private readonly Dictionary<TEnum, Queue<TValue>> _queues = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Distinct()
            .ToDictionary(e => e, e => new Queue<TValue>());

        public Queue<TValue> this[TEnum key]
        {
            get
            {
                if (!_queues.TryGetValue(key, out Queue<TValue> queue))
                {
                    queue = new Queue<TValue>();
                    _queues[key] = queue;
                }
                return queue;
            }
        }

        public IEnumerator<KeyValuePair<TEnum, Queue<TValue>>> GetEnumerator()
        {
            return _queues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
