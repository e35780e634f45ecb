/*
 * Lazy stores over caller-set factories: a per-key memo that calls CreateFn once per missing key,
 * and a pool that reuses stored values in order until Reset rewinds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Base.Utils
{
	public class LazyCache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		public TValue Get(TKey key)
		{
			TValue val;
			if (!_cache.TryGetValue(key, out val))
			{
				val = CreateFn(key);
				_cache[key] = val;
			}
			return val;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _cache.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Clear()
		{
			_cache.Clear();
		}

		public Func<TKey, TValue> CreateFn;

		private readonly Dictionary<TKey, TValue> _cache = new Dictionary<TKey, TValue>();
	}

	public class LazyCache<TValue>
	{
		public TValue New()
		{
			TValue val;
			// After three New calls and a Reset, the next three calls return those same objects,
			// each passed through ClearFn first.
			if (_nextValIdx < _cache.Count)
			{
				val = _cache[_nextValIdx];
			}
			else
			{
				val = CreateFn();
				_cache.Add(val);
			}

			++_nextValIdx;

			ClearFn?.Invoke(val);

			return val;
		}

		public void Clear()
		{
			_cache.Clear();
		}

		public void Reset()
		{
			_nextValIdx = 0;
		}

		public Func<TValue> CreateFn;
		public Action<TValue> ClearFn;

		private readonly List<TValue> _cache = new List<TValue>();
		private int _nextValIdx;
	}
}
