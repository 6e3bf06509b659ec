/*
 * A single controller-disconnect popup that is driven through static `Show` and `Hide` calls.
 * `PreLoad` caches the animator and builds two legend entries, quit and confirm, both hidden at
 * first. `Show` fills the texts, stores the callbacks, plays the enter animation, blocks input,
 * and shows only the legend entries that have a callback. The static `Visible` flag changes at
 * once, while `Hide` delays the visual teardown and input unlock by one frame and skips them if
 * the popup was shown again in between. Button presses in `Update` and legend clicks in `Invoke`
 * both hide the popup first and then run the chosen callback.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;

using Branevia.Util;
using Branevia.HorizonChase.Utils;

using UnityEngine;

using ScreenMappedLegendViewModelKeyDisplayItemModelBinding =
    Branevia.HorizonChase.NewUI.ScreenMappedActions.ScreenMappedLegendViewModel.KeyDisplayItemModelBinding;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PopupDisconnectViewModel : SingletonViewModel<PopupDisconnectViewModel>, IKeyDisplayActionReceiver
    {
        /// <summary>
        /// Names of the animator triggers used for the enter and exit animations.
        /// </summary>
        public string TriggerIn = "bottom_in", TriggerOut = "top_out";

        public PropertyBinding<string> TitleText, BodyText;
        public PropertyBinding<bool> IsVisible;
        public PropertyBinding<List<ScreenMappedLegendViewModelKeyDisplayItemModelBinding>> AllActions;

        private Animator _animator;
        private Action _onQuit, _onConfirm;

        /// <summary>
        /// Read from the key display configuration in `PreLoad` and checked in `Update`.
        /// </summary>
        private InputButton _quitButton, _confirmButton;

        // BUGFIX 116990 Pediente de analisis (usuario se desconecta y reconecta a los segundos)
        public static bool Visible { get; private set; }

        /// <summary>
        /// The object is turned on before the `Animator` is fetched, so the animator starts from an
        /// active state.
        /// </summary>
        public override void PreLoad()
        {
            base.PreLoad();

            // Let us ensure it is visible so the Animator does not spasm
            gameObject.SetActive(true);

            _animator = GetComponent<Animator>();
            
            // Setup KeysDisplay actions
            var model = new List<ScreenMappedLegendViewModelKeyDisplayItemModelBinding>();
            // Only the displays with ids "quit_from_popup" and "confirm_from_popup" are kept; if
            // one is missing, its button stays at the default value.
            foreach (var display in KeyDisplayConfigData.Instance.KeyDisplays)
            {
                switch (display.Id)
                {
                    case "quit_from_popup":
                        _quitButton = display.Button;
                        model.Add(new ScreenMappedLegendViewModelKeyDisplayItemModelBinding(this, display));
                        break;
                    case "confirm_from_popup":
                        _confirmButton = display.Button;
                        model.Add(new ScreenMappedLegendViewModelKeyDisplayItemModelBinding(this, display));
                        break;
                }
            }
            // Both entries start hidden; `Show` turns on only those that have a callback.
            foreach (var keyDisplayItemModelBinding in model)
            {
                keyDisplayItemModelBinding.SetActive(false);
            }
            AllActions.Value = model;

            //BUGFIX 142578:FROM TEAM MONITOR - UI_EXCEED CM LAYERS (two in einstance)
            GameObjectUtils.SetLayerRecursive(this.gameObject, this.gameObject.layer);
        }

        /// <summary>
        /// Calls made while the popup is showing are ignored, so the first popup's texts and
        /// callbacks stay until it is hidden.
        /// </summary>
        public static void Show(IInputUser user, EPopupType popupType, Action onQuit, Action onConfirm = null)
        {
            // Do not retrigger the popup.
            if(Visible)
                return;

            // Popup types not listed here leave the key null when the body is formatted.
            string localizationKey = null;
            switch (popupType)
            {
                case EPopupType.ControllerDisconnected:
                    localizationKey = "popup_controller_disconnected_text";
                    break;
                case EPopupType.ControllerDisconnectedMenu:
                    localizationKey = "popup_controller_disconnected_menu";
                    break;
                case EPopupType.ControllerDisconnectedTournament:
                    localizationKey = "popup_controller_disconnected_tournament";
                    break;
                case EPopupType.ControllerDisconnectedEnduranceInRace:
                    localizationKey = "popup_controller_disconnected_endurance";
                    break;
                case EPopupType.ControllerDisconnectedOtherPlayersEnduranceInsideMenu:
                    localizationKey = "popup_controller_disconnected_endurance_other_players";
                    break;
                case EPopupType.EndurancePlayersNotInSave:
                    localizationKey = "popup_controller_disconnected_endurance_on_enter";
                    break;
            }
            Instance.TitleText.Value = string.Format(TextLocalization.Localize("popup_controller_disconnected_title"), LocalizationManager.GetPlatformItemName(EPlatformItem.Controller));
            // The controller name is `{0}` and the disconnected user's name is `{1}` in the body
            // text.
            Instance.BodyText.Value = string.Format(TextLocalization.Localize(localizationKey), LocalizationManager.GetPlatformItemName(EPlatformItem.Controller), user.Name);

            // 116990 Pediente de analisis (usuario se desconecta y reconecta a los segundos)
            Visible = true;
            // The static `Visible` is set before the bindings and the animation so that repeated
            // calls are refused right away.
            Instance.IsVisible.Value = true;
            Instance._onQuit = onQuit;
            Instance._onConfirm = onConfirm;
            Instance._animator.SetTrigger(Instance.TriggerIn);

            // Make sure the user cannot do any action while the layer is visible
            DisableInputStateBased.Instance.ForceBlockInput();

            // For example, if `onConfirm` is null, only the quit entry is shown.
            foreach (var item in Instance.AllActions.Value)
            {
                if (item.DataItem.Id == "confirm_from_popup")
                {
                    item.SetActive(onConfirm != null);
                }
                else if (item.DataItem.Id == "quit_from_popup")
                {
                    item.SetActive(onQuit != null);
                }
            }
            // The list object stays the same while its items change, so a notification is forced
            // to refresh the views.
            Instance.AllActions.ForceBindingNotification();
        }

        /// <summary>
        /// `Visible` is cleared at once, but the teardown waits one frame. If `Show` runs in that
        /// frame, the check inside the lambda skips the teardown and the new popup stays up.
        /// </summary>
        public static void Hide()
        {
            if(!Visible)
                return;

            Visible = false;

            EventProxy.InvokeNextFrame(() =>
            {
                if (Visible)
                    return;

                Instance.IsVisible.Value = false;
                Instance._animator.SetTrigger(Instance.TriggerOut);
                // Undoes the forced block from `Show` and also lifts any normal input block.
                DisableInputStateBased.Instance.ForceUnlockInput();
                DisableInputStateBased.Instance.UnblockInput();

                // BUGFIX 136130
                InputHandler.Instance.ResetMenuActions();

                // Hides both legend entries to match their hidden state after `PreLoad`.
                foreach (var item in Instance.AllActions.Value)
                {
                    item.SetActive(false);
                }
                Instance.AllActions.ForceBindingNotification();
            });

        }

        void Update()
        {
            // Input is ignored while hidden or while a video is playing.
            if (!Visible || VideoPlayerPs4ViewModel.IsPlaying)
            {
                return;
            }
            // If both buttons are pressed in the same frame, quit wins. `Hide` runs before the
            // callback so that the callback can call `Show` again; the next-frame check then keeps
            // the new popup up.
            if (_onQuit != null && InputHandler.Instance.FocusedMenuInputActions.WasPressed(_quitButton, false))
            {
                Hide();
                _onQuit.SafeCall();
            }
            else if (_onConfirm != null && InputHandler.Instance.FocusedMenuInputActions.WasPressed(_confirmButton, false))
            {
                Hide();
                _onConfirm.SafeCall();
            }
        }

        /// <summary>
        /// Called from a clicked legend entry; the popup is hidden first, then the callback
        /// matching the entry id runs.
        /// </summary>
        public void Invoke(KeyDisplayDataItem item, bool simulateEvents)
        {
            if (!Visible)
            {
                return;
            }

            Hide();
            if (item.Id == "quit_from_popup")
            {
                _onQuit.SafeCall();
            }
            else if (item.Id == "confirm_from_popup")
            {
                _onConfirm.SafeCall();
            }
        }
    }
        
}
