// Stand-in of the Unity engine's Random: a seeded pseudo-random source for the game, computed for real.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        // A float in [0, 1].
        public static float value => (float)s_Random.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                // A uniform direction, then a radius whose cube is uniform, so that volume is filled evenly.
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                var direction = new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
                return direction * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }
    }
}
