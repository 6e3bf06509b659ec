/*
 * Logging contract in which a message can carry a LogType and an integer level, and format
 * arguments travel in a params array.
 */
namespace Branevia.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// Sets the level for one LogType; the overload below takes no type.
        /// </summary>
        void SetLogLevel(LogType p_type, int p_level);

        void SetLogLevel(int p_level);

        int GetLogLevel(LogType p_type);

        /// <summary>
        /// The fullest Log overload; the other Log overloads drop the type, the level, or both.
        /// </summary>
        void Log(LogType p_type, int p_level, string p_message,
            params object[] p_params);

        void Log(string p_message, params object[] p_params);

        void Log(int p_level, string p_message, params object[] p_params);

        void LogWarning(string p_message, params object[] p_params);

        void LogWarning(int p_level, string p_message, params object[] p_params);

        void LogError(string p_message, params object[] p_params);

        void LogError(int p_level, string p_message, params object[] p_params);
    }

    /// <summary>
    /// Members are numbered implicitly from zero, so INFO is the default LogType value.
    /// </summary>
    public enum LogType
    {
        INFO,
        WARNING,
        ERROR
    }
}
