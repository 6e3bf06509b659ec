/*
 * Forwards every change to the InputField on this object to a string signal supplied as the bound
 * value. The listener is attached in OnEnable and removed in OnDisable, and changes made while no
 * signal is bound are dropped.
 */
using UnityEngine;
using UnityEngine.UI;

using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM.Bindings.Animator
{
    [RequireComponent( typeof(InputField) )]
    [BindingTypes( typeof(Signal<string>) )]
    public class InputFieldBinding : Binding
    {
        private InputField _inputField
        {
            get
            {
                return GetComponent< InputField >();
            }
        }

        private Signal<string> _targetSignal;

        protected override void OnEnable()
        {
            base.OnEnable();
            _inputField.onValueChanged.AddListener( OnValueChanged );
        }

        private void OnDisable()
        {
            _inputField.onValueChanged.RemoveListener( OnValueChanged );
        }

        private void OnValueChanged( string value )
        {
            if ( _targetSignal != null )
            {
                _targetSignal.Dispatch( value );
            }
        }

        protected override void SetValue( object val )
        {
            // A value that is not a Signal<string> leaves the target null, so later edits are
            // ignored instead of raising an error.
            _targetSignal = val as Signal<string>;
            base.SetValue( val );
        }
    }
}
