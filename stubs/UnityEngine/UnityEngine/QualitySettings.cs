// Stand-in of the Unity engine's QualitySettings: the quality levels and the settings the game changes, kept as set.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        private static int _level = 3;

        /// <summary>No project settings exist: the stand-in has six levels under plain names.</summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
        public static bool streamingMipmapsActive { get; set; }

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index)
        {
            if (index >= 0 && index < names.Length) _level = index;
        }
    }

    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }
}
