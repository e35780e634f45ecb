using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Parsing and printing shared by the console's commands and variables.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// How console text becomes a value of each type that commands and variables may take.
        /// Numbers use the invariant culture.
        /// </summary>
        public static readonly Dictionary<Type, Func<string, object>> TypeToConvertFunc = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string), s => s },
            { typeof(bool), s => s == "1" || bool.Parse(s) },
            { typeof(int), s => int.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(uint), s => uint.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(long), s => long.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(float), s => float.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(double), s => double.Parse(s, CultureInfo.InvariantCulture) },
        };

        /// <summary>
        /// Skips spaces and tabs; tells whether any text is left.
        /// </summary>
        public static bool SkipWhitespace(TextReader reader)
        {
            int next = reader.Peek();
            while (next != -1 && char.IsWhiteSpace((char)next))
            {
                reader.Read();
                next = reader.Peek();
            }
            return next != -1;
        }

        /// <summary>
        /// Prints "name = value", with the variable's description when asked.
        /// </summary>
        public static void DumpVariableInfo(string variableName, IConsole console, bool withDescription)
        {
            ConsoleVariableAttribute.GetInfo(variableName, out string value, out ConsoleVariableAttribute info);
            console.WriteLine("{0} = {1}", variableName, value);
            if (withDescription && !string.IsNullOrEmpty(info.Description))
            {
                console.WriteLine("  {0}", info.Description);
            }
        }
    }
}
