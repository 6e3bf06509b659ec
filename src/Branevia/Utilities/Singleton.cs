/*
 * Creates one instance of T lazily, calling T's parameterless non-public instance constructor
 * through reflection. The instance is cached in a static field for each closed generic type until
 * Release clears it. A failed constructor lookup, or the lack of a suitable constructor, is raised
 * as SingletonException.
 */
using System;
using System.Reflection;

namespace Branevia.Utilities {
    public static class Singleton<T> where T : class {
        static Singleton() {
        }

        public static T Instance {
            get {
                if (m_instance == null) {
                    ConstructorInfo constructorInfo = null;
                    try {
                        constructorInfo = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic,
                            null, new Type[0], null);
                    } catch (Exception ex) {
                        throw new SingletonException(ex);
                    }

                    // The lookup asks for NonPublic constructors only, so a public one is never
                    // found. An internal constructor (IsAssembly) is rejected as well, which
                    // leaves private and protected parameterless constructors.
                    if (constructorInfo == null || constructorInfo.IsAssembly) {
                        throw new SingletonException(string.Format(
                            "A private or protected constructor is missing for '{0}'.", typeof(T).Name));
                    }

                    m_instance = (T) constructorInfo.Invoke(null);
                }
                return m_instance;
            }
        }

        /// <summary>
        /// After Release, the next read of Instance builds a new object; any references callers
        /// kept still point to the old one.
        /// </summary>
        public static void Release() {
            if (m_instance != null) {
                m_instance = null;
            }
        }

        private static T m_instance;
    }

    public class SingletonException : Exception {
        public SingletonException() {
        }

        public SingletonException(string message) : base(message) {
        }

        public SingletonException(Exception innerException) : base(null, innerException) {
        }

        public SingletonException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
