/*
 * A keyboard binding that counts a key press only if it comes from the right half of the keyboard,
 * so two players sharing one keyboard each read only their own keys. GetState first checks for the
 * menu case, where any device may press the key. Otherwise it needs a keyboard device and, when
 * more than one player is on the keyboard, that keyboard's side must match the side of the bound
 * key. Only then does it use the base key check.
 */
using InControl;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.Input
{
    public class HorizonKeyBindingSource : KeyBindingSource
    {
        private EKeyboardSide _side;

        public HorizonKeyBindingSource()
            : base(new Key[] { })
        {
            // With no keys yet there is no side; GetState works it out from the first included key
            // once one exists.
            _side = EKeyboardSide.Invalid;
        }

        public HorizonKeyBindingSource(Key key)
            : base(new Key[] { key })
        {
            _side = HorizonKeyExtensions.GetSide(key);
        }

        public override bool GetState(InputDevice inputDevice)
        {
            if (Control.IncludeCount == 0)
            {
                return false;
            }
            // The side comes only from the first included key, so a second key bound here is
            // filtered by the first key's side.
            if (_side == EKeyboardSide.Invalid)
            {
                _side = HorizonKeyExtensions.GetSide(Control.GetInclude(0));
            }

            bool insideMenu = InputHandler.Instance.Players.Count <= 1 || (MenuInputActions.AcceptKeyboardInput || inputDevice == null || inputDevice == InputDevice.Null);
            bool onlyOnePlayerUsingKeyboard = InputHandler.Instance.PlayersUsingKeyboard <= 1;
            if (!insideMenu)
            {
                KeyboardDevice keyboard = inputDevice as KeyboardDevice;
                
                if (keyboard == null || (!onlyOnePlayerUsingKeyboard && keyboard.Side != _side))
                {
                    return false;
                }
            }
            
            // When insideMenu is false, inputDevice has already been proven to be a non-null
            // KeyboardDevice, so reading DeviceClass is safe; when it is true, the short-circuit
            // skips that read.
            return (insideMenu || inputDevice.DeviceClass == InputDeviceClass.Keyboard) && base.GetState(inputDevice);
        }
    }
}
