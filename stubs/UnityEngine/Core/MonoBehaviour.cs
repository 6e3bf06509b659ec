// Stand-in for UnityEngine's MonoBehaviour, ScriptableObject, Coroutine, the yield instructions and AsyncOperation (engine API).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Messages (Awake, OnEnable, Start, Update...) are found by name and run by UnityEngine.StandIn.PlayerLoop.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>m_Live: between OnEnable and OnDisable.</summary>
        internal bool m_Awoken, m_Live, m_Started;
        internal LinkedListNode<MonoBehaviour> m_Node;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine, null);

        /// <summary>Starts the method of that name returning IEnumerator; StopCoroutine(string) stops it.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            var method = PlayerLoop.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) PlayerLoop.Stop(routine); }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in m_Coroutines.ToArray()) if (co.m_Name == methodName) PlayerLoop.Stop(co);
        }

        public void StopAllCoroutines() { foreach (var co in m_Coroutines.ToArray()) PlayerLoop.Stop(co); }

        /// <summary>Calls the method after time seconds of game time, unless the behaviour is destroyed first.</summary>
        public void Invoke(string methodName, float time) => PlayerLoop.Invoke(this, methodName, time);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Constructs, then calls Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.WakeAsset(so);
            return so;
        }
    }

    public class YieldInstruction { }

    /// <summary>Waits game (scaled) time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A coroutine yielding it waits while keepWaiting is true, checked once a frame after Update.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>Waits unscaled time, counted from the first check.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_WaitTime;
        double m_Until = -1;
        public WaitForSecondsRealtime(float time) { m_WaitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.s_UnscaledTime + m_WaitTime;
                bool wait = Time.s_UnscaledTime < m_Until;
                if (!wait) m_Until = -1;
                return wait;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;
        internal bool m_Done, m_Running;
        internal PlayerLoop.WakeOn m_Wake;
        /// <summary>m_Pass/m_Frame: when it last yielded; m_At: resume time for WaitForSeconds.</summary>
        internal int m_Pass, m_Frame;
        internal double m_At;
        internal AsyncOperation m_Operation;
        internal Coroutine m_WaitingOn, m_NestedChild;
        internal List<Coroutine> m_Waiters;
        internal Coroutine() { }
    }

    /// <summary>
    /// Done at once unless its producer made it pending (scene loads do; they complete on a later frame). A coroutine yielding it
    /// waits until isDone. Producers in this assembly use Pending() and Complete().
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done = true;
        float m_Progress = 1f;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_Done;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>A handler added after completion is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Pending() { m_Done = false; m_Progress = 0f; }
        internal void SetProgress(float progress) => m_Progress = progress;

        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            var handlers = m_Completed;
            m_Completed = null;
            try { handlers?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
