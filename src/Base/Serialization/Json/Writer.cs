/*
 * Tracks nesting with two parallel stacks, one entry per open object or array, plus a flag that is
 * set between a key and its value. Every value goes through BeginValue, which inside an object
 * requires a pending key and otherwise asks Separate for a comma. Keys call Separate themselves,
 * so the comma goes before the key and never between key and value. For example, OpenObject,
 * WriteKey("a"), Write(1), WriteKey("b"), Write(true), CloseObject gives {"a":1,"b":true}.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Base.Serialization.Json
{
	/// <summary>
	/// Writes Json text: objects and arrays are opened and closed around their values, and inside
	/// an object each value follows its key. Commas are put in between as needed.
	/// </summary>
	public class Writer : IDisposable
	{
		private readonly TextWriter _writer;
		// For each open object or array: true for an object. The count tells whether a value was
		// already written in it.
		private readonly Stack<bool> _isObject = new Stack<bool>();
		private readonly Stack<int> _count = new Stack<int>();
		private bool _afterKey;

		public Writer(TextWriter writer)
		{
			_writer = writer;
		}

		/// <summary>
		/// Both properties look only at the innermost open container.
		/// </summary>
		public bool IsObjectOpen => _isObject.Count > 0 && _isObject.Peek();
		public bool IsArrayOpen => _isObject.Count > 0 && !_isObject.Peek();

		public void Dispose()
		{
			_writer.Dispose();
		}

		/// <summary>
		/// Writes a value tree as the Parser gives it (objects as string-keyed dictionaries,
		/// arrays as lists, strings, numbers, bools and nulls) to a file.
		/// </summary>
		public static void WriteJson(object value, string path)
		{
			// StreamWriter(path) creates or overwrites the file. Disposing the Writer disposes the
			// StreamWriter, which flushes the text.
			using (var writer = new Writer(new StreamWriter(path)))
			{
				writer.WriteValue(value);
			}
		}

		private void WriteValue(object value)
		{
			switch (value)
			{
				case null:
					WriteNull();
					break;
				case string s:
					Write(s);
					break;
				case bool b:
					Write(b);
					break;
				// Numbers must be boxed doubles; a boxed int or float reaches the default case and
				// throws.
				case double d:
					Write(d);
					break;
				case IDictionary<string, object> obj:
					OpenObject();
					// Keys are written in the dictionary's enumeration order.
					foreach (KeyValuePair<string, object> pair in obj)
					{
						WriteKey(pair.Key);
						WriteValue(pair.Value);
					}
					CloseObject();
					break;
				case IList<object> list:
					OpenArray();
					foreach (object item in list)
					{
						WriteValue(item);
					}
					CloseArray();
					break;
				default:
					throw new ArgumentException("Json writer: cannot write a value of type " + value.GetType());
			}
		}

		public void OpenObject()
		{
			BeginValue();
			_writer.Write('{');
			_isObject.Push(true);
			_count.Push(0);
		}

		public void CloseObject()
		{
			if (!IsObjectOpen)
				throw new InvalidOperationException("Json writer: no object is open");
			_isObject.Pop();
			_count.Pop();
			_writer.Write('}');
		}

		public void OpenArray()
		{
			BeginValue();
			_writer.Write('[');
			_isObject.Push(false);
			_count.Push(0);
		}

		public void CloseArray()
		{
			if (!IsArrayOpen)
				throw new InvalidOperationException("Json writer: no array is open");
			_isObject.Pop();
			_count.Pop();
			_writer.Write(']');
		}

		public void WriteKey(string key)
		{
			if (!IsObjectOpen)
				throw new InvalidOperationException("Json writer: a key needs an open object");
			if (_afterKey)
				throw new InvalidOperationException("Json writer: key written twice");
			Separate();
			WriteString(key);
			_writer.Write(':');
			_afterKey = true;
		}

		public void Write(bool b) { BeginValue(); _writer.Write(b ? "true" : "false"); }
		public void Write(byte b) { Write((long)b); }
		public void Write(sbyte b) { Write((long)b); }
		public void Write(short s) { Write((long)s); }
		public void Write(ushort s) { Write((long)s); }
		public void Write(int i) { Write((long)i); }
		/// <summary>
		/// All integer overloads widen to long, so they print without a decimal point; for example,
		/// Write(42) writes 42.
		/// </summary>
		public void Write(uint i) { Write((long)i); }

		private void Write(long l)
		{
			BeginValue();
			_writer.Write(l.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(double d)
		{
			BeginValue();
			// The "R" round-trip format with the invariant culture uses a dot as the decimal
			// separator and writes enough digits to read the same double back; for example, 0.1
			// writes 0.1.
			_writer.Write(d.ToString("R", CultureInfo.InvariantCulture));
		}

		public void Write(string s)
		{
			if (s == null)
			{
				WriteNull();
				return;
			}
			BeginValue();
			WriteString(s);
		}

		public void WriteNull()
		{
			BeginValue();
			_writer.Write("null");
		}

		private void BeginValue()
		{
			if (IsObjectOpen && !_afterKey)
				throw new InvalidOperationException("Json writer: a value in an object needs a key first");
			if (_afterKey)
			{
				_afterKey = false;
				return;
			}
			Separate();
		}

		private void Separate()
		{
			if (_count.Count == 0)
				return;
			// Top-level values have no counter and get no comma. Inside a container, the first
			// entry writes no comma and each later entry writes one before itself.
			int count = _count.Pop();
			if (count > 0)
				_writer.Write(',');
			_count.Push(count + 1);
		}

		private void WriteString(string s)
		{
			var sb = new StringBuilder(s.Length + 2);
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
			_writer.Write(sb.ToString());
		}
	}
}
