using System;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// Helper class for transferring content at run-time between a ReadStream and a WriteStream along with its
	/// unique hierarchal structure.
	/// </summary>
	public class StreamCopy
	{
		private ReadStream _src;
		private WriteStream _dst;

		public StreamCopy(ReadStream src, WriteStream dst)
		{
			_src = src;
			_dst = dst;
		}

		/// <summary>
		/// Performs a direct stream copy. If this fails, the source stream should be considered corrupted.
		/// </summary>
		public bool Copy()
		{
			return CopyValue();
		}

		/// <summary>
		/// Copies a stream directly from src to dst. Throws exception on exception in source stream (outsourcing error handling),
		/// returns false on failure in writing to destination stream.
		/// </summary>
		public static bool Copy(ReadStream src, WriteStream dst)
		{
			StreamCopy copyHelper = new StreamCopy(src, dst);
			return copyHelper.Copy();
		}


		private bool CopyValue()
		{
			bool success;
			// PeekType drives the dispatch. With JsonReadStream only bool, double, string, long,
			// ulong, void, Array and object ever occur.
			Type valType = _src.PeekType();

			if (valType == null) { success = false; }
			else if (valType == typeof(bool))
			{
				bool val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(byte))
			{
				byte val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(sbyte))
			{
				sbyte val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(char))
			{
				char val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(short))
			{
				short val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(ushort))
			{
				ushort val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(int))
			{
				int val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(uint))
			{
				uint val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(long))
			{
				long val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(ulong))
			{
				ulong val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(float))
			{
				float val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(double))
			{
				double val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(string))
			{
				string val;
				success = _src.Read(out val);
				if (!success)
					return false;
				_dst.Write(val);
			}
			else if (valType == typeof(void))
			{
				success = _src.ReadEmpty();
				if (!success)
					return false;
				_dst.WriteEmpty();
			}
			else if (valType == typeof(Array))
			{
				success = _src.OpenSection(false);
				if (!success)
					return false;
				_dst.OpenSection(false);
				// The loop ends when the array runs out, because PeekType returns null. A child
				// that fails partway returns false at once.
				while (_src.PeekType() != null)
				{
					if (!CopyValue())
						return false;
				}
				_dst.CloseSection();
				success = _src.CloseSection();
			}
			else if (valType == typeof(object))
			{
				success = _src.OpenSection(true);
				if (!success)
					return false;
				// Keys are taken from the source object in the parser's insertion order, so the
				// output keeps the key order of the input.
				var keys = _src.PeekSectionKeys();
				if (keys == null)
					return false;
				_dst.OpenSection(true);
				foreach (var key in keys)
				{
					_src.ReadKey(key);
					_dst.WriteKey(key);
					// On failure this returns at once and leaves both sections open, so the
					// destination is left unbalanced.
					success = CopyValue();
					if (!success)
						return false;
				}
				_dst.CloseSection();
				success = _src.CloseSection();
			}
			else
			{
				throw new ArgumentException("StreamCopy: unsupported source stream type " + valType.Name + " detected");
			}

			return success;
		}
	}
}
