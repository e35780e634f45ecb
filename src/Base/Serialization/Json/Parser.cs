/*
 * Turns Json text into a tree of plain objects by recursive descent over tokens from a Tokenizer.
 * Parse reads one value and then requires end of input. ParseValue peeks a token and either
 * returns a scalar or hands off to ParseObject or ParseArray. Those call ParseValue for each
 * member, so nesting recurses to any depth. Disposing the parser disposes its tokenizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base.Utils;

namespace Base.Serialization.Json
{
	/// <summary>
	/// Json parser class, reads Json text or file and produces value hierarchy.
	/// Element values are cast to object, Json dictionaries to IDictionary&lt;string,object&gt; and arrays to List&lt;object&gt;.
	/// Dictionary entries are sorted in the order they were encountered, unlike a SortedDictionary.
	/// </summary>
	public class Parser : IDisposable
	{
		public Parser(TextReader reader)
		{
			tokenizer = new Tokenizer(reader);
		}

		private readonly Tokenizer tokenizer;

		public void Dispose()
		{
			tokenizer.Dispose();
		}


		/// <summary>
		/// Anything after the first complete value is an error: for input "1 2", the 1 is parsed,
		/// the peeked token is a Number, and the call throws.
		/// </summary>
		public object Parse()
		{
			object value = ParseValue();
			Token endOfStream = PeekToken();
			if (endOfStream.Kind != TokenKind.EndOfStream)
				throw new ArgumentException(string.Format("Json parser: expected end of input, encountered token of kind {0}", endOfStream.Kind));
			return value;
		}

		public static object ParseJsonFile(string path)
		{
			// The using block disposes the parser, and with it the tokenizer, even when Parse
			// throws.
			using (Parser parser = new Parser(new System.IO.StreamReader(path)))
			{
				return parser.Parse();
			}
		}

		public static object ParseJsonString(string json)
		{
			using (Parser parser = new Parser(new StringReader(json)))
			{
				return parser.Parse();
			}
		}


		private Token PeekToken()
		{
			return tokenizer.PeekToken();
		}

		private Token ReadToken()
		{
			return tokenizer.ReadToken();
		}

		private object ParseValue()
		{
			// The token is only peeked here: scalars are consumed in their own case, while a brace
			// or bracket is left for ParseObject or ParseArray to read as their first step.
			Token token = PeekToken();
			switch (token.Kind)
			{
				case TokenKind.String:
					ReadToken();
					return token.String;
				case TokenKind.Number:
					ReadToken();
					return token.Number;
				case TokenKind.Bool:
					ReadToken();
					return token.Bool;
				case TokenKind.Null:
					ReadToken();
					return null;
				case TokenKind.EndOfStream:
					throw new ArgumentException("Json parser: expecting value beyond end of input");
			}

			// Tokens of any kind not handled above, such as separators, reach these string checks,
			// so a stray ',' or ':' ends in the exception.
			if (token.String == "{")
			{
				return ParseObject();
			}
			else if (token.String == "[")
			{
				return ParseArray();
			}
			else
			{
				throw new ArgumentException("Json parser: expecting value, got " + token.String);
			}
		}

		private IDictionary<string, object> ParseObject()
		{
			Token token = ReadToken(); // '{'
			StableDictionary<string, object> obj = new StableDictionary<string, object>();
			while (true)
			{
				token = ReadToken();
				if (token.Kind == TokenKind.EndOfStream)
					throw new ArgumentException("Json parser: missing closing brace }");
				if (token.Kind == TokenKind.Separator && token.String == "}")
					return obj;
				if (token.Kind != TokenKind.String)
					throw new ArgumentException(string.Format("Json parser: Expecting string key, encountered token of kind {0}", token.Kind));
				string name = token.String;

				token = ReadToken();
				if (token.Kind != TokenKind.Separator || token.String != ":")
					throw new ArgumentException(string.Format("Json parser: expecting colon :, encountered token of kind {0}", token.Kind));

				object value = ParseValue();

				obj.Add(name, value);

				// After each member the next separator is only peeked: ',' is consumed, '}' is
				// left for the loop top to read and return, and any other separator breaks out to
				// the throw below. For {"a":1} this reads '{', "a", ':' and 1, peeks '}', loops,
				// then reads '}' and returns one entry.
				token = PeekToken();
				if (token.Kind != TokenKind.Separator)
					throw new ArgumentException(string.Format("Json parser: expecting comma , or brace }}, encountered token of kind {0}", token.Kind));
				else if (token.String == ",")
					ReadToken();
				else if (token.String == "}")
					continue;
				else
					break;
			}

			throw new ArgumentException("Json parser: expecting comma , or brace }, encountered separator " + token.String);
		}

		private List<object> ParseArray()
		{
			Token token = ReadToken(); // '['
			var array = new List<object>();
			while (true)
			{
				// Checking for ']' before parsing a value lets "[]" return an empty list without
				// calling ParseValue.
				token = PeekToken();
				if (token.Kind == TokenKind.EndOfStream)
					throw new ArgumentException("Json parser: missing closing bracket ]");
				if (token.Kind == TokenKind.Separator && token.String == "]")
				{
					ReadToken();
					return array;
				}

				object value = ParseValue();
				array.Add(value);

				token = PeekToken();
				if (token.Kind != TokenKind.Separator)
					throw new ArgumentException(string.Format("Json parser: expecting comma , or bracket ], encountered token of kind {0}", token.Kind));
				else if (token.String == ",")
					ReadToken();
				else if (token.String == "]")
					continue;
				else
					break;
			}

			throw new ArgumentException("Json parser: expecting comma , or bracket ], encountered separator " + token.String);
		}
	}
}
