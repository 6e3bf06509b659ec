/*
 * Defines the menu controls as InControl player actions and answers menu questions about them:
 * whether submit, cancel or an InputButton was pressed this frame, the current scroll value, and
 * which controller button and key drive submit and cancel. The constructor only creates the
 * actions and attaches the set to a device. Nothing responds until a SetDefaultActions overload
 * adds bindings. The device-based overload adds the player's primary layout first, and GetButtons
 * later reports the first matching binding, so that order decides what it returns.
 * SubmitWasPressed and CancelWasPressed report nothing while InputHandler says input is blocked.
 */
using Branevia.HorizonChase.Input.Model;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.Input
{
    public class MenuInputActions : PlayerActionSet
    {
        /// <summary>
        /// Each direction is bound to both the d-pad and the left stick. Movement combines them
        /// into one two-axis value, with Left/Right as negative/positive X and Down/Up as
        /// negative/positive Y.
        /// </summary>
        public readonly PlayerAction Left;
        public readonly PlayerAction Right;
        public readonly PlayerAction Up;
        public readonly PlayerAction Down;
        public readonly PlayerTwoAxisAction Movement;
        
        /// <summary>
        /// These are left-stick-only counterparts of the direction actions. Each one is paired with
        /// the matching d-pad-only Digital action in a RepeatableDirectionControl.
        /// </summary>
        public readonly PlayerAction AnalogLeft;
        public readonly PlayerAction AnalogRight;
        public readonly PlayerAction AnalogUp;
        public readonly PlayerAction AnalogDown;
        public readonly PlayerTwoAxisAction AnalogMovement;

        public readonly RepeatableDirectionControl LeftRepeatable;
        public readonly RepeatableDirectionControl RightRepeatable;
        public readonly RepeatableDirectionControl UpRepeatable;
        public readonly RepeatableDirectionControl DownRepeatable;
        
        /// <summary>
        /// The scroll actions are private and are read only as the combined one-axis
        /// _scrollMovement value through GetScrollValue(bool).
        /// </summary>
        private readonly PlayerAction _scrollUp;
        private readonly PlayerAction _scrollDown;
        private readonly PlayerOneAxisAction _scrollMovement;

        /// <summary>
        /// These take the d-pad and the arrow or WASD keys, with no stick bindings.
        /// </summary>
        public readonly PlayerAction DigitalLeft;
        public readonly PlayerAction DigitalRight;
        public readonly PlayerAction DigitalUp;
        public readonly PlayerAction DigitalDown;
        
        public readonly PlayerAction Submit;
        public readonly PlayerAction Cancel;
        
        public readonly PlayerAction LeftShoulder;
        public readonly PlayerAction RightShoulder;

        public static bool AcceptKeyboardInput = false;

        /// <summary>
        /// A null device is allowed: WasPressed falls back to InputManager.ActiveDevice and accepts
        /// keyboard keys when Device is null. Actions are created here without any bindings.
        /// </summary>
        public MenuInputActions(InputDevice device = null) : base()
        {
            Left  = CreatePlayerAction("Left");
            Right = CreatePlayerAction("Right");
            Up    = CreatePlayerAction("Up");
            Down  = CreatePlayerAction("Down");
            Movement = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
            // Movement counts as pressed only once the combined value passes 0.5, so a light stick
            // touch does not register as a direction.
            Movement.StateThreshold = 0.5f;
            
            Submit = CreatePlayerAction("Submit");
            Cancel = CreatePlayerAction("Cancel");

            AnalogLeft = CreatePlayerAction("analogLeft");
            AnalogRight = CreatePlayerAction("analogRight");
            AnalogUp = CreatePlayerAction("analogUp");
            AnalogDown = CreatePlayerAction("analogDown");
            AnalogMovement = CreateTwoAxisPlayerAction(AnalogLeft, AnalogRight, AnalogDown, AnalogUp);

            DigitalLeft = CreatePlayerAction("digitalLeft");
            DigitalRight = CreatePlayerAction("digitalRight");
            DigitalUp = CreatePlayerAction("digitalUp");
            DigitalDown = CreatePlayerAction("digitalDown");
            
            // Each repeatable control is built from the stick-only and d-pad-only actions for one
            // direction, so it only reacts once SetDefaultActions has bound those two actions.
            UpRepeatable = new RepeatableDirectionControl(AnalogUp, DigitalUp);
            DownRepeatable = new RepeatableDirectionControl(AnalogDown, DigitalDown);
            LeftRepeatable = new RepeatableDirectionControl(AnalogLeft, DigitalLeft);
            RightRepeatable = new RepeatableDirectionControl(AnalogRight, DigitalRight);
            
            LeftShoulder = CreatePlayerAction("leftShoulder");
            RightShoulder = CreatePlayerAction("rightShoulder");

            _scrollUp = CreatePlayerAction("scrollUp");
            _scrollDown = CreatePlayerAction("scrollDown");
            // InControl takes the negative action first, so scrolling down yields a negative value
            // and up a positive one, matching the -1/1 convention of the private GetScrollValue.
            _scrollMovement = CreateOneAxisPlayerAction(_scrollDown, _scrollUp);
            
            Device = device;
        }

        /// <summary>
        /// Reports Submit's press for this frame, except while InputHandler blocks input.
        /// </summary>
        public bool SubmitWasPressed
        {
            get
            {
                if (InputHandler.IsInputBlocked)
                    return false;
                
                return Submit.WasPressed;
            }
        }

        public bool CancelWasPressed
        {
            get
            {
                if (InputHandler.IsInputBlocked)
                    return false;
                // While the selected object sits in an open dropdown, the cancel press is not
                // reported here, so menu code does not also treat it as backing out.
                var obj = EventSystem.current;
                if (obj != null)
                {
                    var go = obj.currentSelectedGameObject;
                    if (go != null)
                    {
                        // GetComponentInParent starts at the selected object itself and then walks
                        // up its parents.
                        var dropdown = go.GetComponentInParent<Dropdown>();
                        if (dropdown != null && dropdown.IsOpen())
                            return false;
                    }
                }
                return Cancel.WasPressed;
            }
        }

        /// <summary>
        /// Per-device check used for each networked player. It tests the button's controller
        /// binding on the given device, then falls back to the keyboard key when there is no device
        /// or the device is a keyboard. Unlike the public overload, it ignores MenuAction.
        /// </summary>
        private bool WasPressed(InputButton button, InputDevice device)
        {
            if (device != null)
            {
                if (device.GetControl(button.Button).WasPressed ||
                    device.GetControl(button.AltButton).WasPressed)
                    return true;
            }

            if (device == null || device.DeviceClass == InputDeviceClass.Keyboard)
            {
                if (button.KeyWasPressed)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks in three stages and returns on the first hit: the controller button on the chosen
        /// device, then the bound keyboard key, then the button's MenuAction mapped onto Submit or
        /// Cancel. When networkRestricted is set and the platform allows network features, it
        /// instead polls each player's own device and only counts presses from users allowed to use
        /// them.
        /// </summary>
        public bool WasPressed(InputButton button, bool networkRestricted = false, bool anyDevice = false, 
            InputDevice specificDevice = null)
        {
            // When the platform cannot use network features, this branch is skipped and the
            // ordinary checks below run with no per-user permission check.
            if (networkRestricted && InputHandler.Instance.Platform.CanUseNetworkFeatures)
            {
                for (var i = 0; i < InputHandler.Instance.Players.Count; i++)
                {
                    var playerInput = InputHandler.Instance.Players[i];
                    // specificDevice narrows the loop to the player currently on that device.
                    // Other players are skipped before their device is polled.
                    if (specificDevice != null && specificDevice != playerInput.CurrentDevice)
                        continue;
                    if (WasPressed(button, playerInput.User.CurrentDevice))
                    {
                        // A press from a user without network permission is not reported. Instead
                        // the player is flagged through TriedToUseNetworkFeatures and the loop
                        // moves on, so a permitted player later in the list can still return true.
                        if (!playerInput.User.CanUseNetworkFeatures)
                        {
                            playerInput.TriedToUseNetworkFeatures = true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                // Reached when no permitted player pressed the button. The MenuAction fallback
                // below is never tried in this branch.
                return false;
            }
            
            // anyDevice uses whichever device InControl last saw active. Otherwise the set's own
            // Device is used, or the active device when the set has none. Example: a set attached
            // to the second gamepad, with anyDevice false, ignores presses on the first gamepad.
            var device = anyDevice ? InputManager.ActiveDevice : Device ?? InputManager.ActiveDevice;
            
            if (device != null)
            {
                // AltButton is always None on InputButton, so in practice only Button decides this
                // check.
                if (device.GetControl(button.Button).WasPressed ||
                    device.GetControl(button.AltButton).WasPressed)
                    return true;
            }

            // The key fallback looks at the set's Device, not the local device. A set with no
            // device or a keyboard device accepts the key even when anyDevice picked a gamepad.
            if (Device == null || Device.DeviceClass == InputDeviceClass.Keyboard)
            {
                if (button.KeyWasPressed)
                    return true;
            }

            // Submit and Cancel pressed in the same frame cancel each other out. Example: with the
            // right keyboard bindings, Return and Backspace together give false for either
            // MenuAction.
            switch (button.MenuAction)
            {
                case EMenuAction.Submit:
                    return SubmitWasPressed && !CancelWasPressed;
                
                case EMenuAction.Cancel:
                    return CancelWasPressed && !SubmitWasPressed;
            }

            return false;
        }

        /// <summary>
        /// Reads scroll straight from the user's device instead of the bound actions. D-pad down
        /// gives -1 and wins over d-pad up, which gives 1. Otherwise the stick with the larger
        /// vertical deflection is returned, with the right stick winning ties. Example: left Y 0.3
        /// and right Y -0.7 give -0.7.
        /// </summary>
        private float GetScrollValue(IInputUser user)
        {
            if (InputHandler.IsInputBlocked)
                return 0f;

            var device = user.CurrentDevice;
            if (device == null)
                return 0;
            
            if (device.DPadDown.IsPressed)
                return -1;
            
            if (device.DPadUp.IsPressed)
                return 1;

            var leftY = device.LeftStick.Y;
            var rightY = device.RightStick.Y;

            return Mathf.Abs(leftY) > Mathf.Abs(rightY) ? leftY : rightY;
        }

        /// <summary>
        /// Returns the combined _scrollMovement value, from -1 with only scrollDown fully held to 1
        /// with only scrollUp fully held.
        /// </summary>
        public float GetScrollValue(bool networkLimited)
        {
            return _scrollMovement.Value;
        }

        /// <summary>
        /// Scans the action's bindings in the order they were added and keeps the first controller
        /// control and the first key found. Either output stays None when the action has no binding
        /// of that kind. Example: a right-keyboard player set up through the device overload gets
        /// Return for Submit, because the right layout is added before the left.
        /// </summary>
        private void GetButtons(PlayerAction action, out InputControlType button, out Key key)
        {
            button = InputControlType.None;
            key = Key.None;
            
            for (var i = 0; i < action.Bindings.Count; i++)
            {
                var deviceBindingSource = action.Bindings[i] as DeviceBindingSource;
                var keyBindingSource = action.Bindings[i] as KeyBindingSource;
                
                if (deviceBindingSource != null && button == InputControlType.None)
                    button = deviceBindingSource.Control;

                if (keyBindingSource != null && key == Key.None)
                {
                    // Only the first key of the binding's combo is taken.
                    key = keyBindingSource.Control.GetInclude(0);

                    // With exactly one keyboard player, Cancel reports Escape instead of its first
                    // key. Example: a right-keyboard player sees Escape rather than Backspace.
                    if (action == Cancel && InputHandler.Instance.PlayersUsingKeyboard == 1)
                        key = Key.Escape;
                }
            }
        }

        /// <summary>
        /// Both outputs may come back as None. GetCancelButtons follows the same rules, apart from
        /// the Escape override.
        /// </summary>
        public void GetSubmitButtons(out InputControlType button, out Key key)
        {
            GetButtons(Submit, out button, out key);
        }

        public void GetCancelButtons(out InputControlType button, out Key key)
        {
            GetButtons(Cancel, out button, out key);
        }
        
        /// <summary>
        /// Chooses keyboard layouts from a player index, with controller bindings always added.
        /// Player 0 gets the left keys, and player 1 or any single player gets the right keys.
        /// Example: playerId 0 with numPlayers 1 gets both keyboard layouts.
        /// </summary>
        public void SetDefaultActionsForTesting(int playerId, int numPlayers, bool invertSubmitCancel)
        {
            SetDefaultActions(playerId == 0, playerId == 1 || numPlayers == 1, invertSubmitCancel);
        }
        
        /// <summary>
        /// Adds bindings in two passes, primary first and secondary second, so the primary layout's
        /// bindings come first in each action. GetButtons and InputButton take the first match, so
        /// they see the primary layout. Any device that is not a left or right KeyboardDevice, null
        /// included, takes the controller branch.
        /// </summary>
        public void SetDefaultActions(InputDevice device, bool invertSubmitCancel = false, bool includeSecondaryControls = true)
        {
            var keyboardDevice = device as KeyboardDevice;
            var isKeyboard = keyboardDevice != null;
            var leftKeyboard = isKeyboard && keyboardDevice.Side == EKeyboardSide.Left;
            var rightKeyboard = isKeyboard && keyboardDevice.Side == EKeyboardSide.Right;
            
            // Keyboard players get the controller bindings together with their secondary keys.
            if (leftKeyboard)
            {
                // If the player is on the left keyboard, then we add the left keyboard keys as the primary
                // bindings, and the right keyboard as the secondary ones.
                SetDefaultActions(true, false, invertSubmitCancel, false);
                // Without this pass, a left-keyboard player has only A/D/W/S, Space and Escape.
                if (includeSecondaryControls)
                    SetDefaultActions(false, true, invertSubmitCancel, true);
            }
            else if (rightKeyboard)
            {
                // If the player is on the right keyboard, then we add the right keyboard keys as the primary
                // bindings, and the left keyboard as the secondary ones.
                SetDefaultActions(false, true, invertSubmitCancel, false);
                // Without this pass, a right-keyboard player has only the arrow keys, Return,
                // keypad Enter, Backspace and Delete.
                if (includeSecondaryControls)
                    SetDefaultActions(true, false, invertSubmitCancel, true);
            }
            else
            {
                // If the player is a controller, we add the controller bindings,
                // and the keyboard layouts as secondary bindings.
                SetDefaultActions(false, false, invertSubmitCancel);
                // This pass passes false for controller mappings, so the controller layout is
                // added once and only the two keyboard halves are added here.
                if (includeSecondaryControls)
                    SetDefaultActions(true, true, invertSubmitCancel, false);
            }
        }

        /// <summary>
        /// Adds default bindings in three independent groups: controller, right keyboard and left
        /// keyboard. invertSubmitCancel only swaps Action1 and Action2 on controllers; the keyboard
        /// keys stay the same either way.
        /// </summary>
        public void SetDefaultActions(bool addLeftKeyboardMappings, bool addRightKeyboardMappings, 
            bool invertSubmitCancel, bool addControllerMappings = true)
        {
            if (addControllerMappings)
            {
                Left.AddDefaultBinding(InputControlType.DPadLeft);
                // Left/Right/Up/Down take both the d-pad and the left stick, while each Analog and
                // Digital action below takes only one of them.
                Left.AddDefaultBinding(InputControlType.LeftStickLeft);

                Right.AddDefaultBinding(InputControlType.DPadRight);
                Right.AddDefaultBinding(InputControlType.LeftStickRight);

                Up.AddDefaultBinding(InputControlType.DPadUp);
                Up.AddDefaultBinding(InputControlType.LeftStickUp);

                Down.AddDefaultBinding(InputControlType.DPadDown);
                Down.AddDefaultBinding(InputControlType.LeftStickDown);
                
                // Example: with invertSubmitCancel true, Submit is on Action2 and Cancel is on
                // Action1.
                Submit.AddDefaultBinding(invertSubmitCancel ? InputControlType.Action2 : InputControlType.Action1);
                Cancel.AddDefaultBinding(invertSubmitCancel ? InputControlType.Action1 : InputControlType.Action2);

                AnalogLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
                AnalogRight.AddDefaultBinding(InputControlType.LeftStickRight);
                AnalogUp.AddDefaultBinding(InputControlType.LeftStickUp);
                AnalogDown.AddDefaultBinding(InputControlType.LeftStickDown);

                // Scrolling also listens to the right stick, which no other action here uses.
                _scrollUp.AddDefaultBinding(InputControlType.DPadUp);
                _scrollUp.AddDefaultBinding(InputControlType.LeftStickUp);
                _scrollUp.AddDefaultBinding(InputControlType.RightStickUp);            
                
                _scrollDown.AddDefaultBinding(InputControlType.DPadDown);
                _scrollDown.AddDefaultBinding(InputControlType.LeftStickDown);
                _scrollDown.AddDefaultBinding(InputControlType.RightStickDown);

                DigitalLeft.AddDefaultBinding(InputControlType.DPadLeft);
                DigitalRight.AddDefaultBinding(InputControlType.DPadRight);
                DigitalUp.AddDefaultBinding(InputControlType.DPadUp);
                DigitalDown.AddDefaultBinding(InputControlType.DPadDown);
                
                LeftShoulder.AddDefaultBinding(InputControlType.LeftBumper);
                RightShoulder.AddDefaultBinding(InputControlType.RightBumper);
            }

            // Right keyboard
            if (addRightKeyboardMappings)
            {
                Left.AddHorizonKeyBinding(Key.LeftArrow);
                Right.AddHorizonKeyBinding(Key.RightArrow);
                Up.AddHorizonKeyBinding(Key.UpArrow);
                Down.AddHorizonKeyBinding(Key.DownArrow);
                
                DigitalLeft.AddHorizonKeyBinding(Key.LeftArrow);
                DigitalRight.AddHorizonKeyBinding(Key.RightArrow);
                DigitalUp.AddHorizonKeyBinding(Key.UpArrow);
                DigitalDown.AddHorizonKeyBinding(Key.DownArrow);
                
                _scrollUp.AddDefaultBinding(Key.UpArrow);
                _scrollDown.AddDefaultBinding(Key.DownArrow);

                // The right layout has two keys each for Submit and Cancel, while the left layout
                // below has one each.
                Submit.AddHorizonKeyBinding(Key.Return);
                Submit.AddHorizonKeyBinding(Key.PadEnter);
                
                Cancel.AddHorizonKeyBinding(Key.Backspace);
                Cancel.AddHorizonKeyBinding(Key.Delete);
            }
            
            // Left keyboard
            if (addLeftKeyboardMappings)
            {
                Left.AddHorizonKeyBinding(Key.A);
                Right.AddHorizonKeyBinding(Key.D);
                Up.AddHorizonKeyBinding(Key.W);
                Down.AddHorizonKeyBinding(Key.S);
                
                DigitalLeft.AddHorizonKeyBinding(Key.A);
                DigitalRight.AddHorizonKeyBinding(Key.D);
                DigitalUp.AddHorizonKeyBinding(Key.W);
                DigitalDown.AddHorizonKeyBinding(Key.S);
                
                _scrollUp.AddDefaultBinding(Key.W);
                _scrollDown.AddDefaultBinding(Key.S);

                Submit.AddHorizonKeyBinding(Key.Space);
                
                Cancel.AddHorizonKeyBinding(Key.Escape);
            }
        }
    }
}
