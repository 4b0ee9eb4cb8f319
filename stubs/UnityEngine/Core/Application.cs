// Stand-in for Unity's UnityEngine.Application (engine): paths, quit flow, log event, player settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        OSXPlayer = 1,
        LinuxPlayer = 13,
        WindowsEditor = 7,
        OSXEditor = 0,
        LinuxEditor = 16
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static string persistentDataPath
        {
            get
            {
                // The path comes from UNITY_PERSISTENT_DATA_PATH or a fixed folder under the user
                // profile. Unity builds it from the company and product names.
                if (s_PersistentDataPath == null)
                {
                    string fromEnv = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    s_PersistentDataPath = !string.IsNullOrEmpty(fromEnv)
                        ? fromEnv
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity-standin", "Game");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        internal static void SetPersistentDataPath(string path) { s_PersistentDataPath = path; }

        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static bool isPlaying { get; internal set; }
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        // The build's scenes are the scene prefabs assets/Scenes/<name>.json.
        public static bool CanStreamedLevelBeLoaded(string levelName) => Content.Exists("Scenes/" + levelName);

        // Nothing is opened: the link is recorded and logged.
        public static readonly List<string> OpenedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log($"Open URL (not opened): {url}");
        }

        public static void Quit() => Quit(0);

        /// <summary>
        /// exitCode is not used here, while Unity's Quit hands it to the operating system as the
        /// player's exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                {
                    if (!f()) return;
                }
            }
            EngineLoop.BeginQuit();
            quitting?.Invoke();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetEvents()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            wantsToQuit = null;
        }
    }
}
