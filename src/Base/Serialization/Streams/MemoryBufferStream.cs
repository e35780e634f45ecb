using System;
using System.IO;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// Keeps the data of a stream that cannot seek, such as a compressed one, in memory. For
	/// reading, the whole inner stream is read at once; for writing, the data goes to the inner
	/// stream when this one is disposed.
	/// </summary>
	public class MemoryBufferStream : Stream
	{
		private readonly Stream _inner;
		private readonly bool _forReading;
		private readonly bool _ownsInner;
		private readonly MemoryStream _buffer = new MemoryStream();

		public MemoryBufferStream(Stream inner, bool forReading, bool ownsInner)
		{
			_inner = inner;
			_forReading = forReading;
			_ownsInner = ownsInner;
			if (forReading)
			{
				inner.CopyTo(_buffer);
				_buffer.Position = 0;
			}
		}

		public override bool CanRead => _forReading;
		public override bool CanSeek => true;
		public override bool CanWrite => !_forReading;
		public override long Length => _buffer.Length;

		public override long Position
		{
			get => _buffer.Position;
			set => _buffer.Position = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!_forReading)
				throw new NotSupportedException("MemoryBufferStream: opened for writing");
			return _buffer.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_forReading)
				throw new NotSupportedException("MemoryBufferStream: opened for reading");
			_buffer.Write(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) => _buffer.Seek(offset, origin);

		public override void SetLength(long value) => _buffer.SetLength(value);

		public override void Flush()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!_forReading)
				{
					_buffer.Position = 0;
					_buffer.CopyTo(_inner);
					_inner.Flush();
				}
				if (_ownsInner)
				{
					_inner.Dispose();
				}
				_buffer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
