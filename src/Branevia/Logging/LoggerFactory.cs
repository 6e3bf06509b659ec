using System.Collections.Generic;

namespace Branevia.Logging {
    public class LoggerFactory {
        public static ILogger GetLogger(string p_prefix) {
            // One logger per prefix, so each class keeps its own prefix and log levels.
            if (!m_unityLoggers.ContainsKey(p_prefix)) {
                m_unityLoggers[p_prefix] = new UnityLogger(p_prefix);
            }
            return m_unityLoggers[p_prefix];
        }

        public static ILogger GetLogger<T>() {
            return GetLogger(typeof(T).Name);
        }


        private static Dictionary<string, ILogger> m_unityLoggers = new Dictionary<string, ILogger>();
    }
}
