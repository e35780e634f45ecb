// Stand-in of the Unity engine's ColorUtility: reads and writes colors as HTML hex digits.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>
        /// The red, green and blue channels, each clamped to 0..1 and scaled to 0..255, as six
        /// upper-case hex digits: (1, 0.5, 0) gives "FF8000".
        /// </summary>
        public static string ToHtmlStringRGB(Color color)
        {
            return Channel(color.r) + Channel(color.g) + Channel(color.b);
        }

        /// <summary>
        /// Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"; alpha is 1 when not given. Anything
        /// else fails and gives transparent black.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null || !htmlString.StartsWith("#")) {
                return false;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) {
                string doubled = "";
                foreach (char digit in hex) {
                    doubled += new string(digit, 2);
                }
                hex = doubled;
            }
            if (hex.Length == 6) {
                hex += "FF";
            }
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) {
                return false;
            }
            color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }

        private static string Channel(float value)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(value) * 255f).ToString("X2");
        }
    }
}
