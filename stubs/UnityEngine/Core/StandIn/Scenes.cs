// Stand-in for the engine's scene files and build settings (engine API): whoever plays the engine's part registers what scenes hold.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Scenes
    {
        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>();
        static readonly List<string> s_BuildOrder = new List<string>();

        /// <summary>
        /// What loading the scene makes: the builder's new GameObjects (and Instantiate clones) land in the scene; their Awake and
        /// OnEnable run once the builder returns, as after the engine reads a scene file.
        /// </summary>
        public static void Register(string name, Action<Scene> build) => s_Builders[name] = build;

        /// <summary>The build settings' scene list: a scene's buildIndex is its place here. A listed scene without a builder loads empty.</summary>
        public static void SetBuildOrder(params string[] names)
        {
            s_BuildOrder.Clear();
            s_BuildOrder.AddRange(names);
        }

        /// <summary>
        /// Objects made inside build stay outside every scene, as prefab assets do: no message runs on them, FindObjectOfType and
        /// GameObject.Find don't see them, and Instantiate clones them into a scene.
        /// </summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            var previous = SceneManager.s_Target;
            SceneManager.s_Target = SceneManager.s_Assets;
            try { return build(); }
            finally { SceneManager.s_Target = previous; }
        }

        internal static bool Exists(string name) => s_Builders.ContainsKey(name) || s_BuildOrder.Contains(name);
        internal static int IndexOf(string name) => s_BuildOrder.IndexOf(name);
        internal static string NameAt(int index) => index >= 0 && index < s_BuildOrder.Count ? s_BuildOrder[index] : null;

        internal static void Build(string name, Scene scene)
        {
            if (s_Builders.TryGetValue(name, out var build)) build(scene);
        }
    }
}
