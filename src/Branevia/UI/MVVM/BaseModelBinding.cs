using System.Collections.Generic;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using UnityEngine;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// Observable model whose change notifications are batched to the end of the frame.
    /// </summary>
    [BindingModel]
    public class BaseModelBinding : IModelObservable
    {
        private static readonly YieldInstruction _waitForEndOfFrame = new WaitForEndOfFrame();

        private bool _pendingNotify;

        protected List<IModelObserver> _observers = new List<IModelObserver>();

        public void Subscribe(IModelObserver observer)
        {
            // Duplicate subscriptions are ignored, so an observer is notified at most once per
            // batch.
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        public void Unsubscribe(IModelObserver observer)
        {
            if (_observers.Contains(observer))
            {
                _observers.Remove(observer);
            }
        }

        [ExcludeFromBinding]
        protected void NotifyChanges()
        {
            NotifyChanges(this);
        }

        [ExcludeFromBinding]
        public void NotifyChanges(IModelObservable target)
        {
            // Further changes in the same frame are coalesced into the one pending notification;
            // the target passed first wins.
            if (_pendingNotify)
            {
                return;
            }

            _pendingNotify = true;

            EventProxy.InvokeLater(_waitForEndOfFrame, () =>
            {
                // Note: The for loop is essential because: a) It protects against auto-unsubscribe (which would fail if we iterated the list with a foreach loop) and b) the Unsubscribe() call to the current enumerator could actually be delayed by an end of frame coroutine (or whatever) so we'd need a ToArray() anyway
                IModelObserver[] observers = _observers.ToArray();
                for (int i = 0; i < observers.Length; i++)
                {
                    observers[i].OnDataChanged(target);
                }
                // Cleared only after all observers ran, so a change raised from inside
                // OnDataChanged is dropped rather than queued.
                _pendingNotify = false;
            });
        }
    }
}
