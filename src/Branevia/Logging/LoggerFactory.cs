namespace Branevia.Logging {
    public class LoggerFactory {
        public static ILogger GetLogger(string p_prefix) {
            // Only the first prefix is used; every later call returns that same logger, whatever
            // prefix it passes.
            if (m_unityLogger == null) {
                m_unityLogger = new UnityLogger(p_prefix);
            }
            return m_unityLogger;
        }

        public static ILogger GetLogger<T>() {
            return GetLogger(typeof(T).Name);
        }


        private static ILogger m_unityLogger;
    }
}
