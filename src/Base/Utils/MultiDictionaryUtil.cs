/*
 * Builds a MultiDictionary from a sequence in one pass, adding each element's selected key and
 * value; keyComparer, null by default, goes to the constructor.
 */
using System;

namespace Base.Utils
{
	public static class MultiDictionaryUtil
	{
		public static MultiDictionary<K, T> ToMultiDictionary<E, K, T>(
			this System.Collections.Generic.IEnumerable<E> enumerable,
			Func<E, K> keySelector,
			Func<E, T> valSelector,
			System.Collections.Generic.IEqualityComparer<K> keyComparer = null)
		{
			var multiDict = new MultiDictionary<K, T>(keyComparer);
			foreach (var elm in enumerable) multiDict.Add(keySelector(elm), valSelector(elm));
			return multiDict;
		}
	}
}
