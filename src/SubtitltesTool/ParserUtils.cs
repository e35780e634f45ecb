/*
 * Static text-scanning helpers for subtitle parsers: each takes the source string and a cursor by
 * reference, consumes characters and leaves the cursor after what it read. Callers chain them on
 * one cursor, so call order matters, e.g. an id, two time values, then text lines. Line breaks are
 * CR, LF or CRLF. Most helpers borrow a StringBuilder from a static, unlocked stack and hand it
 * back cleared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SubtitltesTool
{
    public class ParserUtils : MonoBehaviour {
        /// <summary>
        /// Pool of cleared builders; GetFreeBuilder pops one or makes a new one, and PutBuilder
        /// clears it and pushes it back.
        /// </summary>
        private static Stack<StringBuilder> stringBuilders = new Stack<StringBuilder>();

        /// <summary>
        /// Skips the rest of the current line and all breaks after it, then collects lines until an
        /// empty one or the end of text; for "x --&gt; y\r\nHi\r\nThere\r\n\r\n2" it returns
        /// ["Hi","There"] and leaves the cursor on "2".
        /// </summary>
        public static string[] ParseLines(ref string text, ref int pointer)
        {
            SkipTillNewLine(ref text, ref pointer);
            List<string> lines = new List<string>();
            while (true)
            {
                string line = ParseLine(ref text, ref pointer);
                // Leading spaces are dropped first, so a line of only spaces also ends the block.
                if (String.IsNullOrEmpty(line))
                    break;
                lines.Add(line);    
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Stops on the first v without consuming it, or at the end of text.
        /// </summary>
        internal static void SkipTillChar(ref string text, ref int pointer, char v)
        {
            while (pointer < text.Length && text[pointer] != v)
                pointer++;
        }

        /// <summary>
        /// Drops leading spaces, reads up to the next CR or LF and consumes one line break; returns
        /// "" at end of text or on an empty line.
        /// </summary>
        public static string ParseLine(ref string text, ref int pointer)
        {
            StringBuilder line = GetFreeBuilder();
            while (pointer <text.Length &&  text[pointer] == ' ')
            {
                pointer++;
            }
            if (pointer >= text.Length)
            {
                return line.ToString();
            }
            while (pointer < text.Length && (text[pointer] != '\n' && text[pointer] != '\r'))
            {
                line.Append(text[pointer]);
                pointer++;
            }

            SkipNewLineSymbolsOnce(ref text, ref pointer);

            string result = line.ToString();
            PutBuilder(line);
            return result;
        }

        /// <summary>
        /// lineEndReached is true when a line break stopped the read; c itself is consumed, then
        /// one break if it follows directly. There is no end-of-text check, so c or a break must
        /// follow the cursor.
        /// </summary>
        public static string ParseLineTillChar(ref string text, ref int pointer, char c, out bool lineEndReached)
        {
            StringBuilder line = GetFreeBuilder();
            while (text[pointer] != c && (text[pointer] != '\n' && text[pointer] != '\r'))
            {
                line.Append(text[pointer]);
                pointer++;
            }

            lineEndReached = text[pointer] != c;
            if (text[pointer] == c)
                pointer++;

            SkipNewLineSymbolsOnce(ref text, ref pointer);

            string result = line.ToString();
            PutBuilder(line);
            return result;
        }

        /// <summary>
        /// Returns the prefix before the first digit, or the whole string if none; "abc12" gives
        /// "abc".
        /// </summary>
        public static string ReadUntilNumber(ref string text)
        {
            int index = 0;
            StringBuilder sb = GetFreeBuilder();
            while(!Char.IsDigit(text[index]))
            {
                sb.Append(text[index]);
                index++;
                if (index >= text.Length)
                    break;
            }

            string result = sb.ToString();
            PutBuilder(sb);
            return result;
        }

        /// <summary>
        /// Reads hex pairs from the end: the last pair is red, then green, blue, and alpha eight
        /// characters back; channels too short to reach default to 1. "80FF0000" gives a about 0.5,
        /// b 1, g 0, r 0. Any parse failure is logged and yields black.
        /// </summary>
        internal static Color ParseColor(string input)
        {
            try
            {
                int len = input.Length;
                float a = len - 8 >= 0 ? Convert.ToUInt32(input.Substring(len - 8, 2), 16) / 255f : 1;       
                float r = len - 2 >= 0 ? Convert.ToUInt32(input.Substring(len - 2, 2), 16) / 255f : 1;
                float g = len - 4 >= 0 ? Convert.ToUInt32(input.Substring(len - 4, 2), 16) / 255f : 1;
                float b = len - 6 >= 0 ? Convert.ToUInt32(input.Substring(len - 6, 2), 16) / 255f : 1;
                return new Color(r, g, b, a);
            }
            catch(Exception ex)
            {
                Debug.Log("Cant parse this " + input + "; Error: " + ex.Message);
                return Color.black;
            }
        }

        /// <summary>
        /// Last two characters as a hex byte scaled to 0..1; "7F" gives about 0.5.
        /// </summary>
        internal static float ParseColorLastChanel(string v)
        {
            int len = v.Length;
            return  Convert.ToUInt32(v.Substring(len - 2, 2), 16) / 255f;
        }

        /// <summary>
        /// Skips to the first digit, then reads digit groups split by single characters. The last
        /// group is scaled by millisecondsMultiplier, the one before it counts as seconds, and each
        /// earlier group is worth 60 times the next: "01:02:03,500" gives 0.5+3+120+3600 = 3723.5.
        /// </summary>
        public static float ParseTimeValue(ref string text, ref int pointer, float millisecondsMultiplier = 0.001f)
        {
            Stack<short> time = new Stack<short>();
            SkipTillNumber(ref text, ref pointer);
            int len = text.Length;
            while (pointer < len && Char.IsDigit(text[pointer]))
            {
                StringBuilder sb = GetFreeBuilder();
                while (pointer < len && Char.IsDigit(text[pointer]))
                {
                    sb.Append(text[pointer]);
                    pointer++;
                }
                // Steps over the separator; reading stops when the next character is not a digit,
                // as with the space before "-->".
                pointer++;
                // Each group must fit in a short, at most 32767.
                time.Push(short.Parse(sb.ToString()));
                PutBuilder(sb);
            }
            float totalTime = time.Pop() * millisecondsMultiplier;
            float mult = 1;
            while(time.Count > 0)
            {
                short value = time.Pop();
                totalTime += (mult * value);
                mult *= 60;
            }
            return totalTime;
        }

        /// <summary>
        /// Splits the line on commas into at most numberOfParams fields, the last keeping any
        /// further commas; with 3, "a,b,c,d" gives ["a","b","c,d"]. Only spaces before the first
        /// field are skipped, and one line break is consumed.
        /// </summary>
        internal static string[] ParseLineWithBraces(ref string text, ref int pointer, int numberOfParams)
        {
            List<string> lines = new List<string>();
            while (text[pointer] == ' ')
            {
                pointer++;
            }
            do
            {
                StringBuilder line = GetFreeBuilder();

                while ((text[pointer] != ',' || lines.Count >= numberOfParams -1) && (text[pointer] != '\n' && text[pointer] != '\r'))
                {
                    line.Append(text[pointer]);
                    pointer++;
                }

                if (text[pointer] == ',')
                    pointer++;

                string result = line.ToString();
                lines.Add(result);
                PutBuilder(line);
            } while (text[pointer] != '\n' && text[pointer] != '\r');

            SkipNewLineSymbolsOnce(ref text, ref pointer);

            return lines.ToArray();
        }

        /// <summary>
        /// Splits on backslashes outside parentheses, dropping the separators: "a\b(c\d)\e" gives
        /// ["a","b(c\d)","e"], and a leading backslash yields an empty first part.
        /// </summary>
        public static string[] SplitAssCommandsWithBracers(ref string text)
        {
            List<string> result = new List<string>();
            int pointer = 0;
            int braceCount = 0;
            while (pointer < text.Length)
            {
                var rtText = GetFreeBuilder();

                while (text[pointer] != '\\' || braceCount != 0)
                {
                    if (text[pointer] == '(')
                        braceCount++;
                    if (text[pointer] == ')')
                        braceCount--;

                    rtText.Append(text[pointer]);
                    pointer++;
                    if (pointer >= text.Length)
                        break;
                }
                pointer++;
                var item = rtText.ToString();
                result.Add(item);
                PutBuilder(rtText);
            }
            return result.ToArray();
        }

        /// <summary>
        /// No end check, so a digit must follow the cursor.
        /// </summary>
        public static void SkipTillNumber(ref string text, ref int pointer)
        {
            while (!Char.IsDigit(text[pointer]))
                pointer++;
        }

        /// <summary>
        /// Consumes to the first break and then every CR and LF after it, so blank lines that
        /// follow are skipped too.
        /// </summary>
        public static void SkipTillNewLine(ref string text, ref int pointer)
        {
            while (text[pointer] != '\n' && text[pointer] != '\r')
                pointer++;

            SkipNewLineSymbols(ref text, ref pointer);
        }

        public static void SkipNewLineSymbols(ref string text, ref int pointer)
        {
            while (text[pointer] == '\n' || text[pointer] == '\r')
                pointer++;
        }

        /// <summary>
        /// Consumes at most one break: CRLF, a lone CR or a lone LF.
        /// </summary>
        public static void SkipNewLineSymbolsOnce(ref string text, ref int pointer)
        {
            if (pointer < text.Length && text[pointer] == '\r')
                pointer++;
            if (pointer < text.Length && text[pointer] == '\n')
                pointer++;
        }

        /// <summary>
        /// Parses the rest of the line from the first digit as an int, then steps over one
        /// character, so with CRLF the LF is left for the next reader.
        /// </summary>
        public static int ReadNextInt(ref string text, ref int pointer)
        {
            SkipTillNumber(ref text, ref pointer);
            StringBuilder sb = GetFreeBuilder();
            while (text[pointer] != '\n' && text[pointer] != '\r')
            {
                sb.Append(text[pointer]);
                pointer++;
            }
            pointer++;
            int result = int.Parse(sb.ToString());
            PutBuilder(sb);
            return result;
        }

        private static StringBuilder GetFreeBuilder()
        {
            if(stringBuilders.Count > 0)
                return stringBuilders.Pop();
            return new StringBuilder();
        }

        private static void PutBuilder(StringBuilder builder)
        {
            // Capacity 0 releases the buffer, so a reused builder grows again on its next use.
            builder.Length = 0;
            builder.Capacity = 0;
            stringBuilders.Push(builder);
        }
    }
}
