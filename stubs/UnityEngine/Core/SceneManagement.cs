// Stand-in for UnityEngine.SceneManagement (engine API): scenes built by code registered with UnityEngine.StandIn.Scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>What the engine keeps of a scene: its root objects, and whether it is loaded (its objects run).</summary>
    internal sealed class SceneData
    {
        public string name;
        public int buildIndex = -1;
        /// <summary>valid: known to SceneManager (loading or loaded) and not unloaded.</summary>
        public bool valid, loaded;
        public readonly List<Transform> roots = new List<Transform>();
        public SceneData(string name, bool valid, bool loaded) { this.name = name; this.valid = valid; this.loaded = loaded; }
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public string name => m_Data?.name;
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.loaded;
        public bool IsValid() => m_Data != null && m_Data.valid;

        public GameObject[] GetRootGameObjects()
        {
            if (!IsValid()) throw new ArgumentException("The scene is invalid.");
            if (!isLoaded) throw new ArgumentException("The scene is not loaded.");
            return m_Data.roots.Select(t => t.gameObject).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public override bool Equals(object other) => other is Scene s && s.m_Data == m_Data;
        public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Loads (sync or async) are queued and carried out at the start of the next frame, one after the other; an async load whose
    /// allowSceneActivation is false stops at progress 0.9 and holds back the loads behind it. Loading runs the scene's builder
    /// (UnityEngine.StandIn.Scenes), then Awake/OnEnable of its objects. A single-mode load first destroys every object of the
    /// loaded scenes, except those moved to DontDestroyOnLoad (or marked HideFlags.DontSave).
    /// </summary>
    public static class SceneManager
    {
        sealed class Operation
        {
            public SceneData scene;
            public bool unload;
            public LoadSceneMode mode;
            public AsyncOperation async;
            public int frame;
        }

        /// <summary>Scenes loading or loaded, in load order (what sceneCount and GetSceneAt see).</summary>
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static SceneData s_Active, s_DontDestroyOnLoad;
        /// <summary>Objects outside every scene: prefabs (see Scenes.BuildAsset) and clones being made.</summary>
        internal static readonly SceneData s_Assets = new SceneData("", false, false);
        internal static SceneData s_Target;
        static readonly List<Operation> s_Operations = new List<Operation>();

        static SceneManager() { Init(); }

        /// <summary>The scene new GameObjects go to: the one being built or made, else the active one.</summary>
        internal static SceneData CreationTarget => s_Target ?? s_Active;

        internal static void Init()
        {
            s_Scenes.Clear();
            s_Operations.Clear();
            s_Target = null;
            s_Active = new SceneData("", true, true);
            s_Scenes.Add(s_Active);
            s_DontDestroyOnLoad = new SceneData("DontDestroyOnLoad", true, true);
        }

        internal static IEnumerable<SceneData> AllScenes() => s_Scenes.Concat(new[] { s_DontDestroyOnLoad, s_Assets }).ToArray();

        /// <summary>Active objects of the loaded scenes and DontDestroyOnLoad, depth first.</summary>
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var scene in s_Scenes.Where(s => s.loaded).Append(s_DontDestroyOnLoad).ToArray())
                foreach (var root in scene.roots.ToArray())
                    foreach (var go in Active(root)) yield return go;
        }

        static IEnumerable<GameObject> Active(Transform t)
        {
            if (!t.gameObject.m_ActiveSelf) yield break;
            yield return t.gameObject;
            foreach (var child in t.m_Children.ToArray())
                foreach (var go in Active(child)) yield return go;
        }

        public static int sceneCount => s_Scenes.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(s_Scenes[index]);
        }
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded || !s_Scenes.Contains(scene.m_Data))
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            s_Active = scene.m_Data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Request(sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Request(Scenes.NameAt(sceneBuildIndex), mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Request(sceneName, mode, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = s_Scenes.FirstOrDefault(s => s.name == sceneName);
            if (scene == null || s_Operations.Any(o => o.unload && o.scene == scene)) return null;
            if (s_Scenes.Count(s => s.loaded) <= 1 && scene.loaded)
            {
                Debug.LogWarning("Unloading the last loaded scene " + sceneName + " is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            op.Pending();
            s_Operations.Add(new Operation { scene = scene, unload = true, async = op, frame = Time.s_FrameCount });
            return op;
        }

        /// <summary>The scene is known (valid, not loaded) from now on; it loads at the start of the next frame.</summary>
        static void Request(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (sceneName == null || !Scenes.Exists(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            op?.Pending();
            var scene = new SceneData(sceneName, true, false) { buildIndex = Scenes.IndexOf(sceneName) };
            s_Scenes.Add(scene);
            s_Operations.Add(new Operation { scene = scene, mode = mode, async = op, frame = Time.s_FrameCount });
        }

        /// <summary>Carries out, in order, the operations asked for before this frame.</summary>
        internal static void ProcessOperations()
        {
            while (s_Operations.Count > 0 && s_Operations[0].frame < Time.s_FrameCount)
            {
                var op = s_Operations[0];
                if (op.async != null && !op.unload && !op.async.allowSceneActivation) { op.async.SetProgress(0.9f); return; }
                s_Operations.RemoveAt(0);
                if (op.unload) Unload(op.scene); else Load(op.scene, op.mode);
                op.async?.Complete();
            }
        }

        static void Load(SceneData scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
                foreach (var old in s_Scenes.ToArray()) if (old != scene && old.loaded) Unload(old);
            }
            var previous = s_Target;
            s_Target = scene;
            try { Scenes.Build(scene.name, new Scene(scene)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Target = previous; }
            scene.loaded = true;
            if (mode == LoadSceneMode.Single) Time.s_LevelLoadTime = Time.s_Time;
            foreach (var root in scene.roots.ToArray()) PlayerLoop.ActivationChanged(root.gameObject, false);
            PlayerLoop.RunAfterSceneLoadInitializers();
        }

        static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray())
            {
                if ((root.gameObject.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) Move(root.gameObject, s_DontDestroyOnLoad);
                else PlayerLoop.DestroyNow(root.gameObject);
            }
            scene.loaded = scene.valid = false;
            s_Scenes.Remove(scene);
            if (s_Active == scene) s_Active = s_Scenes.FirstOrDefault(s => s.loaded) ?? s_Scenes.FirstOrDefault() ?? new SceneData("", true, true);
            if (!s_Scenes.Contains(s_Active)) s_Scenes.Add(s_Active);
        }

        /// <summary>Only a root object (or a component of one) moves; others draw the engine's warning.</summary>
        internal static void MoveToDontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.m_Scene == s_DontDestroyOnLoad) return;
            if (go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            Move(go, s_DontDestroyOnLoad);
        }

        internal static void Move(GameObject root, SceneData scene)
        {
            bool wasActive = root.activeInHierarchy;
            root.m_Scene.roots.Remove(root.transform);
            Transform.SetScene(root.transform, scene);
            scene.roots.Add(root.transform);
            PlayerLoop.ActivationChanged(root, wasActive);
        }
    }
}
