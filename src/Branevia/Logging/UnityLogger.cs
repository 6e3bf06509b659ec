/*
 * Concrete logger that sends each filtered and prefixed message to Debug.Log, Debug.LogWarning or
 * Debug.LogError according to its LogType; a LogType with no matching case writes nothing.
 */
using UnityEngine;

namespace Branevia.Logging {
    class UnityLogger : BaseLogger {
        public UnityLogger(string p_prefix) : base(p_prefix) {
        }

        protected override void LogString(LogType p_type, string p_message) {
            switch (p_type) {
                case LogType.INFO:
                    Debug.Log(p_message);
                    break;

                case LogType.WARNING:
                    Debug.LogWarning(p_message);
                    break;

                case LogType.ERROR:
                    Debug.LogError(p_message);
                    break;
            }
        }
    }
}
