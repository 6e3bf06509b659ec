/*
 * Describes one menu button as a controller control, a keyboard key and an optional menu action,
 * and records the binding that supplied them. The collection constructor folds a list of InControl
 * bindings into these fields, keeping the first controller binding and the first key binding that
 * suit the given device. MenuInputActions.WasPressed then tests Button, KeyboardKey and MenuAction
 * in turn.
 */
using System;
using System.Collections.ObjectModel;
using InControl;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class InputButton
    {
        public InputControlType Button;
        public Key KeyboardKey;
        public EMenuAction MenuAction;
        public BindingSource BindingSource;
        
        public bool TreatTriggersAsBumpers;

        public InputButton() {}

        public InputButton(BindingSource bindingSource)
        {
            AttachBinding(bindingSource);
        }

        public InputButton(ReadOnlyCollection<BindingSource> bindings, InputDevice currentDevice = null)
        {
            foreach (var bindingSource in bindings)
            {
                AttachBinding(bindingSource, currentDevice);
            }
        }

        /// <summary>
        /// This is always None, so a button never has a second controller control.
        /// </summary>
        public InputControlType AltButton => InputControlType.None;

        public bool KeyWasPressed
        {
            get
            {
                // KeyInfo.KeyList is indexed by the Key's numeric value, so the list order must
                // follow the Key enum.
                var key = KeyInfo.KeyList[(int)KeyboardKey];
                return key.WasPressed;
            }
        }

        /// <summary>
        /// Triggers count as shoulder buttons here, as well as bumpers.
        /// </summary>
        public static bool IsShoulderButton(InputControlType button)
        {
            switch (button)
            {
                case InputControlType.LeftBumper:
                case InputControlType.RightBumper: 
                case InputControlType.LeftTrigger:
                case InputControlType.RightTrigger:
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// A binding is skipped when it does not suit the device or when the slot it would fill is
        /// already taken. BindingSource ends as the last binding that filled a slot. Example with
        /// no device and bindings Action1, Return, Space: Button becomes Action1, KeyboardKey
        /// becomes Return, BindingSource is the Return binding, and Space is skipped.
        /// </summary>
        private void AttachBinding(BindingSource bindingSource, InputDevice currentDevice = null)
        {
            var deviceBindingSource = bindingSource as DeviceBindingSource;
            var keyBindingSource = bindingSource as KeyBindingSource;
            
            var keyboardDevice = currentDevice as KeyboardDevice;
            // Only the first key of a key binding's combo is used. Non-key bindings give Key.None.
            var key = keyBindingSource?.Control.GetInclude(0) ?? Key.None;
            
            // If the device we're looking for is a controller but the current binding
            // is for the keyboard, we don't add it. 
            if (currentDevice != null && currentDevice.DeviceClass == InputDeviceClass.Controller &&
                deviceBindingSource == null)
                return;

            // If the device we're looking for is a keyboard but the current binding
            // isn't for the specific keyboard, we don't add it.
            if (keyboardDevice != null)
            {
                if (keyBindingSource == null || keyboardDevice.Side != key.GetSide())
                    return;
            }

            if (deviceBindingSource != null && Button == InputControlType.None)
            {
                Button = deviceBindingSource.Control;
            }
            else if (keyBindingSource != null && KeyboardKey == Key.None)
            {
                KeyboardKey = key;
            }
            else
            {
                return;
            }

            BindingSource = bindingSource;
        }
    }
}
