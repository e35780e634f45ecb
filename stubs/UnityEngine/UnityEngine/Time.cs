// Stand-in of the Unity engine's Time: the clock that EngineLoop.RunFrame advances.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The longest frame that Time counts; a longer one is cut to it.</summary>
        internal const float MaximumDeltaTime = 1f / 3f;

        private static float levelLoadTime;
        private static float frameTime;
        private static float frameDeltaTime;

        /// <summary>Set by EngineLoop while it runs FixedUpdate: time and deltaTime then give the fixed step's values.</summary>
        internal static bool inFixedTimeStep;

        public static float time => inFixedTimeStep ? fixedTime : frameTime;

        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : frameDeltaTime;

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
            frameDeltaTime = System.Math.Min(unscaledDelta, MaximumDeltaTime) * timeScale;
            frameTime += frameDeltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => levelLoadTime = time;
    }
}
