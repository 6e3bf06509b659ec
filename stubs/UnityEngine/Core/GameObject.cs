// Stand-in for UnityEngine's GameObject, Component and Behaviour (engine API): components, activation, searches, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        /// <summary>The scene of the root; every object of a tree holds its root's scene.</summary>
        internal SceneData m_Scene;
        internal bool m_ActiveSelf = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        /// <summary>Listing RectTransform (or another Transform type) makes it the object's transform, as in UI code.</summary>
        public GameObject(string name, params Type[] components)
        {
            SetName(name);
            var transformType = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            m_Scene = SceneManager.CreationTarget;
            m_Scene.roots.Add(transform);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted here, unlike Unity, which takes only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        /// <summary>Active itself and all its parents, in a loaded scene (not a prefab, not a scene still being built).</summary>
        public bool activeInHierarchy => ActiveChain && m_Scene != null && m_Scene.loaded;

        internal bool ActiveChain
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent) if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            PlayerLoop.ActivationChanged(this, was);
        }

        internal void Attach(Component c) { c.m_GameObject = this; m_Components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the [RequireComponent] types first; Awake and OnEnable run at once when the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillSerialized(c);
            Attach(c);
            if (c is MonoBehaviour mb) PlayerLoop.Wake(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>(1);
            if (includeInactive || ActiveChain) Collect(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            GetComponentsInChildren(includeInactive, found);
            return found.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (includeInactive || ActiveChain) Collect(this, includeInactive, results, false);
        }

        /// <summary>Depth first, this object first; inactive children are skipped unless asked for.</summary>
        static bool Collect<T>(GameObject go, bool includeInactive, List<T> results, bool first)
        {
            foreach (var c in go.m_Components)
                if (c is T t) { results.Add(t); if (first) return true; }
            foreach (var child in go.transform.m_Children)
                if ((includeInactive || child.gameObject.m_ActiveSelf) && Collect(child.gameObject, includeInactive, results, first)) return true;
            return false;
        }

        public T GetComponentInParent<T>()
        {
            if (!ActiveChain) return default;
            for (var t = transform; t != null; t = t.m_Parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            GetComponentsInParent(false, found);
            return found.ToArray();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.ActiveChain) results.AddRange(t.gameObject.m_Components.OfType<T>());
        }

        /// <summary>Calls the method on every MonoBehaviour of this object and its active children, disabled ones too.</summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) received |= PlayerLoop.SendMessage(mb, methodName);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        /// <summary>The first active object of the loaded scenes with that name; a name with '/' is a path from a root.</summary>
        public static GameObject Find(string name)
        {
            string first = name.TrimStart('/').Split('/')[0], rest = name.TrimStart('/').Substring(first.Length).TrimStart('/');
            foreach (var go in SceneManager.LiveObjects())
            {
                if (go.name != first || (name.StartsWith("/") && go.transform.m_Parent != null)) continue;
                var found = rest.Length == 0 ? go.transform : go.transform.Find(rest);
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        /// <summary>
        /// In this stub, a tag that is not defined just finds nothing and gives null, unlike Unity,
        /// which throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneManager.LiveObjects().FirstOrDefault(go => go.m_Tag == tag);
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>On a MonoBehaviour of an active object, switching calls OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) { if (value) PlayerLoop.Wake(mb); else PlayerLoop.Disable(mb); }
            }
        }

        /// <summary>For a MonoBehaviour: between its OnEnable and OnDisable.</summary>
        public bool isActiveAndEnabled => this is MonoBehaviour mb ? mb.m_Live : m_Enabled && m_GameObject.activeInHierarchy;
    }
}
