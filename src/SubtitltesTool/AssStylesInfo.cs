/*
 * Stores the Styles section: the Format column names and one string array per style row. It reads
 * a named column of a named style as text, colour, int or float.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SubtitltesTool
{
    public class AssStylesInfo
    {
        private ASSFormat format;
        private List<string[]> styles;

        public List<string[]> Styles { get => styles; set => styles = value; }
        public ASSFormat Format { get => format; set => format = value; }

        public AssStylesInfo()
        {
            format = null;
            styles = null;
        }

        public string GetParamByName(string styleName, string paramName)
        {
            // Uses the first row whose first column equals styleName exactly, case-sensitive;
            // returns null when no row matches or the column name is not in Format.
            foreach (var style in styles)
            {
                if (style[0].Equals(styleName))
                {
                    int paramId = format.GetIdByParam(paramName);
                    if (paramId == -1)
                    {
                        return null;
                    }
                    return style[paramId];
                }
            }

            return null;
        }

        internal UnityEngine.Color GetColourParam(string styleName, string paramName)
        {
            string outlineColor = GetParamByName(styleName, paramName);
            // A missing value gives white here, 0 from GetIntParam and 0 from GetFloatParam.
            return outlineColor != null ? ParserUtils.ParseColor(outlineColor) : Color.white;
        }

        internal int GetIntParam(string styleName, string paramName)
        {
            string intParam = GetParamByName(styleName, paramName);
            return intParam != null ? int.Parse(intParam) : 0;
        }

        internal float GetFloatParam(string styleName, string paramName)
        {
            string floatParam = GetParamByName(styleName, paramName);
            // InvariantCulture makes "2.5" parse the same under any system locale, whereas
            // GetIntParam's int.Parse uses the current culture.
            return floatParam != null ? float.Parse(floatParam, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
