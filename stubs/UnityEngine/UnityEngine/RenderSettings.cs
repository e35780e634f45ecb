// Stand-in of the Unity engine's RenderSettings: the scene-wide lighting, fog and reflection settings, kept as set.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        /// <summary>
        /// These values form one process-wide set, unlike Unity, where render settings belong to
        /// each scene and the active scene's settings are in effect.
        /// </summary>
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color subtractiveShadowColor { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float haloStrength { get; set; }
        public static float flareStrength { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; } = 128;
        public static int reflectionBounces { get; set; } = 1;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Cubemap customReflection { get; set; }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential,
        ExponentialSquared
    }
}
