// Stand-in for the engine (UnityEngine.Screen): one 1920x1080 display; the window takes the
// resolution and mode the game sets.
using System.Linq;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions { get; } =
            new[] { (1280, 720), (1600, 900), (1920, 1080) }.Select(r => new Resolution { width = r.Item1, height = r.Item2 }).ToArray();
        public static Resolution currentResolution => resolutions[^1];

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = mode;
        }
    }
}
