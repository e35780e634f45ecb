/*
 * Serves the ReadStream calls from a Json document that Open parses fully into memory. Each opened
 * section wraps one object or array and keeps a cursor: an index for arrays, or the key last set
 * by ReadKey for objects. Every Read peeks the value at that cursor, checks its Json type and
 * converts it, and only then consumes it, so a failed read leaves the cursor where it was. Before
 * any section is open, the parsed root is what PeekType and ReadSection look at. 64-bit integers
 * and non-finite numbers are read back from wrapped one-key objects such as { "_@long": "1234" }.
 */
using Base.Serialization.General;
using Base.Serialization.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Base.Utils.Dbg;

namespace Base.Serialization.Streams
{
	/// <summary>
	/// ReadStream implementation that takes a Json object from a stream and interprets it in first-child-first order
	/// (pre-order, depth-first).
	/// </summary>
	public class JsonReadStream : ReadStream
	{
		private object _content;

		private SectionData CurrentSectionData { get { return (SectionData) CurrentSection; } }


		public override bool Open(Stream srcStream, bool disposeSrcStream)
		{
			// The reader leaves srcStream open unless disposeSrcStream is set, so disposing the
			// parser closes the source stream only when the caller hands it over.
			using (Parser parser = new Parser(new StreamReader(srcStream, Defaults.EncodingUTF8, false, 1024, !disposeSrcStream)))
			{
				// Parse errors are logged and turned into a false result instead of being
				// rethrown, and _content is left as it was.
				try { _content = parser.Parse(); }
				catch (Exception e)
				{
					string message = string.Format("Exception caught while reading Json {0}. Exception contents:\n{1}", srcStream, e);
					Diag.LogError(message);
					return false;
				}
			}
			return true;
		}

		public override void Dispose()
		{
		}


		public override ReadStream.Section ReadSection(bool withIDs)
		{
			object value;
			// With no section open, the root is the candidate and is never consumed, so the root
			// can be opened again after closing back to the top.
			if (CurrentSectionData == null) { value = _content; }
			else { if (!CurrentSectionData.PeekValue(out value)) { return null; } }

			// withIDs asks for a keyed section, which must be a Json object. Otherwise the value
			// must be an array. A mismatch returns null without consuming anything.
			if (withIDs) { if (JsonValue.Object(value) == null) { return null; } }
			else { if (JsonValue.Array(value) == null) { return null; } }

			SectionData section = new SectionData(CurrentSectionData, value);
			// The parent's cursor moves past the new section now, so after CloseSection returns to
			// the parent, its next read sees the following value.
			if (CurrentSectionData != null) { CurrentSectionData.ConsumeCurrentValue(); }
			return section;
		}

		public override void ReadKey(SerializationID id)
		{
			if (CurrentSectionData == null) { return; }
			CurrentSectionData.SetID(id);
		}


		private bool PeekJsonValue(JsonValueType jsonType, out object val)
		{
			val = null;

			if (CurrentSectionData == null) { return false; }
			if (!CurrentSectionData.PeekValue(out val)) { return false; }
			if (JsonValue.Type(val) != jsonType) { return false; }

			return true;
		}

		private bool ReadValue<T>(JsonValueType jsonType, out T v, bool consumeValue = true)
		{
			v = default(T);
			object val;
			if (!PeekJsonValue(jsonType, out val)) { return false; }

			// Json numbers arrive as double, and Convert.ChangeType rounds them to the target
			// type. For example, 2.5 read as int gives 2 (round half to even), and 300 read as
			// byte throws OverflowException, which leaves the value unconsumed.
			v = (T) Convert.ChangeType(val, typeof(T));
			if (consumeValue) { CurrentSectionData.ConsumeCurrentValue(); }

			return true;
		}

		public override bool Read(out bool b) { return ReadValue(JsonValueType.Bool, out b); }
		public override bool Read(out byte b) { return ReadValue(JsonValueType.Number, out b); }
		public override bool Read(out sbyte b) { return ReadValue(JsonValueType.Number, out b); }
		public override bool Read(out char c)
		{
			c = '\0';
			string s;
			// The string is read without consuming it, so a string that is not exactly one
			// character, such as "ab", returns false and stays at the cursor.
			if (!ReadValue(JsonValueType.String, out s, false))
				return false;
			if (s?.Length != 1)
				return false;
			else
				c = s.First();
			CurrentSectionData?.ConsumeCurrentValue();
			return true;
		}
		public override bool Read(out short s) { return ReadValue(JsonValueType.Number, out s); }
		public override bool Read(out ushort s) { return ReadValue(JsonValueType.Number, out s); }
		public override bool Read(out int i) { return ReadValue(JsonValueType.Number, out i); }
		public override bool Read(out uint i) { return ReadValue(JsonValueType.Number, out i); }

		private bool GetEncapsulated(object obj, string key, JsonValueType expectedType, out object v)
		{
			v = null;
			object value;
			// Callers pass only values already known to be Json objects; the key must exist and
			// hold a value of the expected type.
			if (obj == null || !JsonValue.Object(obj).TryGetValue(key, out value)) { return false; }
			if (JsonValue.Type(value) != expectedType) { return false; }
			v = value;
			return true;
		}

		private bool PeekEncapsulated(string key, JsonValueType expectedType, out object v)
		{
			v = null;
			object value;
			if (!PeekJsonValue(JsonValueType.Object, out value)) { return false; }

			return GetEncapsulated(value, key, expectedType, out v);
		}

		public override bool Read(out long l)
		{
			l = 0;
			object value;
			// A long is expected as { "_@long": "1234" } and a plain Json number is not accepted
			// here. A string that fails Int64.TryParse leaves the value unconsumed.
			if (!PeekEncapsulated("_@long", JsonValueType.String, out value)) { return false; }
			if (!Int64.TryParse(JsonValue.String(value), out l)) { return false; }

			CurrentSectionData?.ConsumeCurrentValue();
			return true;
		}

		public override bool Read(out ulong l)
		{
			l = 0;
			object value;
			if (!PeekEncapsulated("_@ulong", JsonValueType.String, out value)) { return false; }
			if (!UInt64.TryParse(JsonValue.String(value), out l)) { return false; }

			CurrentSectionData?.ConsumeCurrentValue();
			return true;
		}

		public override bool Read(out float f)
		{
			f = 0;
			object value;
			// Non-finite values arrive wrapped, as in { "_@number": "NaN" }; any other value is
			// read as a plain Json number.
			if (PeekEncapsulated("_@number", JsonValueType.String, out value))
			{
				if (!float.TryParse(JsonValue.String(value), out f))
					return false;
				CurrentSectionData?.ConsumeCurrentValue();
				return true;
			}
			else
				return ReadValue(JsonValueType.Number, out f);
		}

		public override bool Read(out double d)
		{
			d = 0;
			object value;
			if (PeekEncapsulated("_@number", JsonValueType.String, out value))
			{
				if (!double.TryParse(JsonValue.String(value), out d))
					return false;
				CurrentSectionData?.ConsumeCurrentValue();
				return true;
			}
			else
				return ReadValue(JsonValueType.Number, out d);
		}

		public override bool Read(out string s) { return ReadValue(JsonValueType.String, out s); }

		public override bool ReadEmpty() { object o; return ReadValue(JsonValueType.Null, out o); }


		public override IEnumerable<SerializationID> PeekSectionKeys()
		{
			IDictionary<string, object> dict = CurrentSectionData?.Object;
			// Null at the root or in an array section; otherwise each key name is interned through
			// SerializationID.GetID.
			return dict?.Keys.Select(SerializationID.GetID);
		}

		public override Type PeekType()
		{
			object val;
			if (CurrentSectionData != null)
			{
				// Reading from current section.
				if (!CurrentSectionData.PeekValue(out val)) { return null; }
			}
			else
			{
				// Start of stream.
				val = _content;
			}

			switch (JsonValue.Type(val))
			{
				case JsonValueType.Null: return typeof(void);
				case JsonValueType.Bool: return typeof(bool);
				case JsonValueType.Number: return typeof(double);
				case JsonValueType.String: return typeof(string);
				case JsonValueType.Object:
					// Json only supports standard types and string-keyed collections (objects) or lists (arrays).
					// We analyze encapsulated value types to extract the underlying value:
					// Encapsulated longs and ulongs are of form { "_@long": "1234" } or { "_@ulong": "1234" }.
					object l;
					if (GetEncapsulated(val, "_@long", JsonValueType.String, out l)) { return typeof(long); }
					object ul;
					if (GetEncapsulated(val, "_@ulong", JsonValueType.String, out ul)) { return typeof(ulong); }
					// If none of the above match, we return simply 'object'.
					// Objects with native Json types like { "my_int": 123 } will be unpacked on a key-by-key
					// level ("my_int" -> double(123)).
					return typeof(object);
				case JsonValueType.Array: return typeof(Array);
				case JsonValueType.Invalid: return null;
				default: throw new InvalidEnumArgumentException("JsonReadStream.PeekType(): value of unknown type encountered");
			}
		}




		/// <summary>
		/// Cursor over one object or array. For arrays, _arrayIndex counts consumed elements. For
		/// objects, _currentId names the value to read next and is cleared on consume, so each
		/// keyed value needs its own ReadKey.
		/// </summary>
		private class SectionData : Section
		{
			private object _value;
			private int _arrayIndex;
			private SerializationID _currentId;

			// Array may be null if this section does not represent an array.
			public IList<object> Array { get { return JsonValue.Array(_value); } }
			// Object may be null if this section does not represent an object/dictionary.
			public IDictionary<string, object> Object { get { return JsonValue.Object(_value); } }


			public SectionData(SectionData parent, object content)
				: base(parent)
			{
				_value = content;
			}


			public void SetID(SerializationID id)
			{
				if (Object != null) { _currentId = id; }
			}

			public bool PeekValue(out object val)
			{
				IList<object> array = Array;
				// The array path applies only while no key is set, and it runs out when the index
				// reaches Count, which makes PeekValue false and ends iteration.
				if (_currentId == null && array != null && _arrayIndex < array.Count)
				{
					val = array[_arrayIndex];
					return true;
				}

				IDictionary<string, object> obj = Object;
				if (_currentId != null && obj != null)
				{
					return obj.TryGetValue(_currentId.Name, out val);
				}

				val = null;
				return false;
			}

			public void ConsumeCurrentValue()
			{
				if (Array != null) { ++_arrayIndex; }
				else { _currentId = null; }
			}
		}
	}
}
