// Stand-in for UnityEngine's Debug and LogType (engine API): logs to stdout/stderr and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>A release player, not a development build.</summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, Text(message), null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);
        /// <summary>
        /// The context is ignored here; Unity links the message to that object.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message), null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, Text(message), null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        static string Text(object message) => message == null ? "Null" : message.ToString();

        static readonly object _lock = new object();

        static void Write(LogType type, string message, string stackTrace)
        {
            lock (_lock)
            {
                var output = type == LogType.Log ? Console.Out : Console.Error;
                output.WriteLine(stackTrace == null ? message : message + Environment.NewLine + stackTrace);
            }
            Application.RaiseLog(message, stackTrace, type);
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Only imported by the game, never called.</summary>
    public static class Assert { }
}
