// Stand-in of the engine maker's Cinemachine.Utility vector helpers.
using UnityEngine;

namespace Cinemachine.Utility
{
    public static class UnityVectorExtensions
    {
        public const float Epsilon = 0.0001f;

        public static bool AlmostZero(this Vector3 v) => v.sqrMagnitude < Epsilon * Epsilon;
    }
}
