// Stand-in of the Unity engine's Time: the clock that EngineLoop.RunFrame advances.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The longest frame that Time counts; a longer one is cut to it.</summary>
        internal const float MaximumDeltaTime = 1f / 3f;

        private static float levelLoadTime;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void Advance(float unscaledDelta)
        {
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            deltaTime = System.Math.Min(unscaledDelta, MaximumDeltaTime) * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => levelLoadTime = time;
    }
}
