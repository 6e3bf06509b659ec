using UnityEngine;

namespace Branevia.Pattern.Singleton
{
    /// <summary>
    /// Data asset with one instance, loaded on first use from Resources under the type's name. Instance
    /// is null while no such asset exists.
    /// </summary>
    public abstract class SingletonResourceScriptableObject<T> : ScriptableObject where T : SingletonResourceScriptableObject<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = Resources.Load<T>(typeof(T).Name);
                return _instance;
            }
        }
    }
}
