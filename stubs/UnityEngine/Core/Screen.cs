// Stand-in for UnityEngine.Screen, Resolution, Display and QualitySettings: one 1920x1080 monitor, the project's four quality levels.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static readonly Resolution[] s_resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions { get { return (Resolution[])s_resolutions.Clone(); } }

        public static Resolution currentResolution { get { return s_resolutions[s_resolutions.Length - 1]; } }

        /// <summary>
        /// Screen.width and height take the new values at once here, while Unity applies a new
        /// resolution only after the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };

        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
    }

    public static class QualitySettings
    {
        // The scripts take three presets and a fourth, custom level (index 3).
        static readonly string[] s_names = { "Low", "Medium", "High", "Custom" };
        static int s_level = 3;

        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel() { return s_level; }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
        }

        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static bool realtimeReflectionProbes { get; set; } = true;
    }
}
