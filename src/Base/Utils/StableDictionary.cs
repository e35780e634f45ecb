/*
 * Pairs a Dictionary, which answers every lookup, with a List that records each key once, in the
 * order it first arrived. Enumeration, Keys, Values and CopyTo all walk the list and read each
 * value back from the dictionary. Every change must touch both collections together so they always
 * hold the same keys, and that is what Add, Remove, Clear and the indexer setter do.
 */
using System.Collections;
using System.Collections.Generic;

namespace Base.Utils
{
    /// <summary>
    /// A dictionary that enumerates its entries in the order they were added.
    /// </summary>
    public class StableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _order = new List<TKey>();

        public TValue this[TKey key]
        {
            get => _values[key];
            set
            {
                // A new key is appended to the order, while assigning to an existing key only
                // replaces its value, so that key keeps its first position.
                if (!_values.ContainsKey(key)) {
                    _order.Add(key);
                }
                _values[key] = value;
            }
        }

        public ICollection<TKey> Keys => _order.AsReadOnly();

        /// <summary>
        /// Builds a fresh list on every call, in insertion order, so the result is a snapshot that
        /// later changes to the dictionary do not alter.
        /// </summary>
        public ICollection<TValue> Values => _order.ConvertAll(k => _values[k]).AsReadOnly();

        public int Count => _order.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before the order list is touched, so a
            // failed Add leaves both collections unchanged.
            _values.Add(key, value);
            _order.Add(key);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public void Clear()
        {
            _values.Clear();
            _order.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) => _values.TryGetValue(item.Key, out TValue value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

        public bool ContainsKey(TKey key) => _values.ContainsKey(key);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> pair in this) {
                array[arrayIndex++] = pair;
            }
        }

        public bool Remove(TKey key)
        {
            if (!_values.Remove(key)) {
                return false;
            }
            // Runs only when the key was really present, and List.Remove scans from the front, so
            // removal takes time in proportion to Count.
            _order.Remove(key);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public bool TryGetValue(TKey key, out TValue value) => _values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (TKey key in _order) {
                yield return new KeyValuePair<TKey, TValue>(key, _values[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
