// Stand-in for UnityEngine.Time: the clock the frame loop advances (scaled and unscaled), fixed step 0.02 s.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_timeScale = 1f;

        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static float s_time;
        internal static float s_unscaledTime;
        internal static float s_fixedTime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;
        // Set by the runtime in batch mode: real time follows the frames' fixed step instead of the clock.
        internal static bool s_virtualRealtime;

        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static float time { get { return s_inFixedStep ? s_fixedTime : s_time; } }
        public static int frameCount { get { return s_frameCount; } }

        public static float realtimeSinceStartup
        {
            get { return s_virtualRealtime ? s_unscaledTime : (float)s_clock.Elapsed.TotalSeconds; }
        }
    }
}
