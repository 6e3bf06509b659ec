// Stand-in for UnityEngine's PlayerPrefs (engine API): a JSON file under Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values live in memory and reach &lt;persistentDataPath&gt;/PlayerPrefs.json on Save. The file is read on first use and again
    /// whenever persistentDataPath points somewhere else.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly object _lock = new object();
        static JObject _values;
        static string _file;

        static JObject Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_values == null || file != _file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                }
                return _values;
            }
        }

        static T Get<T>(string key, T defaultValue, JTokenType type)
        {
            lock (_lock) return Values.TryGetValue(key, out var v) && v.Type == type ? v.Value<T>() : defaultValue;
        }

        static void Set(string key, JToken value) { lock (_lock) Values[key] = value; }

        public static string GetString(string key) => Get(key, "", JTokenType.String);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue, JTokenType.String);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue, JTokenType.Integer);
        public static void SetInt(string key, int value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue, JTokenType.Float);
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static bool HasKey(string key) { lock (_lock) return Values.ContainsKey(key); }

        /// <summary>
        /// Only Save writes the file here; Unity also saves PlayerPrefs when the application quits.
        /// </summary>
        public static void Save()
        {
            lock (_lock) { var values = Values; File.WriteAllText(_file, values.ToString(Formatting.Indented)); }
        }
    }
}
