/*
 * Starts coroutines and delayed actions. Overloads without an owner create a hidden GameObject
 * carrying a CoroutineProxy and start the work on it. They then start a second coroutine on the
 * same proxy that waits for the first to finish and destroys the object. Overloads with an owner
 * start the routine directly on that owner instead, so the routine's lifetime depends on that
 * owner.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Branevia.Utilities
{
    public class CoroutineTools
    {
        public delegate IEnumerator CoroutineDelegate();

        /// <summary>
        /// Creates a proxy-object to run a coroutine on.
        /// </summary>
        private static CoroutineProxy GetProxy()
        {
            // Each call makes a new GameObject, so there is one proxy per coroutine started this
            // way.
            return new GameObject("__CoroutineTools proxy object").AddComponent<CoroutineProxy>();
        }

        public static Coroutine Invoke(CoroutineDelegate p_coroutine)
        {
            CoroutineProxy proxy = GetProxy();
            Coroutine newCoroutine = proxy.StartCoroutine(p_coroutine());
            // Must come after StartCoroutine, because the cleanup routine yields on the returned
            // Coroutine and so destroys the proxy only once it has completed.
            proxy.ExecuteAndDestroyMe(newCoroutine);

            return newCoroutine;
        }

        public static Coroutine InvokeLater(float p_time, Action p_command)
        {
            return InvokeLater(new WaitForSeconds(p_time), p_command);
        }

        public static Coroutine InvokeLater(MonoBehaviour p_owner, float p_time, Action p_command)
        {
            return p_owner.StartCoroutine(InvokeLaterRoutine(new WaitForSeconds(p_time), p_command));
        }

        public static Coroutine InvokeLater(YieldInstruction p_yieldInstruction, Action p_command)
        {
            CoroutineProxy proxy = GetProxy();
            Coroutine newCoroutine = InvokeLater(proxy, p_yieldInstruction, p_command);
            proxy.ExecuteAndDestroyMe(newCoroutine);

            return newCoroutine;
        }

        public static Coroutine InvokeLater(MonoBehaviour p_owner, YieldInstruction p_yieldInstruction, Action p_command)
        {
            return p_owner.StartCoroutine(InvokeLaterRoutine(p_yieldInstruction, p_command));
        }

        private static IEnumerator InvokeLaterRoutine(YieldInstruction p_yieldInstruction, Action p_command)
        {
            // The wait happens first, and the action runs when the yield instruction resumes, e.g.
            // after p_time seconds of scaled time for WaitForSeconds.
            yield return p_yieldInstruction;
            p_command();
        }

        private class CoroutineProxy : MonoBehaviour
        {
            public void ExecuteAndDestroyMe(Coroutine p_coroutine)
            {
                StartCoroutine(ExecuteAndDestroyMeRoutine(p_coroutine));
            }

            private IEnumerator ExecuteAndDestroyMeRoutine(Coroutine p_coroutine)
            {
                yield return p_coroutine;
                Destroy(gameObject);
            }
        }
    }
}
