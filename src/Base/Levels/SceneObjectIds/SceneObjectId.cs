/*
 * Wraps a guid string as a serializable scene object identifier whose validity depends only on the
 * string being non-empty. New ids come from a fresh guid, and CombineWith parses two ids and
 * passes both guids to GuidHelper.CombineGuid. Equality, hashing and ordering all work on the raw
 * string.
 */
using System;
using Base.Serialization.General;
using Base.Utils;

namespace Base.Levels.SceneObjectIds
{
    /// <summary>
    /// Simply a wrapper around a guid so we do not mix it up with other guids.
    /// </summary>
    [Serializable]
    [SerializeType(Embedded = true)]
    public struct SceneObjectId : IEquatable<SceneObjectId>, IComparable<SceneObjectId>
    {
        /// <summary>
        /// Compared as raw text, so two spellings of one guid (such as different letter case) count
        /// as different ids.
        /// </summary>
        [SerializeMember]
        public string GuidString;

        public static SceneObjectId Invalid = new SceneObjectId { GuidString = string.Empty };

        /// <summary>
        /// A default instance holds null and is invalid too, yet it is not equal to Invalid, which
        /// holds an empty string.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(GuidString);

        public static SceneObjectId CreateNew() => new SceneObjectId { GuidString = Guid.NewGuid().ToString() };

        public SceneObjectId CombineWith(SceneObjectId other)
        {
            Guid thisGuid;
            // Throws for any id whose string is not a parsable guid, including Invalid.
            if (!Guid.TryParse(GuidString, out thisGuid))
            {
                throw new InvalidOperationException($"GuidInScene '{GuidString}' is invalid");
            }

            Guid otherGuid;
            if (!Guid.TryParse(other.GuidString, out otherGuid))
            {
                throw new InvalidOperationException($"Invalid guid '{other}' passed when trying to combine with '{GuidString}'");
            }

            return new SceneObjectId { GuidString = GuidHelper.CombineGuid(thisGuid, otherGuid).ToString() };
        }

        /// <summary>
        /// Unlike CombineWith, this does no validity check, so constructing the Guid throws on an
        /// invalid id.
        /// </summary>
        public byte[] ToByteArray() => new Guid(GuidString).ToByteArray();

        #region == and !=

        public static bool operator ==(SceneObjectId p1, SceneObjectId p2) => p1.Equals(p2);

        public static bool operator !=(SceneObjectId p1, SceneObjectId p2) => !p1.Equals(p2);

        #endregion

        #region Equality and comparison

        public bool Equals(SceneObjectId other) => string.Equals(GuidString, other.GuidString);

        public override bool Equals(object obj) => obj is SceneObjectId && Equals((SceneObjectId) obj);

        public override int GetHashCode() => GuidString?.GetHashCode() ?? 0;

        public override string ToString() => IsValid ? GuidString : "<Invalid>";

        /// <summary>
        /// Ordinal comparison orders ids by character code and ignores culture.
        /// </summary>
        public int CompareTo(SceneObjectId other) => string.Compare(GuidString, other.GuidString, StringComparison.Ordinal);

        #endregion
    }
}
