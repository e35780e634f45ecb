/*
 * Holds one cheat argument and turns it into command text. The numeric value and the rect are not
 * serialized.
 */
using System;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    [Serializable]
    public class AnvilCheatArgument
    {
        public const string NUMERIC_PLACEHOLDER = "[num]";

        public AnvilArgumentType ArgType;
        public string Value;

        [NonSerialized]
        public int NumericValueRepresentation;

        [NonSerialized]
        public Rect ElementRect;

        /// <summary>
        /// Returns representative data of this cheat argument if this a numeric value
        /// </summary>
        /// <returns></returns>
        public string GetTextValue()
        {
            // For numeric input, "[num]" in Value is replaced by the number: "Head [num]" with 7
            // gives "Head 7", and an empty Value yields just "7". Other types return Value
            // unchanged.
            if (ArgType == AnvilArgumentType.NumericInput)
            {
                if (string.IsNullOrEmpty(Value))
                {
                    return NumericValueRepresentation.ToString();
                }

                return Value.Replace(NUMERIC_PLACEHOLDER, NumericValueRepresentation.ToString());
            }

            return Value;
        }
    }
}
