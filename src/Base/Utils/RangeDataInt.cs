using System;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// A range of integers from Min to Max, both included.
    /// </summary>
    [Serializable]
    public struct RangeDataInt
    {
        public int Min;
        public int Max;

        public RangeDataInt(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int RandomValue()
        {
            return UnityEngine.Random.Range(Min, Max + 1);
        }

        /// <summary>
        /// Rounded to the nearest integer.
        /// </summary>
        public int Lerp(float t)
        {
            return Mathf.RoundToInt(Mathf.Lerp(Min, Max, t));
        }

        public bool IsInRange(int value)
        {
            return value >= Min && value <= Max;
        }
    }
}
