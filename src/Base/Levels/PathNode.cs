/*
 * Path point holding its position and cumulative distance; CompareDistance compares that distance
 * with a value.
 */
using UnityEngine;

namespace Base.Levels
{
    public
    class PathNode
    {
        public static int CompareDistance( PathNode node, float dist )
        {
            return node.CumulativeDistance.CompareTo( dist );
        }
        public Vector3 Position;
        public float CumulativeDistance = -1;
    }
}
