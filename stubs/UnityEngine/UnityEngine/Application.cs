// Stand-in of the Unity engine's Application. The player's folders lie under rootPath, which a host or
// a test may set (by default the folder "Player" beside the program): dataPath is rootPath/Data and
// persistentDataPath is rootPath/PersistentData. platform reports the operating system it runs on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> StackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

        /// <summary>Stand-in only: the folder that holds the player's data and persistent data folders.</summary>
        public static string rootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Player");

        public static string dataPath => Path.Combine(rootPath, "Data");

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(rootPath, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static string productName => Assembly.GetEntryAssembly()?.GetName().Name ?? "Player";

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Stand-in only: set once Quit has been called, so that the host stops running frames.</summary>
        public static bool isQuitRequested { get; internal set; }

        /// <summary>Asks the host to stop running frames.</summary>
        public static void Quit() => isQuitRequested = true;

        /// <summary>There is no browser: the request is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static StackTraceLogType GetStackTraceLogType(LogType logType) =>
            StackTraceLogTypes.TryGetValue(logType, out StackTraceLogType value) ? value : StackTraceLogType.ScriptOnly;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => StackTraceLogTypes[logType] = stackTraceType;
    }
}
