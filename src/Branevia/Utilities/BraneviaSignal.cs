/*
 * Signal classes for zero to four arguments. Each keeps two delegate chains: persistent listeners
 * that run on every Dispatch, and one-shot listeners that run only on the next Dispatch.
 * AddListener and AddOnce both go through AddUnique, so the same delegate is never added twice to
 * one chain. Dispatch runs the persistent chain, then the one-shot chain, then resets the one-shot
 * chain to an empty lambda. GetTypes reports the argument types, and the five classes repeat this
 * logic for their arity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branevia.Utilities {
    public class BraneviaSignal {
        /// <summary>
        /// Both chains start with an empty lambda, so Dispatch can call them and AddUnique can read
        /// GetInvocationList without checking for null.
        /// </summary>
        private event Action m_listener = () => { };
        private event Action m_onceListener = () => { };

        public void AddListener(Action p_callback) {
                m_listener = AddUnique(m_listener, p_callback);
        }

        public void AddOnce(Action p_callback) {
                m_onceListener = AddUnique(m_onceListener, p_callback);
        }

        /// <summary>
        /// Only the persistent chain is affected: a callback added with AddOnce stays queued until
        /// the next Dispatch. Removing a callback that is not in the chain leaves the chain
        /// unchanged.
        /// </summary>
        public void RemoveListener(Action p_callback) {
            m_listener -= p_callback;
        }

        public List<Type> GetTypes() {
            return new List<Type>();
        }

        /// <summary>
        /// Persistent listeners run before one-shot ones. If a listener throws, the later listeners
        /// and the reset are skipped, so the queued one-shot listeners remain for the following
        /// Dispatch.
        /// </summary>
        public void Dispatch() {
            m_listener();
            m_onceListener();
            // Delegates are immutable, so each call above runs the chain as it stood when it
            // began. A one-shot listener added by a persistent listener still fires in this
            // Dispatch, while one added by a one-shot listener is discarded by this reset.
            m_onceListener = () => { };
        }

        private Action AddUnique(Action listeners, Action callback) {
            // Contains uses delegate equality, which compares the target and the method.
            // Subscribing the same method of the same object twice is ignored, while lambdas built
            // with different captured state count as distinct.
            if (!listeners.GetInvocationList().Contains(callback)) {
                listeners += callback;
            }
            return listeners;
        }
    }

    /// <summary>
    /// One-argument form; Dispatch passes the same value to every persistent listener and then to
    /// every one-shot listener.
    /// </summary>
    public class BraneviaSignal<T> {
        private event Action<T> m_listener = (p_p1) => { };
        private event Action<T> m_onceListener = (p_p1) => { };

        public void AddListener(Action<T> p_callback) {
            m_listener = AddUnique(m_listener, p_callback);
        }

        public void AddOnce(Action<T> p_callback) {
            m_onceListener = AddUnique(m_onceListener, p_callback);
        }

        public void RemoveListener(Action<T> p_callback) {
            m_listener -= p_callback;
        }

        public List<Type> GetTypes() {
            return new List<Type> { typeof(T) };
        }

        public void Dispatch(T p_type1) {
            m_listener(p_type1);
            m_onceListener(p_type1);
            m_onceListener = (p_p1) => { };
        }

        private Action<T> AddUnique(Action<T> listeners, Action<T> callback) {
            if (!listeners.GetInvocationList().Contains(callback)) {
                listeners += callback;
            }
            return listeners;
        }
    }

    public class BraneviaSignal<T, U> {
        private event Action<T, U> m_listener = (p_p1, p_p2) => { };
        private event Action<T, U> m_onceListener = (p_p1, p_p2) => { };

        public void AddListener(Action<T, U> p_callback) {
            m_listener = AddUnique(m_listener, p_callback);
        }

        public void AddOnce(Action<T, U> p_callback) {
            m_onceListener = AddUnique(m_onceListener, p_callback);
        }

        public void RemoveListener(Action<T, U> p_callback) {
            m_listener -= p_callback;
        }

        /// <summary>
        /// The generic arguments are listed in declaration order, so BraneviaSignal&lt;int,
        /// string&gt; gives [int, string].
        /// </summary>
        public List<Type> GetTypes() {
            return new List<Type> { typeof(T), typeof(U) };
        }

        public void Dispatch(T p_type1, U p_type2) {
            m_listener(p_type1, p_type2);
            m_onceListener(p_type1, p_type2);
            m_onceListener = (p_p1, p_p2) => { };
        }

        private Action<T, U> AddUnique(Action<T, U> listeners, Action<T, U> callback) {
            if (!listeners.GetInvocationList().Contains(callback)) {
                listeners += callback;
            }
            return listeners;
        }
    }

    public class BraneviaSignal<T, U, V> {
        private event Action<T, U, V> m_listener = (p_p1, p_p2, p_p3) => { };
        private event Action<T, U, V> m_onceListener = (p_p1, p_p2, p_p3) => { };

        public void AddListener(Action<T, U, V> p_callback) {
            m_listener = AddUnique(m_listener, p_callback);
        }

        public void AddOnce(Action<T, U, V> p_callback) {
            m_onceListener = AddUnique(m_onceListener, p_callback);
        }

        public void RemoveListener(Action<T, U, V> p_callback) {
            m_listener -= p_callback;
        }

        public List<Type> GetTypes() {
            return new List<Type> { typeof(T), typeof(U), typeof(V) };
        }

        public void Dispatch(T p_type1, U p_type2, V p_type3) {
            m_listener(p_type1, p_type2, p_type3);
            m_onceListener(p_type1, p_type2, p_type3);
            m_onceListener = (p_p1, p_p2, p_p3) => { };
        }

        private Action<T, U, V> AddUnique(Action<T, U, V> listeners, Action<T, U, V> callback) {
            if (!listeners.GetInvocationList().Contains(callback)) {
                listeners += callback;
            }
            return listeners;
        }
    }

    /// <summary>
    /// Four-argument form, with the same add, remove, dispatch and reset rules as the smaller
    /// forms.
    /// </summary>
    public class BraneviaSignal<T, U, V, W> {
        private event Action<T, U, V, W> m_listener = (p_p1, p_p2, p_p3, p_p4) => { };
        private event Action<T, U, V, W> m_onceListener = (p_p1, p_p2, p_p3, p_p4) => { };

        public void AddListener(Action<T, U, V, W> p_callback) {
            m_listener = AddUnique(m_listener, p_callback);
        }

        public void AddOnce(Action<T, U, V, W> p_callback) {
            m_onceListener = AddUnique(m_onceListener, p_callback);
        }

        public void RemoveListener(Action<T, U, V, W> p_callback) {
            m_listener -= p_callback;
        }

        public List<Type> GetTypes() {
            return new List<Type> { typeof(T), typeof(U), typeof(V), typeof(W) };
        }

        public void Dispatch(T p_type1, U p_type2, V p_type3, W p_type4) {
            m_listener(p_type1, p_type2, p_type3, p_type4);
            m_onceListener(p_type1, p_type2, p_type3, p_type4);
            m_onceListener = (p_p1, p_p2, p_p3, p_p4) => { };
        }

        private Action<T, U, V, W> AddUnique(Action<T, U, V, W> listeners, Action<T, U, V, W> callback) {
            if (!listeners.GetInvocationList().Contains(callback)) {
                listeners += callback;
            }
            return listeners;
        }
    }
}
