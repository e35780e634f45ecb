/*
 * Reads the tagged binary layout that BinWriteStream produces: a 4-byte magic, one root value,
 * then an Array section of key names that runs to the end of the stream. Every value is a type
 * byte followed by either a fixed-size payload or an int32 size that counts all bytes after the
 * type byte. Open loads the key table first so that key ids inside Object sections can be
 * resolved. Sections track a read position: Object sections jump to a key's value through ReadKey,
 * and Array sections advance in order after each successful read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Serialization.Streams
{
	public class BinReadStream : ReadStream
	{
		public BinReadStream()
		{
			this.InitDefaultReadFuncs();
		}

		public override bool Open(Stream srcStream, bool disposeSrcStream)
		{
			bool result;
			try
			{
				// leaveOpen is the inverse of disposeSrcStream, so the source stream is closed
				// with the reader only when the caller hands it over.
				this._reader = new BinaryReader(srcStream, Defaults.EncodingUTF8, !disposeSrcStream);
				// A stream shorter than four bytes makes ReadUInt32 throw EndOfStreamException, a
				// subclass of IOException, so it also yields false below.
				if (this._reader.ReadUInt32() != BinStream.HeaderMagic)
				{
					result = false;
				}
				else
				{
					this._contentStart = 4L;
					// Until the key table has been read, the whole stream is the bound that
					// ReadTypeAndSize checks against.
					this._contentEnd = this._reader.BaseStream.Length;
					int rootSize;
					this.ReadTypeAndSize(this._contentStart, out rootSize);
					if (rootSize < 0)
					{
						result = false;
					}
					else
					{
						// Example: a root header at offset 4 with size 100 spans bytes 4 to 104,
						// so the key table starts at 105.
						long position = this._contentStart + rootSize + 1L;
						if (!this.ReadKeyTable(position))
						{
							result = false;
						}
						else
						{
							// Narrowing the content end to the end of the root keeps top-level
							// reads from running into the key table.
							this._contentEnd = position;
							result = true;
						}
					}
				}
			}
			catch (IOException)
			{
				result = false;
			}
			return result;
		}

		public override void Dispose()
		{
			if (this._reader == null)
			{
				return;
			}
			this._reader.Dispose();
			this._reader = null;
		}

		private BinReadStream.SectionData CurrentSectionData
		{
			get
			{
				return (BinReadStream.SectionData)this.CurrentSection;
			}
		}

		/// <summary>
		/// These helpers answer for the current section, or for the root content when no section is
		/// set; in that case the read position is always the root value at _contentStart.
		/// </summary>
		private long CurrentSectionStart()
		{
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			return (currentSectionData == null) ? this._contentStart : currentSectionData.StartPos;
		}

		private long CurrentSectionEnd()
		{
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			return (currentSectionData == null) ? this._contentEnd : currentSectionData.EndPos;
		}

		private long CurrentReadPos()
		{
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			return (currentSectionData == null) ? this._contentStart : currentSectionData.ReadPos;
		}

		/// <summary>
		/// Opens the section at the current read position. Inside an Array parent it moves the
		/// parent past the whole section, type byte included (EndPos minus StartPos). Inside an
		/// Object parent the advance is ignored.
		/// </summary>
		public override ReadStream.Section ReadSection(bool withIDs)
		{
			BinReadStream.SectionData sectionData = this.ReadSection(this.CurrentReadPos(), withIDs);
			if (sectionData != null)
			{
				BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
				if (currentSectionData != null)
				{
					currentSectionData.AdvanceReadPos((int)(sectionData.EndPos - sectionData.StartPos));
				}
			}
			return sectionData;
		}

		private BinReadStream.SectionData ReadSection(long streamPos, bool withIDs)
		{
			// withIDs selects a keyed Object section; otherwise an Array section is expected, and
			// any other type byte makes Open fail.
			BinStream.ValueType valueType = withIDs ? BinStream.ValueType.Object : BinStream.ValueType.Array;
			BinReadStream.SectionData sectionData = new BinReadStream.SectionData(this);
			if (!sectionData.Open(streamPos, valueType))
			{
				return null;
			}
			return sectionData;
		}

		/// <summary>
		/// Positions the current section on the value stored under id. If the key is absent, the
		/// next read fails instead of reading some other value. With no current section nothing
		/// happens.
		/// </summary>
		public override void ReadKey(SerializationID id)
		{
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			if (currentSectionData == null)
			{
				return;
			}
			currentSectionData.SetKey(id);
		}

		/// <summary>
		/// Only fixed-size scalars (bool, the integer types, char, float, double) take part in
		/// Convert.ChangeType conversions.
		/// </summary>
		private static bool IsConvertibleType(BinStream.ValueType valType)
		{
			return valType != BinStream.ValueType.Empty && valType != BinStream.ValueType.Array && valType != BinStream.ValueType.Object && valType != BinStream.ValueType.StringRef && valType != BinStream.ValueType.StringVal;
		}

		/// <summary>
		/// Reads the type byte at streamPos and, for types without a fixed size, the int32 size
		/// after it, leaving the stream at the payload. Any failure comes back as Invalid with size
		/// -1: a negative position, end of stream, or a header that passes the current section's
		/// end.
		/// </summary>
		private BinStream.ValueType ReadTypeAndSize(long streamPos, out int size)
		{
			BinStream.ValueType result;
			try
			{
				if (streamPos < 0L)
				{
					throw new IOException();
				}
				this._reader.BaseStream.Position = streamPos;
				result = (BinStream.ValueType)this._reader.ReadByte();
				size = BinStream.GetValueSize(result);
				if (size < 0)
				{
					size = this._reader.ReadInt32();
				}
				if (this._reader.BaseStream.Position > this.CurrentSectionEnd())
				{
					throw new IOException();
				}
			}
			catch (IOException)
			{
				result = BinStream.ValueType.Invalid;
				size = -1;
			}
			return result;
		}

		/// <summary>
		/// Reads one value at streamPos into T. The delegate reads from where ReadTypeAndSize left
		/// the stream, so the two calls must stay adjacent. Example: a stored Int 5 read as long
		/// comes back as a boxed int, and Convert.ChangeType turns it into 5L.
		/// </summary>
		private bool ReadInternal<T>(long streamPos, out T t, BinStream.ValueType expectType, out int size)
		{
			bool result;
			try
			{
				BinStream.ValueType valueType = this.ReadTypeAndSize(streamPos, out size);
				if (valueType == BinStream.ValueType.Invalid)
				{
					throw new IOException();
				}
				Func<object> func = this._defaultReadFunc[valueType];
				if (valueType == expectType)
				{
					t = (T)((object)func());
				}
				else
				{
					// Mismatched strings, keys, sections or Empty markers never convert, and they
					// fail here as an IOException.
					if (!BinReadStream.IsConvertibleType(valueType) || !BinReadStream.IsConvertibleType(expectType))
					{
						throw new IOException();
					}
					object value = func();
					t = (T)((object)Convert.ChangeType(value, typeof(T)));
				}
				result = true;
			}
			catch (Exception ex)
			{
				// Only IOException and InvalidCastException turn into false. Other exceptions
				// propagate to the caller, for example the OverflowException from ChangeType when
				// a stored Int 300 is read as byte.
				if (ex is IOException || ex is InvalidCastException)
				{
					t = default(T);
					size = -1;
					result = false;
				}
				else
				{
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// On success only, advances an Array section by the payload size plus its type byte, for
		/// example 5 bytes for an int. A failed read leaves the position unchanged. Object sections
		/// are not advanced; the next ReadKey repositions them.
		/// </summary>
		private bool ReadCurrent<T>(out T t, BinStream.ValueType expectType)
		{
			int valueSize;
			if (!this.ReadInternal<T>(this.CurrentReadPos(), out t, expectType, out valueSize))
			{
				return false;
			}
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			if (currentSectionData != null)
			{
				currentSectionData.AdvanceReadPos(valueSize + 1);
			}
			return true;
		}

		/// <summary>
		/// Maps each type byte to a reader for its payload. Empty, Object and Array have no payload
		/// to read here and yield null.
		/// </summary>
		private void InitDefaultReadFuncs()
		{
			this._defaultReadFunc.Add(BinStream.ValueType.Bool, new Func<object>(() => this.ReadBool()));
			this._defaultReadFunc.Add(BinStream.ValueType.Byte, new Func<object>(() => this.ReadByte()));
			this._defaultReadFunc.Add(BinStream.ValueType.Sbyte, new Func<object>(() => this.ReadSbyte()));
			this._defaultReadFunc.Add(BinStream.ValueType.Char, new Func<object>(() => this.ReadChar()));
			this._defaultReadFunc.Add(BinStream.ValueType.Short, new Func<object>(() => this.ReadShort()));
			this._defaultReadFunc.Add(BinStream.ValueType.Ushort, new Func<object>(() => this.ReadUshort()));
			this._defaultReadFunc.Add(BinStream.ValueType.Int, new Func<object>(() => this.ReadInt()));
			this._defaultReadFunc.Add(BinStream.ValueType.Uint, new Func<object>(() => this.ReadUint()));
			this._defaultReadFunc.Add(BinStream.ValueType.Long, new Func<object>(() => this.ReadLong()));
			this._defaultReadFunc.Add(BinStream.ValueType.Ulong, new Func<object>(() => this.ReadUlong()));
			this._defaultReadFunc.Add(BinStream.ValueType.Float, new Func<object>(() => this.ReadFloat()));
			this._defaultReadFunc.Add(BinStream.ValueType.Double, new Func<object>(() => this.ReadDouble()));
			this._defaultReadFunc.Add(BinStream.ValueType.StringVal, new Func<object>(this.ReadString));
			this._defaultReadFunc.Add(BinStream.ValueType.StringRef, new Func<object>(this.ReadSerializationID));
			this._defaultReadFunc.Add(BinStream.ValueType.Empty, new Func<object>(this.ReadDummy));
			this._defaultReadFunc.Add(BinStream.ValueType.Object, new Func<object>(this.ReadDummy));
			this._defaultReadFunc.Add(BinStream.ValueType.Array, new Func<object>(this.ReadDummy));
		}

		private bool ReadBool()
		{
			// Any non-zero byte counts as true.
			return this._reader.ReadByte() != 0;
		}

		public override bool Read(out bool b)
		{
			return this.ReadCurrent<bool>(out b, BinStream.ValueType.Bool);
		}

		private byte ReadByte()
		{
			return this._reader.ReadByte();
		}

		public override bool Read(out byte b)
		{
			return this.ReadCurrent<byte>(out b, BinStream.ValueType.Byte);
		}

		private sbyte ReadSbyte()
		{
			return this._reader.ReadSByte();
		}

		public override bool Read(out sbyte b)
		{
			return this.ReadCurrent<sbyte>(out b, BinStream.ValueType.Sbyte);
		}

		private char ReadChar()
		{
			// Chars are stored as 16-bit code units, matching BinWriteStream.
			return (char)this._reader.ReadUInt16();
		}

		public override bool Read(out char c)
		{
			return this.ReadCurrent<char>(out c, BinStream.ValueType.Char);
		}

		private short ReadShort()
		{
			return this._reader.ReadInt16();
		}

		public override bool Read(out short s)
		{
			return this.ReadCurrent<short>(out s, BinStream.ValueType.Short);
		}

		private ushort ReadUshort()
		{
			return this._reader.ReadUInt16();
		}

		public override bool Read(out ushort s)
		{
			return this.ReadCurrent<ushort>(out s, BinStream.ValueType.Ushort);
		}

		private int ReadInt()
		{
			return this._reader.ReadInt32();
		}

		public override bool Read(out int i)
		{
			return this.ReadCurrent<int>(out i, BinStream.ValueType.Int);
		}

		private uint ReadUint()
		{
			return this._reader.ReadUInt32();
		}

		public override bool Read(out uint i)
		{
			return this.ReadCurrent<uint>(out i, BinStream.ValueType.Uint);
		}

		private long ReadLong()
		{
			return this._reader.ReadInt64();
		}

		public override bool Read(out long l)
		{
			return this.ReadCurrent<long>(out l, BinStream.ValueType.Long);
		}

		private ulong ReadUlong()
		{
			return this._reader.ReadUInt64();
		}

		public override bool Read(out ulong l)
		{
			return this.ReadCurrent<ulong>(out l, BinStream.ValueType.Ulong);
		}

		private float ReadFloat()
		{
			return this._reader.ReadSingle();
		}

		public override bool Read(out float f)
		{
			return this.ReadCurrent<float>(out f, BinStream.ValueType.Float);
		}

		private double ReadDouble()
		{
			return this._reader.ReadDouble();
		}

		public override bool Read(out double d)
		{
			return this.ReadCurrent<double>(out d, BinStream.ValueType.Double);
		}

		private string ReadString()
		{
			// Reads the BinaryReader length-prefixed string inside a StringVal section; the
			// section's size header has already been consumed.
			return this._reader.ReadString();
		}

		public override bool Read(out string s)
		{
			return this.ReadCurrent<string>(out s, BinStream.ValueType.StringVal);
		}

		private object ReadDummy()
		{
			return null;
		}

		/// <summary>
		/// True when the value at the read position is an Empty marker; the read then consumes that
		/// single type byte.
		/// </summary>
		public override bool ReadEmpty()
		{
			object obj;
			return this.ReadCurrent<object>(out obj, BinStream.ValueType.Empty);
		}

		/// <summary>
		/// Returns the keys of the current Object section in the order their values appear in the
		/// stream. Returns null when there is no current section or the section is an Array.
		/// </summary>
		public override IEnumerable<SerializationID> PeekSectionKeys()
		{
			BinReadStream.SectionData currentSectionData = this.CurrentSectionData;
			if (currentSectionData == null)
			{
				return null;
			}
			return currentSectionData.GetKeysInOrder();
		}

		/// <summary>
		/// Resolves a 4-byte key id through the key table. An id outside the table gives null,
		/// which ScanContents treats as a failure.
		/// </summary>
		private SerializationID ReadSerializationID()
		{
			int keyId = this._reader.ReadInt32();
			return this._key2Id.GetIdKey(keyId);
		}

		/// <summary>
		/// Reports the CLR type of the next value without moving the section's read position, for
		/// example typeof(Array) for an Array section. Returns null if the header cannot be read,
		/// including after ReadKey on an absent key.
		/// </summary>
		public override Type PeekType()
		{
			int valueSize;
			BinStream.ValueType valueType = this.ReadTypeAndSize(this.CurrentReadPos(), out valueSize);
			if (valueType == BinStream.ValueType.Invalid)
			{
				return null;
			}
			return BinStream.Value2Type[valueType];
		}

		/// <summary>
		/// Rebuilds the id table by registering each name in file order, so ids 0, 1, 2 and so on
		/// match the ones BinWriteStream assigned. The Array section is made current so the string
		/// reads advance through it. The loop ends when a read past the section's end fails, and
		/// the table must end exactly at the end of the stream.
		/// </summary>
		private bool ReadKeyTable(long position)
		{
			this._key2Id.Clear();
			BinReadStream.SectionData sectionData = this.ReadSection(position, false);
			if (sectionData == null)
			{
				return false;
			}
			this.SetSection(sectionData);
			string keyName;
			while (this.Read(out keyName))
			{
				SerializationID id = SerializationID.GetID(keyName);
				this._key2Id.GetKeyId(id);
			}
			if (this.CurrentReadPos() != this._reader.BaseStream.Length)
			{
				return false;
			}
			// Resetting to no section leaves the reader positioned at the root content for the
			// caller.
			this.SetSection(null);
			return true;
		}

		private BinaryReader _reader;

		private long _contentStart;

		private long _contentEnd;

		/// <summary>
		/// Key id table shared by every section. ReadKeyTable fills it before any Object section is
		/// scanned.
		/// </summary>
		private readonly BinStream.Key2Id _key2Id = new BinStream.Key2Id();

		private Dictionary<BinStream.ValueType, Func<object>> _defaultReadFunc = new Dictionary<BinStream.ValueType, Func<object>>();

		/// <summary>
		/// Bounds and read position of one open Array or Object section. Object sections also index
		/// the stream offset of each key's value.
		/// </summary>
		private class SectionData : ReadStream.Section
		{
			public bool HasKeys
			{
				get
				{
					return this._type == BinStream.ValueType.Object;
				}
			}

			private long StreamPosition
			{
				get
				{
					return this._readStream._reader.BaseStream.Position;
				}
			}

			public SectionData(BinReadStream readStream) : base(readStream.CurrentSection)
			{
				this._readStream = readStream;
			}

			/// <summary>
			/// StartPos is the type byte, EndPos is one past the last byte, and ReadPos starts at
			/// the first byte after the size field.
			/// </summary>
			public bool Open(long streamPos, BinStream.ValueType valType)
			{
				this.StartPos = streamPos;
				int sectionSize;
				BinStream.ValueType valueType = this._readStream.ReadTypeAndSize(streamPos, out sectionSize);
				if (valueType != valType)
				{
					return false;
				}
				this._type = valType;
				this.EndPos = this.StartPos + sectionSize + 1L;
				this.ReadPos = this.StreamPosition;
				return this.ScanContents();
			}

			/// <summary>
			/// Object sections are positioned only by SetKey. A missing key's -1 must stay negative
			/// so that later reads keep failing.
			/// </summary>
			public void AdvanceReadPos(int size)
			{
				if (this.HasKeys || this.ReadPos < 0L)
				{
					return;
				}
				this.ReadPos += size;
			}

			public void SetKey(SerializationID key)
			{
				this._currentKey = key;
				if (!this._keyOffsets.TryGetValue(this._currentKey, out this.ReadPos))
				{
					this.ReadPos = -1L;
				}
			}

			public IEnumerable<SerializationID> GetKeysInOrder()
			{
				Dictionary<SerializationID, long> keyOffsets = this._keyOffsets;
				if (keyOffsets == null)
				{
					return null;
				}
				return from kv in keyOffsets.OrderBy((KeyValuePair<SerializationID, long> kv) => kv.Value)
				select kv.Key;
			}

			/// <summary>
			/// Walks an Object section's key/value pairs once, recording for each key the offset of
			/// its value's type byte. Example: a key header at offset 20 (StringRef plus a 4-byte
			/// id) puts the value at 25, and an int value there puts the next key at 30. Fails on
			/// an unresolvable key, an unreadable value header, or pairs that overrun EndPos. A
			/// duplicate key makes Dictionary.Add throw ArgumentException.
			/// </summary>
			private bool ScanContents()
			{
				if (!this.HasKeys)
				{
					return true;
				}
				this._keyOffsets = new Dictionary<SerializationID, long>();
				long offset = this.ReadPos;
				while (offset < this.EndPos)
				{
					int keySize;
					SerializationID key;
					if (!this._readStream.ReadInternal<SerializationID>(offset, out key, BinStream.ValueType.StringRef, out keySize) || key == null)
					{
						return false;
					}
					offset += keySize + 1;
					this._keyOffsets.Add(key, offset);
					int valueSize;
					this._readStream.ReadTypeAndSize(offset, out valueSize);
					if (valueSize < 0)
					{
						return false;
					}
					offset += valueSize + 1L;
				}
				return offset <= this.EndPos;
			}

			private readonly BinReadStream _readStream;

			private BinStream.ValueType _type;

			/// <summary>
			/// These are absolute stream positions; ReadPos is -1 after ReadKey on an absent key.
			/// </summary>
			public long StartPos;

			public long EndPos;

			public long ReadPos;

			private Dictionary<SerializationID, long> _keyOffsets;

			private SerializationID _currentKey;
		}
	}
}
