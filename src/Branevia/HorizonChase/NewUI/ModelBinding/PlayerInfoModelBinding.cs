/*
 * Binding model that presents one player's input user on the controls options screen: name,
 * picture, color, index and current device, plus a combined name-and-device label. Most members
 * read straight through to the IInputUser taken from the handler at construction. Device
 * assignment goes through the PlayerInputHandler. Resetting bindings shows a confirmation popup
 * whose confirm path resets the mapping and has the view model refresh this player's inputs. On
 * both popup paths the "edit" and "reset_bindings" commands are switched back on once the top
 * active layer is 1.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using InControl;
using System;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [Serializable, BindingModel]
    public class PlayerInfoModelBinding : BaseModelBinding
    {
        [ExcludeFromBinding] public event Action<PlayerInfoModelBinding> OnPlayerSelected;

        public readonly IInputUser User;

        private readonly ControlsOptionsViewModel _viewModel;

        [ExcludeFromBinding]
        public readonly PlayerInputHandler InputHandler;

        public PlayerInfoModelBinding(PlayerInputHandler handler, ControlsOptionsViewModel viewModel)
        {
            InputHandler = handler;
            User = handler.User;
            _viewModel = viewModel;
        }

        /// <summary>
        /// With no device the label falls back to the localized "none" text. If Name is "P1",
        /// PlayerAndDeviceName then reads "P1 - " followed by that text.
        /// </summary>
        public string InputDeviceName => User.CurrentDevice != null ? User.CurrentDevice.Name : TextLocalization.Localize("none");

        public string PlayerAndDeviceName => string.Format("{0} - {1}", Name, InputDeviceName);

        public void ForceRefresh() => NotifyChanges();

        /// <summary>
        /// Passes this binding to the listeners, so they can tell which player was picked.
        /// </summary>
        public void SelectPlayer() => OnPlayerSelected.SafeCall(this);

        public void ListenForDevice(Action<bool> onListenFinished = null)
        {
            // The optional callback is passed straight to the handler's AssignFromNextInput.
            InputHandler.AssignFromNextInput(onListenFinished);
        }

        public void StopListeningForDevice()
        {
            InputHandler.CancelAssign();
        }

        public IUserId Id => User.Id;
        public string Name => User.Name;
        public Texture2D Picture => User.Picture;
        public int PlayerIndex => User.PlayerIndex;
        public EPlayerColor Color => User.Color;
        [ExcludeFromBinding] public InputDevice CurrentDevice { get => User.CurrentDevice; set => User.CurrentDevice = value; }
        [ExcludeFromBinding] public PlayerCarInputActions InputMapping => User.InputMapping;
        [ExcludeFromBinding] public void SaveBindings() => User.SaveBindings();

        private System.Collections.IEnumerator RestoreKeyDisplays()
        {
            // Waits one frame at a time until the top active UI layer is 1 before turning the two
            // commands back on.
            yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 1);
            ScreenMappedActionsManager.ToggleCommand("edit", true);
            ScreenMappedActionsManager.ToggleCommand("reset_bindings", true);
        }

        public void ResetBindings()
        {
            UIStateManager.ShowGenericPopup(EPopupType.ResetInputBinding,
                () =>
                {
                    // The mapping is reset before RefreshPlayerInputs, so the refreshed view shows
                    // the reset bindings.
                    User.InputMapping.ResetBindings();
                    _viewModel.RefreshPlayerInputs(this);
                    EventProxy.StartCoroutine(RestoreKeyDisplays());
                },
                () =>
                {
                    EventProxy.StartCoroutine(RestoreKeyDisplays());
                },
                null);
        }

        public void SetVibration(float smallMotor, float bigMotor)
        {
        }
    }
}
