using System.Collections;
using System.Collections.Generic;

namespace Base.Utils
{
    public static class CachedEnumerableExtensions
    {
        /// <summary>
        /// Wraps a lazy sequence so that it runs at most once: items are kept as they are first
        /// pulled, and every later enumeration reads them back before pulling further.
        /// </summary>
        public static IEnumerable<T> ToCached<T>(this IEnumerable<T> source)
        {
            return new CachedEnumerable<T>(source);
        }

        private class CachedEnumerable<T> : IEnumerable<T>
        {
            private readonly List<T> _items = new List<T>();
            private IEnumerator<T> _source;

            public CachedEnumerable(IEnumerable<T> source)
            {
                _source = source.GetEnumerator();
            }

            public IEnumerator<T> GetEnumerator()
            {
                for (int i = 0; ; i++)
                {
                    if (i >= _items.Count)
                    {
                        if (_source == null || !_source.MoveNext())
                        {
                            _source?.Dispose();
                            _source = null;
                            yield break;
                        }
                        _items.Add(_source.Current);
                    }
                    yield return _items[i];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
