/*
 * Defines one player's driving actions and the default bindings for the controller and for each
 * half of the keyboard. The constructor creates seven button actions plus a steering axis built
 * from Left and Right, and gives the seven shared rebinding rules. The Add*Actions methods each
 * add their full layout at most once per instance, tracked by flags. The AddUnbindable* methods
 * add only the fixed Pause bindings and can be called again.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using InControl;
using UnityEngine;


namespace Branevia.HorizonChase.Input
{
    // This class contains our definitions of game actions and their default mappings.
    public class PlayerCarInputActions : PlayerActionSet
    {
        public readonly PlayerAction Left;
        public readonly PlayerAction Right;
        /// <summary>
        /// Built from Left as the negative side and Right as the positive side, so its Value runs
        /// from -1 for full left to +1 for full right.
        /// </summary>
        public readonly PlayerOneAxisAction Steering;

        public readonly PlayerAction Accelerate;
        public readonly PlayerAction Brake;
        public readonly PlayerAction Nitro;
        public readonly PlayerAction Pause;
        public readonly PlayerAction Honk;

        /// <summary>
        /// Holds only the seven button actions; Steering is not in it and gets no listen options.
        /// </summary>
        public readonly Dictionary<EInputAction, PlayerAction> ActionMap;
        public float SteeringWheelSensitivity;
        public float ForceFeedbackSensitivity;
        /// <summary>
        /// Guards that make the matching Add*Actions methods do nothing after their first call on
        /// this instance.
        /// </summary>
        private bool _addedControllerActions;
        private bool _addedLeftKeyboardActions;
        private bool _addedRightKeyboardActions;

        public PlayerCarInputActions()
        {
            Accelerate = CreatePlayerAction("Accelerate");
            Brake = CreatePlayerAction("Brake");
            Nitro = CreatePlayerAction("Nitro");
            Pause = CreatePlayerAction("Pause");
            Honk = CreatePlayerAction("Honk");
            
            Left = CreatePlayerAction("Left");
            Right = CreatePlayerAction("Right");
            Steering = CreateOneAxisPlayerAction(Left, Right);

            ActionMap = new Dictionary<EInputAction, PlayerAction>
            {
                {EInputAction.Left, Left},
                {EInputAction.Right, Right},
                {EInputAction.Accelerate, Accelerate},
                {EInputAction.Brake, Brake},
                {EInputAction.Nitro, Nitro},
                {EInputAction.Pause, Pause},
                {EInputAction.Honk, Honk}
            };

            // One options object is shared by all seven actions. Each action may hold at most two
            // bindings, and binding a control already in use elsewhere removes it from that other
            // action.
            var listenOptions = new BindingListenOptions
            {
                IncludeModifiersAsFirstClassKeys = true,
                MaxAllowedBindings = 2,
                UnsetDuplicateBindingsOnSet = true
            };

            foreach (var playerAction in ActionMap.Values)
            {
                playerAction.ListenOptions = listenOptions;
            }

            // Both sensitivities start from the config asset; PcInputUser may then replace the
            // steering value with a saved one.
            SteeringWheelSensitivity = Pattern.Singleton.SingletonResourceScriptableObject<InputDevicesConfigData>.Instance.DefaultSteeringWheelSensitivity;
            ForceFeedbackSensitivity = Pattern.Singleton.SingletonResourceScriptableObject<InputDevicesConfigData>.Instance.DefaultForceFeedbackSensitivity;
        }

        #region BIND

        private void CheckAddBinding(PlayerAction action, InputControlType control, bool onlyIfEmpty)
        {
            if (!onlyIfEmpty || action.Bindings.Count == 0)
            {
                action.AddDefaultBinding(control);
            }
        }

        /// <summary>
        /// The flag is set before any binding is added, so a second call returns at once and never
        /// duplicates the controller layout.
        /// </summary>
        public void AddControllerActions(bool onlyIfEmpty = false)
        {
            if (_addedControllerActions)
                return;

            _addedControllerActions = true;
            Left.AddDefaultBinding(InputControlType.DPadLeft);
            Left.AddDefaultBinding(InputControlType.LeftStickLeft);
            Right.AddDefaultBinding(InputControlType.DPadRight);
            Right.AddDefaultBinding(InputControlType.LeftStickRight);

            Accelerate.AddDefaultBinding(InputControlType.Action1);
            Accelerate.AddDefaultBinding(InputControlType.RightTrigger);

            Brake.AddDefaultBinding(InputControlType.Action2);
            Brake.AddDefaultBinding(InputControlType.LeftTrigger);

            Nitro.AddDefaultBinding(InputControlType.Action3);
            Nitro.AddDefaultBinding(InputControlType.Action4);

            Pause.AddDefaultBinding(InputControlType.Start);
            Pause.AddDefaultBinding(InputControlType.Pause);
            Pause.AddDefaultBinding(InputControlType.Options); //ps4
            Pause.AddDefaultBinding(InputControlType.Menu); //xbox
            Pause.AddDefaultBinding(InputControlType.Plus);
            Pause.AddDefaultBinding(InputControlType.Minus);

            Honk.AddDefaultBinding(InputControlType.TouchPadButton);
            Honk.AddDefaultBinding(InputControlType.Select);
            Honk.AddDefaultBinding(InputControlType.Back);
            Honk.AddDefaultBinding(InputControlType.View);
        }

        /// <summary>
        /// Has no guard flag, so it adds the Pause bindings again on every call; PcInputUser calls
        /// it right after loading saved bindings.
        /// </summary>
        public void AddUnbindableControllerActions()
        {
            Pause.AddDefaultBinding(InputControlType.Start);
            Pause.AddDefaultBinding(InputControlType.Pause);
            Pause.AddDefaultBinding(InputControlType.Options);
            Pause.AddDefaultBinding(InputControlType.Menu);
        }

        /// <summary>
        /// Keyboard halves depend on the player: with one player, player 0 gets both halves; with
        /// two players, player 0 gets the left half (WASD) and player 1 the right half (arrows);
        /// any higher player index gets no keyboard.
        /// </summary>
        public void SetDefaultActionsForTesting(int playerId, int numPlayers, bool assignController = true, bool assignKeyboard = true)
        {
            if (assignController)
            {
                AddControllerActions();
            }
            if (assignKeyboard)
            {
                if (playerId == 0) AddLeftKeyboardActions();
                if (playerId == 1 || numPlayers == 1) AddRightKeyboardActions();
            }
        }

        /// <summary>
        /// Bindings go through HorizonKeyBindingSource, so each key is side-filtered when several
        /// players share the keyboard.
        /// </summary>
        public void AddRightKeyboardActions()
        {
            if (_addedRightKeyboardActions)
                return;
            _addedRightKeyboardActions = true;
            Left.AddHorizonKeyBinding(Key.LeftArrow);
            Right.AddHorizonKeyBinding(Key.RightArrow);
            Accelerate.AddHorizonKeyBinding(Key.UpArrow);
            Brake.AddHorizonKeyBinding(Key.DownArrow);
            Nitro.AddHorizonKeyBinding(Key.RightControl);
            Pause.AddHorizonKeyBinding(Key.Backspace);
            Honk.AddHorizonKeyBinding(Key.RightShift);
        }

        public void AddUnbindableRightKeyboardActions()
        {
            Pause.AddHorizonKeyBinding(Key.Backspace);
        }

        public void AddUnbindableLeftKeyboardActions()
        {
            Pause.AddHorizonKeyBinding(Key.Escape);
        }

        public void AddLeftKeyboardActions()
        {
            if (_addedLeftKeyboardActions)
                return;
            _addedLeftKeyboardActions = true;
            Left.AddHorizonKeyBinding(Key.A);
            Right.AddHorizonKeyBinding(Key.D);
            Accelerate.AddHorizonKeyBinding(Key.W);
            Brake.AddHorizonKeyBinding(Key.S);
            Nitro.AddHorizonKeyBinding(Key.Space);
            Pause.AddHorizonKeyBinding(Key.Escape);
            Honk.AddHorizonKeyBinding(Key.LeftShift);
        }

        #endregion

        #region CLEAR && REMOVE

        /// <summary>
        /// Clears six actions; Honk keeps its bindings.
        /// </summary>
        public void ClearBindings()
        {
            Left.ClearBindings();
            Right.ClearBindings();
            Accelerate.ClearBindings();
            Brake.ClearBindings();
            Nitro.ClearBindings();
            Pause.ClearBindings();
        }

        /// <summary>
        /// Reset() restores the default bindings already added. The three Add calls then add only
        /// the layouts whose flags are still false, for example on a set built from saved bindings,
        /// where AddLeftKeyboardActions has never run.
        /// </summary>
        public void ResetBindings()
        {
            Reset();
            AddLeftKeyboardActions();
            AddRightKeyboardActions();
            AddControllerActions(false);
        }

        #endregion
    }
}
