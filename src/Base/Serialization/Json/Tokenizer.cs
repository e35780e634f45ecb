/*
 * Reads characters one at a time from the reader, skips whitespace between tokens, and picks a
 * token kind from the first character. PeekToken reads and caches the next token, and ReadToken
 * hands out that cache and clears it. Any number of peeks therefore cost one read until the token
 * is consumed. Bad input throws ArgumentException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Base.Serialization.Json
{
	/// <summary>
	/// Splits Json text into tokens: the separators { } [ ] : and , as Separator tokens, quoted
	/// strings with their escapes resolved, numbers, true, false and null. One token can be peeked
	/// ahead.
	/// </summary>
	public class Tokenizer : IDisposable
	{
		private readonly TextReader _reader;
		/// <summary>
		/// Nullable because Token is a value type; null means nothing is cached.
		/// </summary>
		private Token? _peeked;

		public Tokenizer(TextReader reader)
		{
			_reader = reader;
		}

		public void Dispose()
		{
			_reader.Dispose();
		}

		public Token PeekToken()
		{
			if (_peeked == null)
			{
				_peeked = Next();
			}
			return _peeked.Value;
		}

		public Token ReadToken()
		{
			Token token = PeekToken();
			_peeked = null;
			return token;
		}

		private Token Next()
		{
			int c = _reader.Peek();
			while (c >= 0 && char.IsWhiteSpace((char)c))
			{
				_reader.Read();
				c = _reader.Peek();
			}
			if (c < 0)
			{
				// This token is returned again on every later call, since the reader stays at its
				// end.
				return new Token { Kind = TokenKind.EndOfStream };
			}

			char ch = (char)c;
			switch (ch)
			{
				case '{':
				case '}':
				case '[':
				case ']':
				case ':':
				case ',':
					_reader.Read();
					return new Token { Kind = TokenKind.Separator, String = ch.ToString() };
				case '"':
					_reader.Read();
					return new Token { Kind = TokenKind.String, String = ReadString() };
			}

			if (ch == '-' || char.IsDigit(ch))
			{
				// Takes the longest run of number characters and lets double.TryParse with the
				// invariant culture judge it. For example, "-1.5e3" gives -1500, while "1-2"
				// throws.
				string number = ReadWhile(x => x == '-' || x == '+' || x == '.' || x == 'e' || x == 'E' || char.IsDigit(x));
				if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
					throw new ArgumentException("Json tokenizer: invalid number " + number);
				return new Token { Kind = TokenKind.Number, Number = value };
			}

			// Only lowercase literals match, so "True" throws. When the character is not a letter,
			// the word is empty and the message shows that character, which stays unread.
			string word = ReadWhile(char.IsLetter);
			switch (word)
			{
				case "true":
					return new Token { Kind = TokenKind.Bool, Bool = true };
				case "false":
					return new Token { Kind = TokenKind.Bool, Bool = false };
				case "null":
					return new Token { Kind = TokenKind.Null };
			}
			throw new ArgumentException("Json tokenizer: unexpected input " + (word.Length > 0 ? word : ch.ToString()));
		}

		private string ReadWhile(Func<char, bool> accept)
		{
			var sb = new StringBuilder();
			int c;
			while ((c = _reader.Peek()) >= 0 && accept((char)c))
			{
				sb.Append((char)_reader.Read());
			}
			return sb.ToString();
		}

		private string ReadString()
		{
			var sb = new StringBuilder();
			while (true)
			{
				int c = _reader.Read();
				if (c < 0)
					throw new ArgumentException("Json tokenizer: missing closing quote");
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append((char)c);
					continue;
				}
				int e = _reader.Read();
				switch (e)
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						var hex = new char[4];
						if (_reader.Read(hex, 0, 4) != 4)
							throw new ArgumentException("Json tokenizer: truncated \\u escape");
						sb.Append((char)int.Parse(new string(hex), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						break;
					default:
						throw new ArgumentException("Json tokenizer: invalid escape \\" + (e < 0 ? "" : ((char)e).ToString()));
				}
			}
		}
	}
}
