using System;
using System.Collections.Generic;

namespace Base.Utils
{
	/// <summary>
	/// Clears a shared scratch collection when the using block that borrows it ends, so the next
	/// borrower starts empty even when the block throws.
	/// </summary>
	public struct ClearOnDispose<T> : IDisposable
	{
		private readonly ICollection<T> _collection;

		public ClearOnDispose(ICollection<T> collection)
		{
			_collection = collection;
		}

		public void Dispose()
		{
			_collection.Clear();
		}
	}
}
