// Stand-in of the Unity engine's Screen: there is no window; the size and mode are kept as set
// (1920 x 1080 at first), and the resolutions on offer are a plain list of common sizes.
namespace UnityEngine
{
    public static class Screen
    {
        private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => current.width;

        public static int height => current.height;

        public static Resolution currentResolution => current;

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
            new Resolution { width = 3840, height = 2160, refreshRate = 60 },
        };

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
}
