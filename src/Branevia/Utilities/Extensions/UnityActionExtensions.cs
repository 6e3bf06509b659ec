using System.Collections.Generic;
using UnityEngine.Events;

namespace Branevia.Utilities.Extensions
{
    public static class UnityActionExtensions
    {
        /// <summary>
        /// Wraps an action as a listener that ignores its argument. The same action always gets the
        /// same wrapper, so a listener added through it can be removed through it.
        /// </summary>
        public static UnityAction<T> Encapsulate<T>(this UnityAction action)
        {
            UnityAction<T> wrapper;
            if (!Wrappers<T>.ByAction.TryGetValue(action, out wrapper))
                Wrappers<T>.ByAction[action] = wrapper = argument => action();
            return wrapper;
        }

        private static class Wrappers<T>
        {
            public static readonly Dictionary<UnityAction, UnityAction<T>> ByAction = new Dictionary<UnityAction, UnityAction<T>>();
        }
    }
}
