// Stand-in for UnityEngine's Object, HideFlags and SendMessageOptions (engine API): fake null after Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int s_NextId;
        /// <summary>Every object not yet destroyed, by instance id; insertion order keeps searches repeatable.</summary>
        internal static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();

        int m_InstanceID;
        string m_Name = "";
        /// <summary>m_Destroyed: gone, compares equal to null. m_Dying: its destruction has begun (messages running).</summary>
        internal bool m_Destroyed, m_Dying;

        public Object() { Register(); }

        /// <summary>
        /// Ids here count up from 1, unlike Unity, which gives objects created at runtime negative
        /// instance ids.
        /// </summary>
        internal void Register() { m_InstanceID = ++s_NextId; s_Live[m_InstanceID] = this; }

        internal void MarkDestroyed() { m_Destroyed = m_Dying = true; s_Live.Remove(m_InstanceID); }

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceID;

        /// <summary>Takes effect at the end of the frame (or t seconds of game time later).</summary>
        public static void Destroy(Object obj) => PlayerLoop.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => PlayerLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManager.MoveToDontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Find(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Find(type, includeInactive).ToArray();

        /// <summary>Loaded objects: those of the scenes (active ones unless includeInactive) and the non-scene objects
        /// (ScriptableObjects, materials...); not prefabs nor objects marked DontSave.</summary>
        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var o in s_Live.Values.ToArray())
            {
                if (!type.IsInstanceOfType(o) || o.m_Destroyed || (o.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) continue;
                var go = o as GameObject ?? (o as Component)?.gameObject;
                if (go != null && ((go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave || go.m_Scene == null || !go.m_Scene.loaded
                    || !(includeInactive || go.activeInHierarchy))) continue;
                yield return o;
            }
        }
    }
}
