using System;
using System.Collections.Generic;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// Stream class for serialization reading. All streams must be sequential and must behave similarly to Json data.<para/>
	/// 
	/// Write methods require a section to be opened before keys can be written. Objects consist of a grouped section, in which
	/// named keys with individual values may reside. Arrays consist of an ungrouped section, in which an unnamed sequence of values
	/// is located. Streams may discard section IDs when reading an array.<para/>
	/// 
	/// There must be no values in a stream that can't fit nicely into a tree structure, in which an unnested value might exist
	/// by itself while sections can be inserted.<para/>
	/// 
	/// At all times, at least one primitive write method (Write(string)) must be called between opens and closes of a section.
	/// This is necessary to properly handle Json format serializations with multiple top-level values (e.g. for serializing behaviors).
	/// A value must be written, i.e. Json output may never be just an empty string. WriteEmpty() should be called at all times
	/// in which a section would otherwise be opened and closed in succession.
	/// </summary>
	public abstract class ReadStream : BaseStream
	{
		public Section CurrentSection { get; protected set; }

		public abstract Section ReadSection(bool withIDs);
		public virtual void SetSection(Section section) { CurrentSection = section; }
		/// <summary>
		/// This returns false without changing the current section when the next value is not the
		/// requested kind.
		/// </summary>
		public bool OpenSection(bool withIDs)
		{
			Section newSection = ReadSection(withIDs);
			if (newSection == null)
				return false;
			SetSection(newSection);
			return true;
		}
		/// <summary>
		/// Closing at the root level returns false.
		/// </summary>
		public bool CloseSection()
		{
			if (CurrentSection == null)
				return false;
			SetSection(CurrentSection.Parent);
			return true;
		}

		public abstract void ReadKey(SerializationID id);

		public abstract bool Read(out bool b);
		public abstract bool Read(out byte b);
		public abstract bool Read(out sbyte b);
		public abstract bool Read(out char c);
		public abstract bool Read(out short s);
		public abstract bool Read(out ushort s);
		public abstract bool Read(out int i);
		public abstract bool Read(out uint i);
		public abstract bool Read(out long l);
		public abstract bool Read(out ulong l);
		public abstract bool Read(out float f);
		public abstract bool Read(out double d);
		public abstract bool Read(out string s);
		public abstract bool ReadEmpty();

		/// <summary> Returns all keys in the current section. Returns null if reading a non-keyed (array) section. </summary>
		public abstract IEnumerable<SerializationID> PeekSectionKeys();
		/// <summary> Peeks the type of the current unprocessed object for the purposes of type lookup and forwarding. </summary>
		public abstract Type PeekType();


		protected ReadStream() { }


		public class Section
		{
			public Section Parent { get; protected set; }

			public Section(Section parent) { Parent = parent; }
		}
	}

	/// <summary>
	/// Reads a Json section from a serialization stream, with the ability to exit the section using a using block.<para/>
	/// 
	/// On dispose, ensures that a valid stream has advanced appropriately to the next element.
	/// </summary>
	public sealed class ReadSection : IDisposable
	{
		private ReadStream _readStream;
		public bool Success { get; private set; }

		public ReadSection(ReadStream readStream, bool withIDs = true)
		{
			_readStream = readStream;
			Success = _readStream.OpenSection(withIDs);
		}

		public void Dispose()
		{
			if (Success) { Success = _readStream.CloseSection(); }
		}
	}
}
