namespace Base.Serialization.Streams
{
	/// <summary>
	/// Stream class for serialization writing. All streams must be sequential and must behave similarly to Json data.<para/>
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
	public abstract class WriteStream : BaseStream
	{
		protected WriteStream() { }

		public abstract void OpenSection(bool withIDs = false);
		public abstract void CloseSection();

		public abstract void WriteKey(SerializationID id);

		public abstract void Write(bool b);
		public abstract void Write(byte b);
		public abstract void Write(sbyte b);
		public abstract void Write(char c);
		public abstract void Write(short s);
		public abstract void Write(ushort s);
		public abstract void Write(int i);
		public abstract void Write(uint i);
		public abstract void Write(long l);
		public abstract void Write(ulong l);
		public abstract void Write(float f);
		public abstract void Write(double d);
		public abstract void Write(string s);
		public abstract void WriteEmpty();
	}
}
