/*
 * Resets animator state in response to a bound Signal. Every value change swaps the subscription.
 * Each dispatch while enabled either replays a state from its start or resets a comma-separated
 * list of triggers.
 */
using System;
using Branevia.Messaging;
using UnityEngine;

namespace Branevia.UI.MVVM.Bindings.Animator
{
    [RequireComponent(typeof(UnityEngine.Animator))]
    public class AnimatorResetBinding : Binding
    {
        public enum Mode
        {
            State,
            Trigger
        }

        /// <summary>
        /// Chooses what a dispatched signal does.
        /// </summary>
        public Mode ResetMode;

        /// <summary>
        /// Passed to Animator.Play; -1 lets it play the first state with that hash on any layer.
        /// </summary>
        [SerializeField] int _layerIndex = -1;

        /// <summary>
        /// In State mode this is the state name hashed in Awake; in Trigger mode it is split on
        /// commas at each dispatch.
        /// </summary>
        [SerializeField] private string _parameterName;

        private UnityEngine.Animator _animator;
        private int _parameterHash;
        private bool _started;
        private object _currentValue;
        private Signal _subscribedSignal = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_started && _animator.isInitialized)
            {
                SetValue( _currentValue );
            }
        }

        protected override void Awake()
        {
            _animator = GetComponent<UnityEngine.Animator>();
            if ( _animator == null )
            {
                Debug.LogWarning( "AnimatorParameterBinding: Animator not found in object" );
            }

            _parameterHash = UnityEngine.Animator.StringToHash( _parameterName );
            _started = true;

            base.Awake();
        }

        protected override void OnDestroy()
        {
            // A destroyed binding unhooks itself, so the signal neither keeps nor calls it.
            if (_subscribedSignal != null)
            {
                _subscribedSignal.RemoveListener(HandleSignal);
            }

            base.OnDestroy();
        }

        protected override void SetValue(object val)
        {
            if ( _animator == null || val == null )
            {
                return;
            }

            // Only non-null values are stored and replayed on enable; a value that is not a Signal
            // just drops the current subscription.
            _currentValue = val;

            ReceiveTriggerValue( val );

            base.SetValue(val);
        }

        void HandleSignal()
        {
            // A disabled binding ignores the signal until re-enabled.
            if ( !isActiveAndEnabled )
            {
                return;
            }

            switch ( ResetMode )
            {
                case Mode.State:
                    // Normalized time 0 restarts the state from its beginning.
                    _animator.Play(_parameterHash, _layerIndex, 0);
                    break;
                case Mode.Trigger:
                    // The names are not trimmed: "Open, Close" yields "Open" and " Close" with a
                    // leading space, which names a different trigger.
                    string[] parameters = _parameterName.Split(',');
                    foreach ( var parameter in parameters )
                    {
                        _animator.ResetTrigger(parameter);
                    }
                    break;
            }
        }
        protected void ReceiveTriggerValue(object val)
        {
            if (_subscribedSignal != null)
            {
                _subscribedSignal.RemoveListener(HandleSignal);
            }

            // Anything but a Signal leaves the binding with no subscription.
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
