/*
 * Identifies an input binding by axis name and source, with the name compared case-insensitively,
 * so it can key dictionaries and sets. The hash is computed once and cached, so later edits to
 * Name or InputSource are not reflected in it.
 */
using System;

namespace Base.Input
{
    [Serializable]
    public class InputKey : IEquatable<InputKey>
    {
        /// <summary>
        ///     The target axis name.
        /// </summary>
        public string Name;

        /// <summary>
        ///     The target input type.
        /// </summary>
        public InputSource InputSource;

        /// <summary>
        ///     Returns the negated value when InputSource is AxisTriggerNegative, otherwise returns the passed in <i>value</i>.
        /// </summary>
        public float GetAxisValue(float value)
        {
            // Only AxisTriggerNegative flips the sign: with that source, 0.7 becomes -0.7, and any
            // other source returns 0.7 unchanged.
            if (InputSource != InputSource.AxisTriggerNegative)
                return value;
            return -value;
        }

        public override bool Equals(object obj)
        {
            // The type check runs before the cast, so a non-InputKey argument returns false
            // instead of throwing.
            return obj is InputKey && this == (InputKey) obj;
        }

        /// <summary>
        /// The cache is excluded from serialization, so a deserialized key recomputes its hash.
        /// </summary>
        [NonSerialized] private bool _hashInitialized;
        [NonSerialized] private int _hash;

        public override int GetHashCode()
        {
            if (!_hashInitialized)
            {
                // Hashing with OrdinalIgnoreCase keeps "Fire" and "FIRE" equal in hash, matching
                // the comparison in ==.
                _hash = Global.CombineHashCodes(InputSource.GetHashCode(),
                    StringComparer.OrdinalIgnoreCase.GetHashCode(Name));
                _hashInitialized = true;
            }

            return _hash;
        }

        public bool Equals(InputKey other)
        {
            return this == other;
        }

        public static bool operator ==(InputKey x, InputKey y)
        {
            // This also covers both arguments being null.
            if (ReferenceEquals(x, y))
                return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            return x.InputSource == y.InputSource && x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(InputKey x, InputKey y)
        {
            return !(x == y);
        }

        public float DeadzoneOverride = -1;
    }
}
