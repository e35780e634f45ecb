/*
 * Keeps items in a list laid out as a binary heap, with the children of index i at 2i+1 and 2i+2,
 * so the smallest item by the comparer always sits at index 0. Push sifts a new item up from the
 * end. Pop moves the last item to the root and sifts it down. Both take logarithmic time.
 */
using System.Collections.Generic;

namespace Base.Collections
{
    /// <summary>
    /// A heap that pops the smallest item by its comparer.
    /// </summary>
    public class MinHeap<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly IComparer<T> _comparer;

        public MinHeap(IComparer<T> comparer = null)
        {
            _comparer = comparer ?? Comparer<T>.Default;
        }

        public int Count => _items.Count;

        public void Clear() => _items.Clear();

        /// <summary>
        /// Peek and Pop need Count &gt; 0; on an empty heap the list indexer throws.
        /// </summary>
        public T Peek() => _items[0];

        public void Push(T item)
        {
            _items.Add(item);
            int index = _items.Count - 1;
            while (index > 0) {
                int parent = (index - 1) / 2;
                // An item stops below a parent that compares equal, so only strictly smaller items
                // climb.
                if (_comparer.Compare(_items[index], _items[parent]) >= 0) {
                    break;
                }
                Swap(index, parent);
                index = parent;
            }
        }

        public T Pop()
        {
            T top = _items[0];
            int last = _items.Count - 1;
            // With one item, last is 0, so the root is copied onto itself and removed; the list is
            // then empty and the loop ends at once.
            _items[0] = _items[last];
            _items.RemoveAt(last);
            int index = 0;
            while (true) {
                int smallest = index;
                int left = 2 * index + 1;
                int right = left + 1;
                if (left < _items.Count && _comparer.Compare(_items[left], _items[smallest]) < 0) {
                    smallest = left;
                }
                if (right < _items.Count && _comparer.Compare(_items[right], _items[smallest]) < 0) {
                    smallest = right;
                }
                if (smallest == index) {
                    break;
                }
                Swap(index, smallest);
                index = smallest;
            }
            return top;
        }

        private void Swap(int a, int b)
        {
            T tmp = _items[a];
            _items[a] = _items[b];
            _items[b] = tmp;
        }
    }
}
