// Stand-in for UnityEngine.Application: paths and names (the host sets them), Quit, OpenURL, frame rate.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Application
    {
        /// <summary>
        /// Overrides for the path properties, set by the host through setters that Unity lacks; in
        /// Unity, dataPath and the other paths are read-only.
        /// </summary>
        static string s_dataPath;
        static string s_persistentDataPath;
        static string s_temporaryCachePath;

        // Set when Application.Quit was called; the frame loop ends.
        internal static bool s_quitRequested;

        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = ProgramName();

        static string ProgramName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? Path.GetFileNameWithoutExtension(entry.Location) : "Player";
        }

        // "<program>_Data" beside the program, as a Unity player lays it out.
        public static string dataPath
        {
            get
            {
                if (s_dataPath == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    string dir = entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
                    s_dataPath = Path.Combine(dir, ProgramName() + "_Data");
                }
                return s_dataPath;
            }
            set { s_dataPath = value; }
        }

        // ~/.config/unity3d/<company>/<product>, as the Linux player has it.
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath != null) return s_persistentDataPath;
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(Path.Combine(Path.Combine(Path.Combine(home, ".config"), "unity3d"), companyName), productName);
            }
            set { s_persistentDataPath = value; }
        }

        // <temp>/<company>/<product>; the folder is there when asked for, as the player makes it.
        public static string temporaryCachePath
        {
            get
            {
                string path = s_temporaryCachePath ?? Path.Combine(Path.Combine(Path.GetTempPath(), companyName), productName);
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_temporaryCachePath = value; }
        }

        public static bool isPlaying { get { return true; } }

        public static int targetFrameRate { get; set; } = -1;
        public static StackTraceLogType stackTraceLogType { get; set; } = StackTraceLogType.ScriptOnly;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            s_quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, unlike Unity, which opens it with the system's default
            // handler.
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
