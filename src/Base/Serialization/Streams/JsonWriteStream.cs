/*
 * Translates WriteStream calls into calls on a Json Writer that Open builds over the destination
 * stream, so Open must run before any other call. Sections map to Json objects or arrays. Values
 * that Json numbers can't carry exactly are wrapped in one-key objects, which JsonReadStream
 * unpacks.
 */
using Base.Serialization.General;
using Base.Serialization.Json;
using System.Globalization;
using System.IO;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// Implementation of WriteStream that outputs Json data to a target data stream.
	/// </summary>
	public class JsonWriteStream : WriteStream
	{
		private Writer _jsonWriter;

		public override bool Open(Stream dstStream, bool disposeDstStream)
		{
			// The StreamWriter leaves dstStream open when it is disposed, unless disposeDstStream
			// is set.
			TextWriter textWriter = new StreamWriter(dstStream, Defaults.EncodingUTF8, 1024, !disposeDstStream);
			_jsonWriter = new Writer(textWriter);
			return true;
		}

		public override void Dispose()
		{
			_jsonWriter.Dispose();
		}

		public override void OpenSection(bool withIDs)
		{
			if (withIDs) { _jsonWriter.OpenObject(); }
			else { _jsonWriter.OpenArray(); }
		}

		public override void CloseSection()
		{
			if (_jsonWriter.IsObjectOpen) { _jsonWriter.CloseObject(); }
			else if (_jsonWriter.IsArrayOpen) { _jsonWriter.CloseArray(); }
		}

		public override void WriteKey(SerializationID id)
		{
			_jsonWriter.WriteKey(id.Name);
		}

		public override void Write(bool b) { _jsonWriter.Write(b); }
		public override void Write(byte b) { _jsonWriter.Write(b); }
		public override void Write(sbyte b) { _jsonWriter.Write(b); }
		public override void Write(char c) { _jsonWriter.Write(c.ToString()); }
		public override void Write(short s) { _jsonWriter.Write(s); }
		public override void Write(ushort s) { _jsonWriter.Write(s); }
		public override void Write(int i) { _jsonWriter.Write(i); }
		public override void Write(uint i) { _jsonWriter.Write(i); }

		/// <summary>
		/// 64-bit integers go out as strings, as in { "_@long": "1234" }, because the reader sees
		/// every Json number as a double, which holds integers exactly only up to 2^53.
		/// </summary>
		public override void Write(long l)
		{
			_jsonWriter.OpenObject();
			_jsonWriter.WriteKey("_@long");
			_jsonWriter.Write(l.ToString());
			_jsonWriter.CloseObject();
		}

		public override void Write(ulong l)
		{
			_jsonWriter.OpenObject();
			_jsonWriter.WriteKey("_@ulong");
			_jsonWriter.Write(l.ToString());
			_jsonWriter.CloseObject();
		}

		public override void Write(float f) { Write((double) f); }
		public override void Write(double d)
		{
			// Json numbers have no NaN or Infinity, so these go out as { "_@number": "NaN" } with
			// invariant-culture text, and JsonReadStream.Read(out double) unwraps them.
			if (double.IsNaN(d) || double.IsInfinity(d))
			{
				_jsonWriter.OpenObject();
				_jsonWriter.WriteKey("_@number");
				_jsonWriter.Write(d.ToString(CultureInfo.InvariantCulture));
				_jsonWriter.CloseObject();
			}
			else
			{
				_jsonWriter.Write(d);
			}
		}

		public override void Write(string s) { _jsonWriter.Write(s); }
		public override void WriteEmpty() { _jsonWriter.WriteNull(); }
	}
}
