/*
 * Abstract base for stream wrappers: Open attaches a source stream and Dispose releases it.
 */
using System;
using System.IO;

namespace Base.Serialization.Streams
{
	public abstract class BaseStream : IDisposable
	{
		public abstract bool Open(Stream srcStream, bool disposeSrcStream);

		public abstract void Dispose();
	}
}
