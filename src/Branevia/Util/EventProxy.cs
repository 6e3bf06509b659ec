using System;
using System.Collections;
using System.Collections.Concurrent;
using Branevia.Utilities;
using UnityEngine;

namespace Branevia.Util
{
    /// <summary>
    /// Runs coroutines and delayed calls for code without a MonoBehaviour of its own, on one hidden
    /// object that survives scene loads, so a returned Coroutine can still be stopped later.
    /// </summary>
    public static class EventProxy
    {
        private static Proxy s_proxy;
        private static readonly ConcurrentQueue<Action> s_mainThreadActions = new ConcurrentQueue<Action>();

        private static Proxy Host
        {
            get
            {
                if (s_proxy == null)
                {
                    s_proxy = new GameObject("~EventProxy").AddComponent<Proxy>();
                    UnityEngine.Object.DontDestroyOnLoad(s_proxy.gameObject);
                }
                return s_proxy;
            }
        }

        /// <summary>
        /// Made at startup, so actions queued from worker threads always have a main-thread runner.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CreateHost()
        {
            _ = Host;
        }

        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }

        public static Coroutine StartCoroutine(CoroutineTools.CoroutineDelegate routine)
        {
            return Host.StartCoroutine(routine());
        }

        public static void StopCoroutine(Coroutine routine)
        {
            Host.StopCoroutine(routine);
        }

        public static Coroutine InvokeLater(float seconds, Action action)
        {
            return CoroutineTools.InvokeLater(Host, new WaitForSeconds(seconds), action);
        }

        /// <summary>
        /// With scaledTime false the delay runs in real time, so it also elapses while the game is
        /// paused.
        /// </summary>
        public static Coroutine InvokeLater(float seconds, Action action, bool scaledTime)
        {
            return scaledTime ? InvokeLater(seconds, action)
                : Host.StartCoroutine(InvokeAfter(new WaitForSecondsRealtime(seconds), action));
        }

        /// <summary>
        /// Runs on owner, so the call is dropped if owner is destroyed or disabled first.
        /// </summary>
        public static Coroutine InvokeLater(MonoBehaviour owner, float seconds, Action action)
        {
            return CoroutineTools.InvokeLater(owner, seconds, action);
        }

        public static Coroutine InvokeLater(YieldInstruction yieldInstruction, Action action)
        {
            return CoroutineTools.InvokeLater(Host, yieldInstruction, action);
        }

        public static Coroutine InvokeNextFrame(Action action)
        {
            return CoroutineTools.InvokeLater(Host, (YieldInstruction)null, action);
        }

        public static void InvokeAtEndOfFrame(Action action)
        {
            CoroutineTools.InvokeLater(Host, new WaitForEndOfFrame(), action);
        }

        /// <summary>
        /// Safe from worker threads: the action runs in the next Update on the main thread.
        /// </summary>
        public static void InvokeInMainThread(Action action)
        {
            s_mainThreadActions.Enqueue(action);
        }

        private static IEnumerator InvokeAfter(CustomYieldInstruction wait, Action action)
        {
            yield return wait;
            action();
        }

        private class Proxy : MonoBehaviour
        {
            private void Update()
            {
                Action action;
                while (s_mainThreadActions.TryDequeue(out action))
                {
                    action();
                }
            }
        }
    }
}
