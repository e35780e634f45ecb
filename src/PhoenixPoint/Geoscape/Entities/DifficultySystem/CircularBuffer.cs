/*
 * A fixed-capacity ring of items where adding to a full buffer overwrites the oldest item. _head
 * marks the newest slot, _tail the oldest, and _size the number of live items. Enumeration runs
 * from tail to head, oldest to newest, while Peek returns the newest. ChangeCapacity copies the
 * newest items into a new array and resets the indices so the oldest sits at slot 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.DifficultySystem
{
	public class CircularBuffer<T> : IEnumerable<T>, IEnumerable
	{
		private T[] _items;

		private int _capacity = 1;

		/// <summary>
		/// Starting at -1 makes the first Add advance the head to slot 0.
		/// </summary>
		private int _head = -1;

		private int _tail;

		private int _size;

		public int Count => _size;

		public int Capacity => _capacity;

		public bool IsEmpty => Count == 0;

		public T this[int index]
		{
			get
			{
				if (index < 0 && index >= _size)
				{
					throw new IndexOutOfRangeException($"Circular buffer does not have element at index {index}");
				}
				return _items[Mod(_head + index, _size)];
			}
			private set
			{
				if (index < 0 && index >= _size)
				{
					throw new IndexOutOfRangeException($"Circular buffer does not have element at index {index}");
				}
				_items[Mod(_head + index, _size)] = value;
			}
		}

		public CircularBuffer(int capacity)
		{
			if (capacity <= 0)
			{
				throw new ArgumentException("Cannot create circular buffer with negative capacity");
			}
			_items = new T[capacity];
			_capacity = capacity;
		}

		public CircularBuffer(T[] items, int capacity)
		{
			if (capacity <= 0)
			{
				throw new ArgumentException("Cannot create circular buffer with negative capacity");
			}
			_capacity = capacity;
			_size = items.Length;
			_head = _size - 1;
			_items = new T[_capacity];
			Array.Copy(items, _items, items.Length);
		}

		public void ChangeCapacity(int capacity)
		{
			T[] resizedItems = new T[capacity];
			_capacity = capacity;
			int keptCount = Mathf.Min(_size, _capacity);
			for (int i = 0; i < keptCount; i++)
			{
				// The loop walks back from the head, so the newest items are kept. Example:
				// capacity 3 holding [d,b,c] with head 0 and tail 1, then ChangeCapacity(2):
				// keptCount is 2, slot 1 gets d and slot 0 gets _items[Mod(-1,3)=2]=c, giving
				// [c,d] with head 1.
				resizedItems[keptCount - 1 - i] = _items[Mod(_head - i, _items.Length)];
			}
			_items = resizedItems;
			_tail = 0;
			_head = keptCount - 1;
			_size = keptCount;
		}

		public void Add(T item)
		{
			IncreaseIndex(ref _head);
			_items[_head] = item;
			// When the buffer is full, the new item has just overwritten the oldest slot, so the
			// tail moves past it and the size stays the same.
			if (_size == _capacity)
			{
				IncreaseIndex(ref _tail);
			}
			else
			{
				_size++;
			}
		}

		public T Peek()
		{
			if (IsEmpty)
			{
				throw new IndexOutOfRangeException("Collection is empty!");
			}
			return _items[_head];
		}

		public void Clear()
		{
			_items = new T[_capacity];
			_head = -1;
			_tail = 0;
			_size = 0;
		}

		private void IncreaseIndex(ref int index)
		{
			index = Mod(index + 1, _capacity);
		}

		private void DecreaseIndex(ref int index)
		{
			index = Mod(index - 1, _capacity);
		}

		private int Mod(int x, int m)
		{
			// Adding m before the second % keeps the result in [0,m) for negative x, for example
			// Mod(-1,3) = (-1+3)%3 = 2, where -1%3 alone gives -1.
			return (x % m + m) % m;
		}

		public IEnumerator<T> GetEnumerator()
		{
			int i = 0;
			while (i < _size)
			{
				// The modulo wraps reads that run past the end of the array back to its start.
				T result = _items[(_tail + i) % _capacity];
				yield return result;
				i++;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
