// Stand-in of the Unity engine's Time: the clock that EngineLoop.RunFrame advances.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch RealTime = Stopwatch.StartNew();
        private static float levelLoadTime;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)RealTime.Elapsed.TotalSeconds;

        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void Advance(float unscaledDelta)
        {
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            deltaTime = System.Math.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => levelLoadTime = time;
    }
}
