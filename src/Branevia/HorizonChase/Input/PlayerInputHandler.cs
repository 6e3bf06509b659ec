/*
 * Links one IInputUser to the device it plays with and answers button queries for both menus and
 * gameplay. Gameplay actions come from the user's stored mapping, and menu actions are owned here.
 * AssignFromDevice is the one path that sets the device, updates the menu defaults, writes the
 * device back to the user and reapplies device filtering. The device can be set directly, from a
 * slot, or by a coroutine that waits for the next button or key press.
 */
using System;
using System.Collections;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using Branevia.Util;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.Input
{
    public partial class PlayerInputHandler
    {
        public readonly IInputUser User;

        /// <summary>
        /// MenuActions must exist before AssignFromDevice, which configures it. That call writes
        /// the device to the user before this handler is registered on the user.
        /// </summary>
        public PlayerInputHandler(IInputUser user)
        {
            User = user;
            MenuActions = new MenuInputActions(null);
            if (user.CurrentDevice != null)
                AssignFromDevice(user.CurrentDevice);

            user.PlayerInputHandler = this;
        }

        public EControllerType CurrentControllerType { get; private set; }
        public InputDevice CurrentDevice { get; private set; }
        /// <summary>
        /// A handler counts as assigned once it has a controller type, even if its device has since
        /// been detached.
        /// </summary>
        public bool IsAssigned { get { return CurrentControllerType != EControllerType.None; } }

        public bool Enabled {
            get { return GameplayActions.Enabled && MenuActions.Enabled; }
            set { GameplayActions.Enabled = MenuActions.Enabled = value; }
        }

        /// <summary>
        /// Comes from the user, so rebinding changes persist with the user's saved mapping.
        /// </summary>
        public PlayerCarInputActions GameplayActions { get { return User != null ? User.InputMapping : null; } }
        public MenuInputActions MenuActions { get; private set; }
        /// <summary>
        /// The position in the global player list, or -1 if this handler has not been added to it;
        /// PlayerCar returns null for -1.
        /// </summary>
        public int PlayerId { get { return InputHandler.Instance.Players.IndexOf(this); } }
        public bool IsHonking { get { return GameplayActions.Honk.IsPressed; } }

        public Action<PlayerInputHandler> OnNitro;
        public Action<PlayerInputHandler> OnPause;
        public bool TriedToUseNetworkFeatures;
        private bool _cancelAssign;

        public PlayerCar PlayerCar
        {
            get
            {
                if (RRApplication.Instance == null || PlayerId < 0 || PlayerId >= RRApplication.Instance.Game.PlayerCars.Count) return null;

                return RRApplication.Instance.Game.PlayerCars[PlayerId];
            }
        }

        /// <summary>
        /// A slot that is out of range or empty clears the device and returns false, so a failed
        /// assign never leaves an old device behind.
        /// </summary>
        public bool AssignFromSlot(int slot)
        {
            if (slot >= 0 && slot < InputManager.Devices.Count)
            {
                var inputDevice = InputManager.Devices[slot];
                if (inputDevice != null)
                {
                    AssignFromDevice(inputDevice);
                    return true;
                }
            }

            ClearDevice();
            return false;
        }

        private void ClearDevice()
        {
            CurrentControllerType = EControllerType.None;
            CurrentDevice = null;
        }

        public void SetDefaultMappingForTesting(int numPlayers, bool assignController = true, bool assignKeyboard = true)
        {
            GameplayActions.SetDefaultActionsForTesting(PlayerId, numPlayers, assignController, assignKeyboard);
            MenuActions.SetDefaultActionsForTesting(PlayerId, numPlayers, InputHandler.Instance.Platform.ShouldInvertConfirmAndCancelButtons);
        }

        public void AssignFromDevice(InputDevice device)
        {
            CurrentControllerType = ControllerTypeHelper.FromInControlDevice(device);
            CurrentDevice = device;
            MenuActions.SetDefaultActions(device, InputHandler.Instance.Platform.ShouldInvertConfirmAndCancelButtons, true);
            User.CurrentDevice = device;
            UpdateDevices();
        }

        #region CUSTOM INPUY MAPPING

        /// <summary>
        /// Starts WaitForInputRoutine with a 999-second timeout; the callback receives true only if
        /// a device was assigned.
        /// </summary>
        public void AssignFromNextInput(Action<bool> onListenFinished = null)
        {
            var callback = onListenFinished;
            EventProxy.StartCoroutine(WaitForInputRoutine(999, callback));
        }

        public void CancelAssign()
        {
            // Polled once per frame by the listening loop. The loop resets it when listening
            // starts, so a cancel made while keys are still held is lost.
            _cancelAssign = true;
        }

        #endregion

        #region BUTTONS STATES

        /// <summary>
        /// Checks run in order: global input block, no or detached device, a UI layer above the
        /// caller's, a direct press on this device, a key press on this keyboard's own side, and
        /// finally the menu actions. For example, with referenceUiLayer 2 and top layer 3 the query
        /// returns false before any button is read.
        /// </summary>
        public bool WasPressed(InputButton button, int referenceUiLayer = -1, bool networkRestricted = false)
        {
            if (InputHandler.IsInputBlocked)
                return false;

            if (CurrentControllerType == EControllerType.None || (CurrentDevice != null && !CurrentDevice.IsAttached))
                return false;

            if (referenceUiLayer != -1)
            {
                var layerOnTop = UIStateManager.GetTopActiveLayer();
                if (layerOnTop > referenceUiLayer)
                    return false;
            }

            if (button.Button != InputControlType.None && CurrentDevice != null && CurrentDevice.GetControl(button.Button).WasPressed)
            {
                return true;
            }

            KeyboardDevice keyboard = CurrentDevice as KeyboardDevice;
            if (button.KeyboardKey != Key.None && keyboard != null && keyboard.Side == button.KeyboardKey.GetSide() && button.KeyWasPressed)
            {
                return true;
            }

            return MenuActions.WasPressed(button, networkRestricted, false, null);
        }

        public bool AnyButtonWasPressed(bool considerAnalogs = false)
        {
            if (CurrentDevice == null)
                return false;
            if (CurrentDevice.AnyButtonWasPressed)
                return true;
            // "&&" binds tighter than "||", so considerAnalogs gates only the stick checks. A
            // squared magnitude above 0.3 means the stick is pushed about 0.55 from centre, since
            // √0.3 ≈ 0.548.
            if (CurrentDevice.LeftBumper.WasPressed || CurrentDevice.RightBumper.WasPressed
                || CurrentDevice.LeftTrigger.WasPressed || CurrentDevice.RightTrigger.WasPressed
                || CurrentDevice.DPadUp.WasPressed || CurrentDevice.DPadDown.WasPressed
                || CurrentDevice.DPadLeft.WasPressed || CurrentDevice.DPadRight.WasPressed
                || CurrentDevice.GetControl(InputControlType.Options).WasPressed
                || CurrentDevice.GetControl(InputControlType.Start).WasPressed
                || CurrentDevice.GetControl(InputControlType.Select).WasPressed
                || CurrentDevice.GetControl(InputControlType.TouchPadButton).WasPressed
                || considerAnalogs && (CurrentDevice.LeftStick.Value.sqrMagnitude > 0.3f || CurrentDevice.RightStick.Value.sqrMagnitude > 0.3f))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region CUSTOM INPUT MAPPING LOGIC

        /// <summary>
        /// Waits one frame and then until no key combo is held, so the press that opened listening
        /// is not captured. After that it polls every frame, joypads before the keyboard, and
        /// assigns the first device that shows a press.
        /// </summary>
        IEnumerator WaitForInputRoutine(float timeout = 999, Action<bool> onListenFinished = null)
        {
            yield return null; // Give one frame for input to clear before trying to detect it.
            while (KeyCombo.Detect(true).IsPressed)
            {
                yield return null;
            }

            float elapsedTime = 0.0f;
            bool foundInput = false;
            _cancelAssign = false;
            while (elapsedTime < timeout && !_cancelAssign)
            {
                for (var i = 0; i < InputManager.Devices.Count; i++)
                {
                    var device = InputManager.Devices[i];
                    if (device.AnyButtonWasPressed)
                    {
                        AssignFromDevice(device);
                        foundInput = true;
                        break;
                    }
                }
                if (foundInput)
                    break;

                var detectedKeyboard = KeyboardDevice.Detect();
                if (detectedKeyboard != null)
                {
                    AssignFromDevice(detectedKeyboard);
                    foundInput = true;
                    break;
                }

                // Unscaled time keeps the timeout running even when timeScale is 0, for example
                // while the game is paused.
                elapsedTime += Time.unscaledDeltaTime;

                yield return null;
            }

            // Called with false when the loop ends by timeout or cancel.
            onListenFinished.SafeCall(foundInput);
        }

        #endregion
    }
}
