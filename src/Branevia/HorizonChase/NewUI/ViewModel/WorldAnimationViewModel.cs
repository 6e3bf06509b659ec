/*
 * Feeds bound signals, integers and flags to the world view for the mode, campaign, tournament and
 * endurance menus, and forwards select and back input to the cup and city selectors. One static
 * Instance is kept, and the static ResetToMainMenuState works through it. If that instance is
 * missing or inactive, the reset is remembered in a static flag and carried out on the next
 * OnEnable. While enabled, the view model listens to UIManager view-state changes: it refreshes
 * the golden-globe flag on some transitions and resets the menu state when a selection screen is
 * entered.
 */
using System.Collections;
using com.branevia.retroracers.model.item.game.extras;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.PlanetMap;
using Branevia.Messaging;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class WorldAnimationViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<Signal> TitleTriggerBinding;
        public PropertyBinding<Signal> ModeSelectionTriggerBinding;
        public PropertyBinding<Signal> LiveTrialsTriggerBinding;
        public PropertyBinding<int> TournamentIntBinding;
        public PropertyBinding<int> EnduranceIntBinding;
        public PropertyBinding<int> CampaignIntBinding;
        public PropertyBinding<int> RookieCampaignIntBinding;
        public PropertyBinding<bool> CampaignCupBoolBinding;
        public PropertyBinding<float> GlobeHorizontalFloatBinding;
        public PropertyBinding<float> GlobeVerticalFloatBinding;
        public PropertyBinding<bool> ZoomOutBoolBinding;
        public PropertyBinding<bool> isGoldenGlobe;

        private CupSelectorController _cupSelector;
        private CitySelectorController _citySelector;

        private static bool _queueResetToMainMenuState;

        public static WorldAnimationViewModel Instance { get; private set; }

        /// <summary>
        /// The rookie binding and StaticData.LastSelectedRookieCupAnimIndex get the value only when
        /// the mode is ExtraCampaign with the rookie campaign loaded. Every other case writes
        /// CampaignIntBinding and LastSelectedCupAnimIndex, so each index is stored under the field
        /// that matches its binding.
        /// </summary>
        public void SetCampaignInt(int val)
        {
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign &&
                ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                RookieCampaignIntBinding.Value = val;
                StaticData.LastSelectedRookieCupAnimIndex = val;
            }
            else
            {
                CampaignIntBinding.Value = val;
                StaticData.LastSelectedCupAnimIndex = val;
            }
        }

        public void SetTournamentInt(int val)
        {
            TournamentIntBinding.Value = val;
        }

        public void SetEnduranceInt(int val)
        {
            EnduranceIntBinding.Value = val;
        }

        /// <summary>
        /// Any value above zero counts as showing; ResetToMainMenuState sets it back to 0.
        /// </summary>
        public bool IsShowingEndurance
        {
            get { return EnduranceIntBinding.Value > 0; }
        }

        /// <summary>
        /// Each Awake overwrites Instance, so the last object to awaken is the one the static reset
        /// works on. Both selectors are looked up including inactive children, so they resolve even
        /// while hidden.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            Instance = this;
            _cupSelector = GetComponentInChildren<CupSelectorController>(true);
            _citySelector = GetComponentInChildren<CitySelectorController>(true);
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so the handler is attached only while this
            // object is enabled.
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;

            // Process a queued ResetToMainMenuState() if necessary.
            if (_queueResetToMainMenuState)
            {
                ResetToMainMenuState();
            }

            // Kick-off a coroutine to wait for the UserProfile to be ready and then refresh.
            StartCoroutine(WaitForUserAndRefresh());
        }

        private IEnumerator WaitForUserAndRefresh()
        {
            // Polls once per frame because RefreshConfigurations reads unlockable state from the
            // user profile.
            yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);
            RefreshConfigurations();
        }

        /// <summary>
        /// Example: if this is called while the view is disabled, the flag becomes true and nothing
        /// else happens. The next OnEnable sees the flag and runs the reset then.
        /// </summary>
        public static void ResetToMainMenuState()
        {
            if (Instance == null || Instance.isActiveAndEnabled == false)
            {
                _queueResetToMainMenuState = true;
                return;
            }
            // The flag is cleared before the bindings change, so a reset that has already run is
            // not replayed on a later enable.
            _queueResetToMainMenuState = false;

            Instance.ZoomOutBoolBinding.Value = false;
            Instance.SetEnduranceInt(0);
            Instance.SetTournamentInt(0);
            // Only one trigger is dispatched: the live-trials one when that mode is selected,
            // otherwise the mode-selection one.
            if (StaticData.SelectedGameMode == EGameMode.LiveTrials)
            {
                Instance.LiveTrialsTriggerBinding.Value.Dispatch();
            }
            else
            {
                Instance.ModeSelectionTriggerBinding.Value.Dispatch();
            }
        }

        private void OnDisable()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        /// <summary>
        /// Entering CAMPAIGN_SELECTION matches both checks, so it refreshes and then resets. Any
        /// source state whose name begins with OPTIONS also triggers a refresh.
        /// </summary>
        private void OnAfterViewStateChange(string from, string to, int layer, object context)
        {
            // Refresh the configurations when leaving the options or the title, or entering a campaign selection.
            if (from.StartsWith("OPTIONS") ||
                from == "TITLE" ||
                to == "ROOKIE_CAMPAIGN" ||
                to == "CAMPAIGN_SELECTION")
            {
                RefreshConfigurations();
            }

            // Reset back to intro / not selected.
            if (to == "MODE_SELECTION" ||
                to == "PLAYERCOUNT_SELECTION" ||
                to == "TOURNAMENT_SELECTION" ||
                to == "ENDURANCE_SELECTION" ||
                to == "LIVE_TRIALS" ||
                to == "CAMPAIGN_SELECTION")
            {
                ResetToMainMenuState();
            }
        }

        /// <summary>
        /// The golden globe is forced off while ROOKIE_CAMPAIGN is active, whatever the unlockable
        /// setting is.
        /// </summary>
        private void RefreshConfigurations()
        {
            // Update isGoldenGlobe if not in Rookie Campaign
            if (!UIStateManager.IsStateActive("ROOKIE_CAMPAIGN"))
            {
                isGoldenGlobe.Value = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.TitleScreenMakeover);
            }
            else
            {
                isGoldenGlobe.Value = false;
            }
        }

        /// <summary>
        /// Input is ignored unless layer 0 is on top and no campaign unlock event is playing. Both
        /// selectors then receive OnSelect.
        /// </summary>
        public void Select()
        {
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }

            if (BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent)
            {
                return;
            }

            _cupSelector.OnSelect();
            _citySelector.OnSelect();
        }

        public void Back()
        {
            // Ignore clicks on non-persistent layers
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }

            if (BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent)
            {
                return;
            }

            // Back leaves the city level when inside a cup and the cup level otherwise.
            if (GlobeState.Instance.InsideCup)
            {
                _citySelector.OnBack();
            }
            else
            {
                _cupSelector.OnBack();
            }
        }

        /// <summary>
        /// Unlike Back, this skips the layer and unlock-event guards and acts only inside a cup.
        /// Otherwise it just logs a warning.
        /// </summary>
        public void BackToGlobeDuringEvent()
        {
            if (GlobeState.Instance.InsideCup)
            {
                _citySelector.OnBack();
                return;
            }

            Debug.LogWarning("[WorldAnimationViewModel] <b>This should not be happening</b>");
        }

        /// <summary>
        /// Blocked while an unlock event plays, like Select and Back.
        /// </summary>
        public void ShowProgress()
        {
            if (BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent)
            {
                return;
            }

            UIStateManager.ChangeState("CUP_PROGRESS");
        }
    }
}
