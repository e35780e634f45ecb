using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Base.Utils
{
    /// <summary>
    /// A dictionary that holds a list of values under each key.
    /// </summary>
    public class MultiDictionary<K, T> : IEnumerable<KeyValuePair<K, List<T>>>
    {
        private readonly Dictionary<K, List<T>> _lists;

        public MultiDictionary(IEqualityComparer<K> keyComparer = null)
        {
            _lists = new Dictionary<K, List<T>>(keyComparer ?? EqualityComparer<K>.Default);
        }

        /// <summary>
        /// The list under the key; a missing key gets an empty list, which is kept.
        /// </summary>
        public List<T> this[K key] => GetList(key, true);

        public IEnumerable<K> Keys => _lists.Keys;

        /// <summary>
        /// The values under all keys.
        /// </summary>
        public IEnumerable<T> Values => _lists.Values.SelectMany(l => l);

        public int Count => _lists.Count;

        /// <summary>
        /// The list under the key. A missing key gets an empty list, which is kept only with
        /// create.
        /// </summary>
        public List<T> GetList(K key, bool create = false)
        {
            if (_lists.TryGetValue(key, out List<T> list)) {
                return list;
            }
            list = new List<T>();
            if (create) {
                _lists.Add(key, list);
            }
            return list;
        }

        public bool ContainsKey(K key) => _lists.ContainsKey(key);

        public void Add(K key, T value)
        {
            GetList(key, true).Add(value);
        }

        /// <summary>
        /// Removes one value under the key; the key goes when its list is empty.
        /// </summary>
        public bool Remove(K key, T value)
        {
            if (!_lists.TryGetValue(key, out List<T> list) || !list.Remove(value)) {
                return false;
            }
            if (list.Count == 0) {
                _lists.Remove(key);
            }
            return true;
        }

        public bool Remove(K key) => _lists.Remove(key);

        public void Clear() => _lists.Clear();

        public IEnumerator<KeyValuePair<K, List<T>>> GetEnumerator() => _lists.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
