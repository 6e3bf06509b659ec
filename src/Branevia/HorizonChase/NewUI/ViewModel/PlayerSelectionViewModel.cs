/*
 * Handles the first menu choice between one player and multiplayer, and keeps the on-screen
 * description in step with whichever of the two buttons is selected. Both choices clear
 * `StaticData` first so that no controllers from an earlier session stay assigned. The
 * single-player path also resets the PC input users to the default user on the keyboard's right
 * side before opening mode selection. The multiplayer path goes to user login instead. `Update`
 * polls the event system every frame and changes the description only when the selection changes.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;

using UnityEngine;
using UnityEngine.EventSystems;
using System;



namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PlayerSelectionViewModel : SingletonViewModel<PlayerSelectionViewModel>
    {
        public PropertyBinding<bool> SelectMultiplayerButtonBinding;
        public GameObject Single, Multi;

        private GameObject _lastSelected;

        public PlayerSelectionViewModel()
        {

        }
        /// <summary>
        /// On a non-PC platform the cast yields null, so only the reset and the move to mode
        /// selection happen.
        /// </summary>
        public void SelectSinglePlayer()
        {
            // make sure there are no left controllers
            StaticData.Reset();

            // we are logging out the controllers:
            PcInputPlatform pcPlatform = InputHandler.Instance.Platform as PcInputPlatform;
            if (pcPlatform != null)
            {
                // All users are logged out before the default user is logged in, so exactly one
                // keyboard user remains afterwards.
                pcPlatform.LogoutAllUsers();
                pcPlatform.LogInUser(pcPlatform.DefaultUser as PcInputUser, KeyboardDevice.RightSide);
            }
            UIStateManager.ShowModeSelection();
        }

        public void SelectMultiplayer()
        {
            // make sure there are no left controllers
            StaticData.Reset();

            UIStateManager.ShowUserLogin();
        }

        /// <summary>
        /// Static, so other code can highlight the multiplayer button through the singleton without
        /// holding a reference to it.
        /// </summary>
        public static void SelectMultiplayerButton()
        {
            Instance.SelectMultiplayerButtonBinding.Value = true;
        }

        private void Update()
        {
            // `_lastSelected` is only updated while the canvas view model exists, so a selection
            // change seen before the canvas is ready is retried on a later frame.
            if (EventSystem.current.currentSelectedGameObject != _lastSelected
                && UICanvasViewModel.Instance != null)
            {
                ChangeSelectionDescription();
                _lastSelected = EventSystem.current.currentSelectedGameObject;
            }
        }

        /// <summary>
        /// A selection other than `Single` or `Multi` leaves the current description unchanged.
        /// </summary>
        public void ChangeSelectionDescription()
        {
            if (EventSystem.current.currentSelectedGameObject == Single)
            {
                UICanvasViewModel.Instance.SetOnePlayerDescription();
            }
            else if (EventSystem.current.currentSelectedGameObject == Multi)
            {
                UICanvasViewModel.Instance.SetMultiplayerDescription();
            }
        }
    }
}
