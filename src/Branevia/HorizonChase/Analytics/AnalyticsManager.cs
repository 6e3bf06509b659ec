/*
 * Keeps a single analytics manager that survives scene loads and owns the analytics provider.
 * Instance creates a GameObject with the component on first access, and Provider creates an
 * AnalyticsProviderSteam on first access. Start reports game start to the provider, and OnDestroy
 * reports game end.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Analytics
{
    public class AnalyticsManager : MonoBehaviour
    {
        static AnalyticsManager _instance;

        IAnalyticsProvider _provider = null;

        public static AnalyticsManager Instance
        {
            get
            {
                // AddComponent runs Awake at once, and Awake sets _instance to the new component
                // before the assignment below repeats it.
                if (_instance == null)
                {
                    GameObject go = new GameObject("AnalyticsManagerInstantiated");
                    _instance = go.AddComponent<AnalyticsManager>();
                }

                return _instance;
            }
        }

        public IAnalyticsProvider Provider
        {
            get
            {
                if (_provider != null) return _provider;

                _provider = new AnalyticsProviderSteam();

                return _provider;
            }
        }

        void Awake()
        {
            // A manager created while another instance exists keeps itself alive but does not
            // replace the static instance. It still reports game start from its own provider.
            if (_instance == null)
            {
                _instance = this;
            }
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            DontDestroyOnLoad(gameObject);
            Provider.GameStarted();
        }

        void OnDestroy()
        {
            if (Provider != null)
            {
                Provider.GameEnded();
            }
        }

        public static void Log(string text)
        {
            Debug.Log($"[Analytics] {text}");
        }
    }
}
