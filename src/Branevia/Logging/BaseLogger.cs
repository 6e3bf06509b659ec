/*
 * Abstract logger that keeps one numeric threshold per LogType, drops messages below it, formats
 * the rest with string.Format and adds an optional prefix. It passes the result to the subclass
 * through LogString. Every threshold starts at 0, so a message at level 0 or above passes by
 * default. The INFO, WARNING and ERROR helpers all go through the one Log overload that checks the
 * level.
 */
using System;
using UnityEngine;

namespace Branevia.Logging {

    abstract internal class BaseLogger : ILogger {

        protected BaseLogger(string p_prefix = null) {
            // The array is sized by the largest LogType value, not by the number of members, so
            // (int)type can index it directly even if the enum skips numbers; values 0, 1 and 2
            // give a 3-slot array.
            int maxValue = 0;
            foreach (LogType type in Enum.GetValues(typeof(LogType))) {
                var value = (int)type;
                if (value > maxValue) {
                    maxValue = value;
                }
            }
            m_currentLogLevel = new int[maxValue + 1];
            for (int i = 0; i <= maxValue; i++) {
                m_currentLogLevel[i] = 0;
            }

            m_prefix = p_prefix;
        }

        public void SetLogLevel(LogType p_type, int p_level) {
            m_currentLogLevel[(int)p_type] = p_level;
        }

        public void SetLogLevel(int p_level) {
            foreach (LogType type in Enum.GetValues(typeof(LogType))) {
                SetLogLevel(type, p_level);
            }
        }

        public int GetLogLevel(LogType p_type) {
            return m_currentLogLevel[(int)p_type];
        }

        public void Log(LogType p_type, int p_level, string p_message, params object[] p_params) {
            // A message passes when its level is at or above the stored threshold: with threshold
            // 2, level 3 prints and level 1 is dropped. string.Format runs only after this check.
            if (p_level >= m_currentLogLevel[(int)p_type]) {
                var output = string.Format(p_message, p_params);

                if (m_prefix != null) {
                    // For prefix "Car" and output "go", the logged text is "[Car] go".
                    var startPrefix = string.Format("[{0}] ", m_prefix);
                    LogString(p_type, startPrefix + output);
                } else {
                    LogString(p_type, output);
                }
            }
        }

        public void Log(int p_level, string p_message, params object[] p_params) {
            Log(LogType.INFO, p_level, p_message, p_params);
        }

        public void Log(string p_message, params object[] p_params) {
            Log(0, p_message, p_params);
        }

        public void LogWarning(int p_level, string p_message, params object[] p_params) {
            Log(LogType.WARNING, p_level, p_message, p_params);
        }

        public void LogWarning(string p_message, params object[] p_params) {
            LogWarning(0, p_message, p_params);
        }

        public void LogError(int p_level, string p_message, params object[] p_params) {
            Log(LogType.ERROR, p_level, p_message, p_params);
        }

        public void LogError(string p_message, params object[] p_params) {
            LogError(0, p_message, p_params);
        }

        abstract protected void LogString(LogType p_type, string p_message);

        private int[] m_currentLogLevel;
        private string m_prefix;
    }
}
