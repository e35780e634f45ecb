using System;
using System.Linq;

namespace Base.Input
{
    /// <summary>
    /// Keys pressed together: the last key triggers, the ones before it are held as modifiers.
    /// Chords sort by their number of keys, then by key names.
    /// </summary>
    [Serializable]
    public class InputChord : IComparable<InputChord>, IEquatable<InputChord>
    {
        public InputKey[] Keys = new InputKey[0];

        public InputKey KeysLast()
        {
            return Keys[Keys.Length - 1];
        }

        /// <summary>
        /// The keys that the other chord adds when it holds all of this chord's keys and more;
        /// null otherwise.
        /// </summary>
        public InputChord DifferenceWithSuperSet(InputChord other)
        {
            if (other.Keys.Length <= Keys.Length || !Keys.All(k => other.Keys.Contains(k)))
            {
                return null;
            }
            return new InputChord { Keys = other.Keys.Where(k => !Keys.Contains(k)).ToArray() };
        }

        public int CompareTo(InputChord other)
        {
            int order = Keys.Length.CompareTo(other.Keys.Length);
            for (int i = 0; order == 0 && i < Keys.Length; i++)
            {
                order = string.Compare(Keys[i].Name, other.Keys[i].Name, StringComparison.OrdinalIgnoreCase);
                if (order == 0)
                {
                    order = Keys[i].InputSource.CompareTo(other.Keys[i].InputSource);
                }
            }
            return order;
        }

        public bool Equals(InputChord other)
        {
            return other != null && Keys.SequenceEqual(other.Keys);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InputChord);
        }

        public override int GetHashCode()
        {
            return Keys.Aggregate(17, (hash, key) => Global.CombineHashCodes(hash, key.GetHashCode()));
        }
    }
}
