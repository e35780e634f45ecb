using System;

namespace SubtitltesTool
{
    /// <summary>
    /// The field names of a Format line of an ASS section, in the order the lines give their
    /// values.
    /// </summary>
    public class ASSFormat
    {
        public string[] Parameters = new string[0];

        /// <summary>
        /// The position of the field of that name; -1 when the format has none.
        /// </summary>
        public int GetIdByParam(string paramName)
        {
            return Array.IndexOf(Parameters, paramName);
        }
    }
}
