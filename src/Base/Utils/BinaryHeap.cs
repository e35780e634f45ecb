using System;
using System.Collections;
using System.Collections.Generic;

namespace Base.Utils
{
    /// <summary>
    /// A min-heap: Pop gives the smallest item by CompareTo. Each item keeps its place in the heap
    /// in its Index, so it can be removed without a search; -1 means not in the heap.
    /// </summary>
    public class BinaryHeap<T> : IEnumerable<T> where T : class, IComparable<T>, IIndexed
    {
        private readonly List<T> _items = new List<T>();

        public int Count => _items.Count;

        public bool Empty() => _items.Count == 0;

        /// <summary>
        /// The item at the place in the heap; place 0 holds the smallest.
        /// </summary>
        public T Peek(int index = 0) => _items[index];

        public void Push(T item)
        {
            _items.Add(item);
            item.Index = _items.Count - 1;
            SiftUp(item.Index);
        }

        public T Pop()
        {
            T top = _items[0];
            RemoveAt(0);
            return top;
        }

        /// <summary>
        /// Removes the item if it is in this heap; tells whether it was.
        /// </summary>
        public bool Remove(T item)
        {
            int index = item.Index;
            if (index < 0 || index >= _items.Count || !ReferenceEquals(_items[index], item)) {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            foreach (T item in _items) {
                item.Index = -1;
            }
            _items.Clear();
        }

        /// <summary>
        /// Restores the order after the items' keys changed in place.
        /// </summary>
        public void Heapify()
        {
            for (int i = _items.Count / 2 - 1; i >= 0; i--) {
                SiftDown(i);
            }
        }

        public void ForEach(Action<T> action)
        {
            _items.ForEach(action);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void RemoveAt(int index)
        {
            T removed = _items[index];
            int last = _items.Count - 1;
            Place(_items[last], index);
            _items.RemoveAt(last);
            removed.Index = -1;
            if (index < _items.Count) {
                SiftDown(index);
                SiftUp(index);
            }
        }

        private void Place(T item, int index)
        {
            _items[index] = item;
            item.Index = index;
        }

        private void SiftUp(int index)
        {
            while (index > 0) {
                int parent = (index - 1) / 2;
                if (_items[index].CompareTo(_items[parent]) >= 0) {
                    return;
                }
                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true) {
                int smallest = index;
                int left = 2 * index + 1;
                int right = left + 1;
                if (left < _items.Count && _items[left].CompareTo(_items[smallest]) < 0) {
                    smallest = left;
                }
                if (right < _items.Count && _items[right].CompareTo(_items[smallest]) < 0) {
                    smallest = right;
                }
                if (smallest == index) {
                    return;
                }
                Swap(index, smallest);
                index = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            T itemA = _items[a];
            Place(_items[b], a);
            Place(itemA, b);
        }
    }
}
