/*
 * Selects its own GameObject through SelectionHelper whenever a bound Signal is dispatched. Each
 * new value swaps the subscription, and destroy removes it.
 */
using Branevia.Messaging;
using Branevia.HorizonChase.NewUI.Utilities;
using UnityEngine;

namespace Branevia.UI.MVVM.Bindings.Animator
{
    public class SelectHelperBinding : Binding
    {
        [SerializeField]
        private Signal _subscribedSignal;

        /// <summary>
        /// Null values are not filtered here; a null clears the subscription.
        /// </summary>
        protected override void SetValue(object val)
        {
            ReceiveTriggerValue( val );

            base.SetValue( val );
        }

        void HandleSignal()
        {
            SelectionHelper.Select( gameObject );
        }

        protected override void OnDestroy()
        {
            if ( _subscribedSignal != null )
            {
                _subscribedSignal.RemoveListener(HandleSignal);
            }

            base.OnDestroy();
        }

        protected void ReceiveTriggerValue(object val)
        {
            // Removed before val is inspected, so at most one Signal is tracked at a time.
            if ( _subscribedSignal != null )
            {
                _subscribedSignal.RemoveListener(HandleSignal);
            }

            Signal signal = val as Signal;
            if ( signal != null )
            {
                _subscribedSignal = signal;
                _subscribedSignal.AddListener(HandleSignal);
            }
            else
            {
                _subscribedSignal = null;
            }
        }
    }
}
