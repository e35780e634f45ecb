// Stand-in of the Unity engine's ColorUtility: colors to and from HTML hex strings, computed for real.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(color.r), ToByte(color.g), ToByte(color.b));
        }

        /// <summary>Reads "#RGB", "#RRGGBB", "#RRGGBBAA" (the # optional) or a basic color name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            string s = htmlString.Trim();
            switch (s.ToLowerInvariant())
            {
                case "red": color = Color.red; return true;
                case "green": color = Color.green; return true;
                case "blue": color = Color.blue; return true;
                case "white": color = Color.white; return true;
                case "black": color = Color.black; return true;
                case "yellow": color = Color.yellow; return true;
                case "grey":
                case "gray": color = Color.gray; return true;
            }
            // The # is optional here. Unity reads a string without # only as a color name, so
            // "FF0000" fails there.
            if (s.StartsWith("#"))
            {
                s = s.Substring(1);
            }
            if (s.Length == 3 || s.Length == 4)
            {
                string expanded = "";
                foreach (char ch in s)
                {
                    expanded += new string(ch, 2);
                }
                s = expanded;
            }
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            if (s.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }

        private static int ToByte(float channel)
        {
            return (int)Math.Round(Mathf.Clamp01(channel) * 255f);
        }
    }
}
