/*
 * A serializable pair of bounds, with random sampling through Unity's Random.Range, clamped
 * interpolation, and an inclusive membership test.
 */
using System;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// A range of floats from Min to Max, both included.
    /// </summary>
    [Serializable]
    public struct RangeData
    {
        public float Min;
        public float Max;

        public RangeData(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float RandomValue()
        {
            return UnityEngine.Random.Range(Min, Max);
        }

        public float Lerp(float t)
        {
            // Mathf.Lerp clamps t to 0..1. For example, Min 2 and Max 6 give 3 at t 0.25 and 6 at
            // t 1.5.
            return Mathf.Lerp(Min, Max, t);
        }

        public bool IsInRange(float value)
        {
            return value >= Min && value <= Max;
        }
    }
}
