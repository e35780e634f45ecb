/*
 * Writes values in the tagged binary layout that BinReadStream reads: each value is a type byte
 * followed by its payload, and sections and strings carry an int32 size that is patched in when
 * they close. Keys are written as ids, and Dispose appends the table of key names after the
 * content. The destination must therefore be seekable, and the stream must be disposed before the
 * output is readable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Serialization.General;

namespace Base.Serialization.Streams
{
	public class BinWriteStream : WriteStream
	{
		public override bool Open(Stream dstStream, bool disposeDstStream)
		{
			bool result;
			try
			{
				// leaveOpen is the inverse of disposeDstStream. Any exception, including one
				// thrown while writing the header, yields false.
				this._writer = new BinaryWriter(dstStream, Defaults.EncodingUTF8, !disposeDstStream);
				this.WriteHeader();
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		public override void Dispose()
		{
			if (this._writer == null)
			{
				return;
			}
			// The key table must come last: the reader looks for it right after the single root
			// value and expects it to end the stream.
			this.WriteKeyTable();
			this._writer.Flush();
			this._writer.Dispose();
			this._writer = null;
		}

		private void WriteHeader()
		{
			this._writer.Write(BinStream.HeaderMagic);
		}

		/// <summary>
		/// Sections nest, and the list works as a stack so that CloseSection patches the innermost
		/// one.
		/// </summary>
		public override void OpenSection(bool withIDs)
		{
			BinWriteStream.Section section = new BinWriteStream.Section
			{
				WithIDs = withIDs
			};
			section.Open(withIDs ? BinStream.ValueType.Object : BinStream.ValueType.Array, this._writer);
			this._sections.Add(section);
		}

		public override void CloseSection()
		{
			this._sections.Last<BinWriteStream.Section>().Close(this._writer);
			Global.RemoveLast<BinWriteStream.Section>(this._sections);
		}

		/// <summary>
		/// The first use of a key assigns it the next id; the name itself is written only in the
		/// key table.
		/// </summary>
		public override void WriteKey(SerializationID id)
		{
			this._writer.Write((byte)BinStream.ValueType.StringRef);
			this._writer.Write(this._key2Id.GetKeyId(id));
		}

		public override void Write(bool b)
		{
			this._writer.Write((byte)BinStream.ValueType.Bool);
			this._writer.Write((byte)(b ? 1 : 0));
		}

		public override void Write(byte b)
		{
			this._writer.Write((byte)BinStream.ValueType.Byte);
			this._writer.Write(b);
		}

		public override void Write(sbyte b)
		{
			this._writer.Write((byte)BinStream.ValueType.Sbyte);
			this._writer.Write(b);
		}

		public override void Write(char c)
		{
			this._writer.Write((byte)BinStream.ValueType.Char);
			this._writer.Write((ushort)c);
		}

		public override void Write(short s)
		{
			this._writer.Write((byte)BinStream.ValueType.Short);
			this._writer.Write(s);
		}

		public override void Write(ushort s)
		{
			this._writer.Write((byte)BinStream.ValueType.Ushort);
			this._writer.Write(s);
		}

		public override void Write(int i)
		{
			this._writer.Write((byte)BinStream.ValueType.Int);
			this._writer.Write(i);
		}

		public override void Write(uint i)
		{
			this._writer.Write((byte)BinStream.ValueType.Uint);
			this._writer.Write(i);
		}

		public override void Write(long l)
		{
			this._writer.Write((byte)BinStream.ValueType.Long);
			this._writer.Write(l);
		}

		public override void Write(ulong l)
		{
			this._writer.Write((byte)BinStream.ValueType.Ulong);
			this._writer.Write(l);
		}

		public override void Write(float f)
		{
			this._writer.Write((byte)BinStream.ValueType.Float);
			this._writer.Write(f);
		}

		public override void Write(double d)
		{
			this._writer.Write((byte)BinStream.ValueType.Double);
			this._writer.Write(d);
		}

		/// <summary>
		/// Wrapping the string in a StringVal section gives the reader a size to skip it by.
		/// BinaryWriter writes a 7-bit length prefix followed by UTF-8 bytes, and throws
		/// ArgumentNullException for null.
		/// </summary>
		public override void Write(string s)
		{
			BinWriteStream.Section section = new BinWriteStream.Section();
			section.Open(BinStream.ValueType.StringVal, this._writer);
			this._writer.Write(s);
			section.Close(this._writer);
		}

		public override void WriteEmpty()
		{
			this._writer.Write((byte)BinStream.ValueType.Empty);
		}

		private void WriteKeyTable()
		{
			// Names are written as plain strings, so no new key ids are created while the table is
			// being enumerated.
			this.OpenSection(false);
			foreach (string val in this._key2Id.GetOrderedKeyNames())
			{
				this.Write(val);
			}
			this.CloseSection();
		}

		private BinaryWriter _writer;

		private readonly BinStream.Key2Id _key2Id = new BinStream.Key2Id();

		private readonly List<BinWriteStream.Section> _sections = new List<BinWriteStream.Section>();

		/// <summary>
		/// Writes a size placeholder when opened and patches it when closed.
		/// </summary>
		private class Section
		{
			public void Open(BinStream.ValueType valType, BinaryWriter writer)
			{
				writer.Write((byte)valType);
				// The -1 reserves the 4-byte size field; _start then marks the first content byte.
				writer.Write(-1);
				this._start = writer.BaseStream.Position;
			}

			/// <summary>
			/// The stored size counts the size field plus the content, that is, all bytes after the
			/// type byte. Example: the string "ab" has 3 content bytes (a length byte plus two), so
			/// the size is 7 and the whole value takes 8 bytes. The stream position is restored
			/// afterwards so writing can continue.
			/// </summary>
			public void Close(BinaryWriter writer)
			{
				long position = writer.BaseStream.Position;
				writer.BaseStream.Position = this._start - 4L;
				writer.Write((int)(position - this._start + 4L));
				writer.BaseStream.Position = position;
			}

			public bool WithIDs;

			private long _start;
		}
	}
}
