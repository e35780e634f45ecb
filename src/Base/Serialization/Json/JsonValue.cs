/*
 * Classifies and unwraps the plain objects the Json parser produces: dictionaries for objects,
 * lists for arrays, strings, doubles and bools, with C# null for Json null. Type reports Invalid
 * for anything else, such as a boxed int.
 */
using System;
using System.Collections.Generic;

namespace Base.Serialization.Json
{
	public static class JsonValue
	{
		public static JsonValueType Type(object val)
		{
			if (val == null) { return JsonValueType.Null; }
			if (val is IDictionary<string, object>) { return JsonValueType.Object; }
			if (val is List<object>) { return JsonValueType.Array; }
			if (val is string) { return JsonValueType.String; }
			if (val is double) { return JsonValueType.Number; }
			if (val is bool) { return JsonValueType.Bool; }

			return JsonValueType.Invalid;
		}

		public static IDictionary<string, object> Object(object val) { return val as IDictionary<string, object>; }
		public static IList<object> Array(object val) { return val as IList<object>; }
		public static string String(object val) { return val as string; }
		/// <summary>
		/// Gives NaN instead of throwing when the value is not a boxed double, so a boxed int 3
		/// yields NaN.
		/// </summary>
		public static double Number(object val) { return val is double ? (double) val : Double.NaN; }
		public static bool Bool(object val) { return !(val is bool) || (bool) val; }
	}
}
