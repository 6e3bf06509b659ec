// Stand-in for UnityEngine's Application, RuntimePlatform and SystemLanguage (engine API); paths come from UNITY_STANDIN_* settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French,
        German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler == null) return;
            handler(condition, stackTrace ?? new System.Diagnostics.StackTrace(3, false).ToString(), type);
        }

        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Fixed here: always a Windows player with English as its language, whatever the machine;
        /// Unity reports the platform and the system language it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string version => "1.0";
        public static string unityVersion => "2019.4.40f1";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>UNITY_STANDIN_PERSISTENT_DATA_PATH, read on each access (default: &lt;temp&gt;/standin-data); created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_STANDIN_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "standin-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>UNITY_STANDIN_STREAMING_ASSETS (default: &lt;program dir&gt;/StreamingAssets).</summary>
        public static string streamingAssetsPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_STANDIN_STREAMING_ASSETS");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : path;
            }
        }

        /// <summary>Ends the player loop after the current frame.</summary>
        public static void Quit() => StandIn.PlayerLoop.RequestQuit();
    }
}
