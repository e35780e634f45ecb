/*
 * Keeps items sorted by ascending integer priority in a SortedList whose comparer never reports
 * equality, so several items may share one priority. Enumeration, ForEach and the indexer walk the
 * items in that order. Version increases on Add, Remove and Clear, so callers can detect those
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Base.Utils
{
    public class PrioritizedList<T> : IEnumerable<T>
    {
        readonly SortedList<int, T> _items =
            new SortedList<int, T>(new DuplicateKeyComparer<int>());

        /// <summary>
        /// Returning 1 instead of 0 for equal keys stops SortedList from rejecting a duplicate
        /// priority; as a result, no lookup by key can ever match.
        /// </summary>
        class DuplicateKeyComparer<TKey>
            : IComparer<TKey> where TKey : IComparable
        {
            public int Compare(TKey x, TKey y)
            {
                int result = x.CompareTo(y);
                if (result == 0)
                    return 1;
                return result;
            }
        }

        public IEnumerable<T> Items => _items.Values;
        public int Count => _items.Count;
        public int Version { get; private set; }

        /// <summary>
        /// Lower numbers come first: adding priority 5 and then priority 1 makes the priority-1
        /// item enumerate first.
        /// </summary>
        public void Add(T item, int priority)
        {
            _items.Add(priority, item);
            Version++;
        }

        public void AddRange(PrioritizedList<T> otherList)
        {
            foreach (var item in otherList._items)
            {
                _items.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Removes at most one earlier occurrence, found by value equality, before adding, so an
        /// item added only through here appears once with the new priority.
        /// </summary>
        public void AddUnique(T item, int priority = 0)
        {
            Remove(item);
            Add(item, priority);
        }

        private int ItemIndex(T item)
        {
            return _items.IndexOfValue(item);
        }

        public void Remove(T item)
        {
            int index = _items.IndexOfValue(item);
            if (index >= 0)
            {
                _items.RemoveAt(index);
                Version++;
            }
        }

        public void Clear()
        {
            _items.Clear();
            Version++;
        }

        public bool Has(T item)
        {
            return this.ItemIndex(item) >= 0;
        }

        /// <summary>
        /// The index is a position in priority order, not a priority value.
        /// </summary>
        public T this[int i] => _items.Values[i];

        public void ForEach(Action<T> action)
        {
            foreach (var item in _items)
            {
                action(item.Value);
            }
        }

        public void SetCapacity(int capacity)
        {
            _items.Capacity = capacity;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
