// Stand-in of the Unity engine's Random: a seeded pseudo-random source for the game, computed for real.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal int s0;
            internal int s1;
        }

        // xorshift-style generator whose whole state fits in State, so it can be saved and restored.
        private static uint s_A = 0x9E3779B9u;
        private static uint s_B = 0x6A09E667u;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            uint x = (uint)seed;
            s_A = SplitMix(ref x) | 1u;
            s_B = SplitMix(ref x);
        }

        private static uint SplitMix(ref uint x)
        {
            x += 0x9E3779B9u;
            uint z = x;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            return z ^ (z >> 16);
        }

        private static uint NextUInt()
        {
            uint t = s_A;
            uint s = s_B;
            s_A = s;
            t ^= t << 11;
            t ^= t >> 8;
            s_B = t ^ s ^ (s >> 19);
            return s_B;
        }

        public static State state
        {
            get => new State { s0 = (int)s_A, s1 = (int)s_B };
            set
            {
                s_A = (uint)value.s0;
                s_B = (uint)value.s1;
                if (s_A == 0 && s_B == 0) s_A = 1;
            }
        }

        // A float in [0, 1], both ends included.
        public static float value => NextUInt() / (float)uint.MaxValue;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI);
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Quaternion rotation
        {
            get
            {
                // Uniform random unit quaternion from three uniform numbers.
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }

        public static Quaternion rotationUniform => rotation;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
