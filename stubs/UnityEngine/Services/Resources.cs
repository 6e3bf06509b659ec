// Stand-in for UnityEngine's Resources, ResourceRequest and TextAsset (engine API): assets from data files under <program dir>/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text => Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }

    /// <summary>
    /// Resources.Load("a/b") looks, in this order, for: a prefab registered with UnityEngine.StandIn.Prefabs; "a/b.json" as a
    /// ScriptableObject (filled with JsonUtility's rules; the type is the one asked for, or the one named by a top-level "m_Script"
    /// field when none is asked for); a text file (.txt .json .csv .bytes .xml .html .htm .yaml) as TextAsset. Art types asked for
    /// by name (textures, sprites, materials, clips, meshes...) are blank placeholders, as no art ships with the scripts.
    /// Anything else is null. Loaded assets are cached per path.
    /// </summary>
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, List<Object>> _cache = new Dictionary<string, List<Object>>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue(path, out var loaded)) _cache[path] = loaded = new List<Object>();
                loaded.RemoveAll(o => o == null);
                var asset = loaded.FirstOrDefault(systemTypeInstance.IsInstanceOfType) ?? Read(path, systemTypeInstance);
                if (asset != null && !loaded.Contains(asset)) loaded.Add(asset);
                return asset;
            }
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { loaded = Load(path, type) };

        /// <summary>Every live object of the type: in scenes (active or not), assets and prefabs, hidden ones too.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Object.s_Live.Values.Where(o => type.IsInstanceOfType(o) && o != null).ToArray();
            var result = Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return (Object[])result;
        }

        /// <summary>Forgets cached assets that have been destroyed; the rest stay referenced.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (_cache) foreach (var list in _cache.Values) list.RemoveAll(o => o == null);
            return new AsyncOperation();
        }

        static Object Read(string path, Type type)
        {
            var file = Path.Combine(Root, path);
            Object asset = null;
            GameObject prefab = StandIn.Prefabs.Get(path);
            if (prefab != null && type.IsInstanceOfType(prefab)) return prefab;
            if (prefab != null && typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);

            if (File.Exists(file + ".json") && (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type)))
            {
                string json = File.ReadAllText(file + ".json");
                Type soType = type;
                string script = (string)Newtonsoft.Json.Linq.JObject.Parse(json)["m_Script"];
                if (script != null || type == typeof(Object))
                {
                    soType = script == null ? null : AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                        .FirstOrDefault(t => type.IsAssignableFrom(t) && typeof(ScriptableObject).IsAssignableFrom(t) && (t.FullName == script || t.Name == script));
                }
                if (soType != null && !soType.IsAbstract) asset = LoadScriptableObject(soType, json);
            }
            if (asset == null && type.IsAssignableFrom(typeof(TextAsset)))
            {
                string ext = TextExtensions.FirstOrDefault(e => File.Exists(file + e));
                if (ext != null) asset = new TextAsset(File.ReadAllBytes(file + ext));
            }
            if (asset == null && IsArt(type)) asset = Placeholder(type);
            if (asset != null) asset.name = Path.GetFileName(path);
            return asset;
        }

        /// <summary>As the engine does for an asset: construct, fill the serialized fields, then Awake and OnEnable.</summary>
        static Object LoadScriptableObject(Type type, string json)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            JsonUtility.FromJsonOverwrite(json, asset);
            StandIn.PlayerLoop.WakeAsset(asset);
            return asset;
        }

        internal static bool IsArt(Type type) =>
            type.Assembly == typeof(Object).Assembly && !type.IsAbstract && type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset)
            && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(AssetBundle);

        /// <summary>A blank instance of the art type: its parameterless constructor, else the one with fewest parameters given defaults.</summary>
        internal static Object Placeholder(Type type)
        {
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            try { if (ctor != null) return (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray()); }
            catch (TargetInvocationException) { }
            return (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Prefabs that Resources.Load answers by path (there are no prefab files). The factory builds the template once, on first load,
    /// outside every scene (Scenes.BuildAsset); the game then clones it with Object.Instantiate.
    /// </summary>
    public static class Prefabs
    {
        static readonly Dictionary<string, Func<GameObject>> _factories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> _built = new Dictionary<string, GameObject>();

        public static void Register(string path, Func<GameObject> factory)
        {
            lock (_factories) { _factories[path] = factory; _built.Remove(path); }
        }

        internal static GameObject Get(string path)
        {
            lock (_factories)
            {
                if (_built.TryGetValue(path, out var prefab) && prefab != null) return prefab;
                if (!_factories.TryGetValue(path, out var factory)) return null;
                return _built[path] = Scenes.BuildAsset(factory);
            }
        }
    }
}
