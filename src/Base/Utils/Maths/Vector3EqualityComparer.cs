using System.Collections.Generic;
using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Treats positions as equal when they fall on the same point of a 0.01 grid, so that sets of
    /// positions drop near duplicates. IgnoreY compares the ground position only.
    /// </summary>
    public class Vector3EqualityComparer : IEqualityComparer<Vector3>
    {
        private const float Precision = 0.01f;

        public static readonly Vector3EqualityComparer Default = new Vector3EqualityComparer(false);
        public static readonly Vector3EqualityComparer IgnoreY = new Vector3EqualityComparer(true);

        private readonly bool _ignoreY;

        private Vector3EqualityComparer(bool ignoreY)
        {
            _ignoreY = ignoreY;
        }

        public bool Equals(Vector3 a, Vector3 b)
        {
            return Key(a) == Key(b);
        }

        public int GetHashCode(Vector3 v)
        {
            return Key(v).GetHashCode();
        }

        private (int, int, int) Key(Vector3 v)
        {
            return (Mathf.RoundToInt(v.x / Precision), _ignoreY ? 0 : Mathf.RoundToInt(v.y / Precision), Mathf.RoundToInt(v.z / Precision));
        }
    }
}
