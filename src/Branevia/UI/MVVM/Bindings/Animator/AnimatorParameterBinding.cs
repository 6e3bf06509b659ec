/*
 * Forwards a bound value to one Animator parameter, chosen by the serialized type and name.
 * Booleans, floats and integers are converted and set directly. A trigger takes either a Signal,
 * which fires the trigger on each dispatch, or a value that fires it once when true. The last
 * value is stored and replayed in OnEnable, and the Signal subscription is dropped on destroy.
 */
using System;
using Branevia.Messaging;
using UnityEngine;

namespace Branevia.UI.MVVM.Bindings.Animator
{
    [RequireComponent(typeof(UnityEngine.Animator))]
    public class AnimatorParameterBinding : Binding
    {
        [Serializable]
        public enum EParameterType
        {
            Trigger,
            Boolean,
            Integer,
            Float
        }

        [SerializeField]
        private EParameterType _parameterType;

        [SerializeField]
        private string _parameterName;

        [Tooltip("Should the boolean value of the bound property be reversed, such that false means active and true means inactive?")]
        [SerializeField]
        private bool _inverseBoolean;

        private UnityEngine.Animator _animator;
        private int _parameterHash;
        private bool _started;
        /// <summary>
        /// Last non-null value passed to SetValue, replayed when the object is enabled again.
        /// </summary>
        private object _currentValue;

        /// <summary>
        /// The Signal this binding currently listens to; replaced or cleared by every trigger-type
        /// value.
        /// </summary>
        private Signal _subscribedSignal = null;


        protected override void OnEnable()
        {
            base.OnEnable();
            // On the first enable Awake has just run and _currentValue is still null, so the
            // replayed SetValue returns at once.
            if (_started && _animator.isInitialized)
            {
                SetValue(_currentValue);
            }
        }

        protected override void Awake()
        {
            _animator = GetComponent<UnityEngine.Animator>();
            if (_animator == null)
            {
                Debug.LogWarning("AnimatorParameterBinding: Animator not found in object");
            }

            // Hashed once, so changing _parameterName after Awake has no effect.
            _parameterHash = UnityEngine.Animator.StringToHash(_parameterName);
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
            if (_animator == null || val == null)
            {
                return;
            }

            _currentValue = val;

            switch (_parameterType)
            {
                case EParameterType.Boolean:
                    ReceiveBooleanValue(val);
                    break;
                case EParameterType.Float:
                    ReceiveFloatValue(val);
                    break;
                case EParameterType.Integer:
                    ReceiveIntValue(val);
                    break;
                // The default branch handles Trigger and any enum value not listed above.
                default:
                    ReceiveTriggerValue(val);
                    break;
            }

            base.SetValue(val);
        }

        protected void ReceiveBooleanValue(object val)
        {
            if (_animator.isInitialized)
            {
                // Convert.ToBoolean maps numbers by zero or non-zero and parses the strings "True"
                // and "False"; other strings throw FormatException.
                bool boolObj = val != null ? Convert.ToBoolean(val) : false;

                if (_inverseBoolean)
                {
                    boolObj = !boolObj;
                }

                _animator.SetBool(_parameterHash, boolObj);
            }
        }

        protected void ReceiveFloatValue(object val)
        {
            float floatObj = val == null ? 0.0f : Convert.ToSingle(val);

            _animator.SetFloat(_parameterHash, floatObj);
        }

        protected void ReceiveIntValue(object val)
        {
            // Convert.ToInt32 rounds halves to the nearest even number, so 2.5 sets 2 and 3.5 sets
            // 4.
            int intObj = val == null ? 0 : Convert.ToInt32(val);

            _animator.SetInteger(_parameterHash, intObj);
        }

        void HandleSignal()
        {
            // A disabled binding ignores the signal until re-enabled.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (_animator.isInitialized)
            {
                _animator.SetTrigger(_parameterHash);
            }
        }

        protected void ReceiveTriggerValue(object val)
        {
            // Unhooking first keeps the binding on a single Signal, whether the new value is
            // another Signal, the same one, or a plain value.
            if (_subscribedSignal != null)
            {
                _subscribedSignal.RemoveListener(HandleSignal);
            }

            Signal signal = val as Signal;
            if (signal != null)
            {
                _subscribedSignal = signal;
                _subscribedSignal.AddListener(HandleSignal);
                return;
            }

            _subscribedSignal = null;

            // Example: with _inverseBoolean set, false fires the trigger and true does not.
            bool boolObj = val != null ? Convert.ToBoolean(val) : false;
            if (_inverseBoolean)
            {
                boolObj = !boolObj;
            }
            if (boolObj)
            {
                _animator.SetTrigger(_parameterHash);
            }
        }
    }
}
