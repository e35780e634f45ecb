/*
 * Extension helpers convert between the six-valued Cardinals direction enum and Unity vectors.
 * Flip returns the opposite direction, and ToVector gives the matching unit axis. ToCardinal snaps
 * any vector to the direction of its largest-magnitude component. All three are pure switches or
 * comparisons with no state.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public static class CardinalsFuncs
    {
        public static Cardinals Flip(this Cardinals s1)
        {
            switch (s1)
            {
                case Cardinals.Front:
                    return Cardinals.Back;
                case Cardinals.Back:
                    return Cardinals.Front;
                case Cardinals.Left:
                    return Cardinals.Right;
                case Cardinals.Right:
                    return Cardinals.Left;
                case Cardinals.Above:
                    return Cardinals.Below;
                case Cardinals.Below:
                    return Cardinals.Above;
                // Any value not listed here maps to Back.
                default: 
                    return Cardinals.Back;
            }
        }

        public static Vector3 ToVector(this Cardinals s1)
        {
            switch (s1)
            {
                case Cardinals.Above:
                    return Vector3.up;
                case Cardinals.Below:
                    return Vector3.down;
                case Cardinals.Left:
                    return Vector3.left;
                case Cardinals.Right:
                    return Vector3.right;
                case Cardinals.Front:
                    return Vector3.forward;
                case Cardinals.Back:
                    return Vector3.back;
                // Any value not listed here maps to the zero vector.
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// The comparisons are strict, so ties go to the later axis. For an x/y tie, y or z wins;
        /// for any tie with z, z wins. Example (1,1,0): |x| &gt; |y| fails, then |y| &gt; |z|
        /// holds, so the result is Above. A zero vector falls through to the z sign test and
        /// returns Front. Example (0.5,-2,1): y is largest and negative, so the result is Below.
        /// </summary>
        public static Cardinals ToCardinal(this Vector3 v)
        {
            if (Math.Abs(v.x) > Math.Abs(v.y))
            {
                if (Math.Abs(v.x) > Math.Abs(v.z))
                {
                    if (v.x < 0)
                    {
                        return Cardinals.Left;
                    }

                    return Cardinals.Right;
                }

                if (v.z < 0)
                {
                    return Cardinals.Back;
                }

                return Cardinals.Front;
            }

            // x is not max, y or z is remaining

            if (Math.Abs(v.y) > Math.Abs(v.z))
            {
                if (v.y < 0)
                {
                    return Cardinals.Below;
                }

                return Cardinals.Above;
            }

            if (v.z < 0)
            {
                return Cardinals.Back;
            }

            return Cardinals.Front;
        }
    }
}
