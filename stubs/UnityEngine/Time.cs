// Stand-in for the engine (UnityEngine.Time): simulated time, advanced by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Starts at a fixed 1/60 second in this stub, while Unity measures it from real frame
        /// time.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }
}
