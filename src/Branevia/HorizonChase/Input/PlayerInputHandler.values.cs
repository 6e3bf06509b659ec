/*
 * Per-frame gameplay reads for one player. It merges any steering-wheel values with the bound
 * actions, raises pause and nitro callbacks, and decides which device each action set listens to,
 * depending on the player count and the open UI states.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.Input
{
    public partial class PlayerInputHandler
    {
        public void GameplayUpdate()
        {
            if (User.SteeringWheel != null)
            {
                User.SteeringWheel.Update();
            }

            // Only device and key bindings change the controller type; any other last-input type
            // leaves it as it was.
            switch (GameplayActions.LastInputType)
            {
                case BindingSourceType.DeviceBindingSource:
                    CurrentControllerType = ControllerTypeHelper.FromInControlDevice(CurrentDevice);
                    break;
                case BindingSourceType.KeyBindingSource:
                    CurrentControllerType = EControllerType.Keyboard;
                    break;
            }

            if (GameplayActions.Pause.WasPressed)
                OnPause.SafeCall(this);

            if (GameplayActions.Nitro.WasPressed)
                OnNitro.SafeCall(this);
        }

        /// <summary>
        /// The input with the larger magnitude wins, so a wheel at -0.2 and a pad at 0.5 give 0.5.
        /// </summary>
        public float GetSteeringAxis()
        {
            float wheelStickyThreshold = 0f;
            if (User.SteeringWheel != null)
            {
                wheelStickyThreshold = User.SteeringWheel.Direction;
            }
            float gamepadStickyThreshold = GameplayActions.Steering.Value;
            return Mathf.Abs(wheelStickyThreshold) > Mathf.Abs(gamepadStickyThreshold) ? wheelStickyThreshold : gamepadStickyThreshold;
        }

        /// <summary>
        /// Takes the stronger of wheel and binding; with no wheel the wheel value stays 0, so the
        /// binding alone decides.
        /// </summary>
        public float GetAcceleration()
        {
            float wheelStickyThreshold = 0f;
            if (User.SteeringWheel != null)
            {
                wheelStickyThreshold = User.SteeringWheel.Accelerator;
            }
            return Mathf.Max(wheelStickyThreshold, GameplayActions.Accelerate.Value);
        }

        public float GetBraking()
        {
            float wheelStickyThreshold = 0f;
            if (User.SteeringWheel != null)
            {
                wheelStickyThreshold = User.SteeringWheel.Brake;
            }
            return Mathf.Max(wheelStickyThreshold, GameplayActions.Brake.Value);
        }

        public void UpdateDevices()
        {
            // With one player the actions take any device. With more players each set is tied to
            // this handler's device, so players do not read each other's input.
            if (StaticData.NumPlayers <= 1)
            {
                GameplayActions.Device = null;
                MenuActions.Device = null; //anyone can navigate on menu
            }
            else
            {
                GameplayActions.Device = CurrentDevice;
                MenuActions.Device = CurrentDevice;
            }

            bool popupIsActive = UIStateManager.IsStateActive("POPUP_GENERIC");
            bool carSelectionIsActive = UIStateManager.IsStateActive("CAR_SELECTION");
            bool upgradeSelectionIsActive = UIStateManager.IsStateActive("UNLOCK_SELECT_UPGRADE")
                || UIStateManager.IsStateActive("REWARDS_SELECT_UPGRADE");
            bool optionsIsActive = UIStateManager.IsStateActive("OPTIONS_GENERAL")
                || UIStateManager.IsStateActive("OPTIONS_CONTROLS")
                || UIStateManager.IsStateActive("OPTIONS_GRAPHICS")
                || UIStateManager.IsStateActive("OPTIONS_SOUND")
                || UIStateManager.IsStateActive("OPTIONS_EXTRAS");

            // Popups and options screens, and also any moment outside car or upgrade selection
            // when there is no application or the game has finished, free the menu to every
            // device. They also turn on the static keyboard flag for all players, which this
            // method never turns back off.
            if (popupIsActive || optionsIsActive
                || !carSelectionIsActive && !upgradeSelectionIsActive && (RRApplication.Instance == null || RRApplication.Instance.Game.HasGameFinished))
            {
                MenuActions.Device = null;
                MenuInputActions.AcceptKeyboardInput = true;
            }
        }
    }
}
