/*
 * Drives the main-menu description panel. Each Set or Select method checks in the user profile
 * whether a mode is unlocked, and sets the bound SelectedGameMode if it is. It then fills
 * SelectedGameModeDescription with either the mode description or a locked-condition text.
 * OnEnable restores the selection from StaticData.SelectedGameMode. Some of these methods then
 * pass the description binding to OnSelectedMode for listeners. The plain description setters
 * change only the text.
 */
using UnityEngine;
using Branevia.Messaging;
using System;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Data;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class UICanvasViewModel : SingletonViewModel<UICanvasViewModel>
    {
        public PropertyBinding<EGameMode> SelectedGameMode;

        public PropertyBinding<string> SelectedGameModeDescription;

        public PropertyBinding<Signal> OnTournamentSelected;

        /// <summary>
        /// SetEndurance, both tournament difficulty selectors and SetLiveTrials raise this with the
        /// description binding after updating it. SetCampaign, SetTournament and the plain
        /// description setters do not raise it.
        /// </summary>
        public Action<PropertyBinding<string>> OnSelectedMode;

        public enum PlayerModeMenu
        {
            OnePlayer,
            Multiplayer
        }

        public void ShowPrevious()
        {
            UIStateManager.ShowPrevious();
        }

        protected override void Awake()
        {
            base.Awake();
            this.OnTournamentSelected.Value = new Signal();
            this.PreLoad();
        }

        private void OnEnable()
        {
            // Only Campaign, Tournament and Endurance are restored. Any other stored mode, such as
            // LiveTrials, leaves both bindings as they were.
            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Campaign:
                {
                    this.SetCampaign();
                    break;
                }
                case EGameMode.Tournament:
                {
                    this.SetTournament();
                    break;
                }
                case EGameMode.Endurance:
                {
                    this.SetEndurance();
                    break;
                }
            }
        }

        public void SetCampaign()
        {
            this.SelectedGameMode.Value = EGameMode.Campaign;
            this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.Campaign);
        }

        public void SetTournament()
        {
            // When Easy tournaments are locked, SelectedGameMode keeps its previous value and only
            // the text changes. For example, a player on Campaign who picks Tournament still has
            // Campaign selected but sees the locked-condition message.
            if (UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Easy))
            {
                this.SelectedGameMode.Value = EGameMode.Tournament;
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.Tournament);
            }
            else
            {
                this.SelectedGameModeDescription.Value = TextLocalization.Localize("mode_locked_tournament_condition");
            }
        }

        public void SetEndurance()
        {
            if (UserProfilePersistence.Instance.IsEnduranceUnlocked(UserProfile.EEnduranceMode.Any))
            {
                this.SelectedGameMode.Value = EGameMode.Endurance;
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.Endurance);
            }
            else
            {
                this.SelectedGameModeDescription.Value = TextLocalization.Localize("mode_locked_endurance_condition");
            }
            OnSelectedMode.SafeCall(this.SelectedGameModeDescription);
        }

        /// <summary>
        /// Neither this method nor SelectTournamentHard changes SelectedGameMode. They only swap
        /// the description between the tournament text and the locked message for that difficulty.
        /// </summary>
        public void SelectTournamentMedium()
        {
            if (!UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Medium))
            {
                this.SelectedGameModeDescription.Value = TextLocalization.Localize("tournament_locked_professional_condition");
            }
            else
            {
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.Tournament);
            }
            OnSelectedMode.SafeCall(this.SelectedGameModeDescription);
        }

        public void SelectTournamentHard()
        {
            if (!UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Hard))
            {
                this.SelectedGameModeDescription.Value = TextLocalization.Localize("tournament_locked_master_condition");
            }
            else
            {
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.Tournament);
            }
            OnSelectedMode.SafeCall(this.SelectedGameModeDescription);
        }

        /// <summary>
        /// There are three outcomes. If unlocked, LiveTrials is selected. If locked and a
        /// "livetrials" unlock rule is found, that rule's conditions are shown. If locked and no
        /// rule is found, the normal description is shown without selecting the mode.
        /// </summary>
        public void SetLiveTrials()
        {
            UnlockRule.RuleEnum rule;
            if (UserProfilePersistence.Instance.IsLiveTrialsModeUnlocked())
            {
                this.SelectedGameMode.Value = EGameMode.LiveTrials;
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.LiveTrials);
            }
            else if (GameItemContainer.Instance.TryGetUnlockTriggerRule("livetrials", out rule))
            {
                this.SelectedGameModeDescription.Value = LocalizationManager.GetLiveTrialsModeUnlockConditions(rule);
            }
            else
            {
                this.SelectedGameModeDescription.Value = LocalizationManager.GetGameModeDescription(EGameMode.LiveTrials);
            }
            OnSelectedMode.SafeCall(this.SelectedGameModeDescription);
        }

        /// <summary>
        /// This setter and the four below it change only the description text, leaving
        /// SelectedGameMode untouched and raising no OnSelectedMode call.
        /// </summary>
        public void SetOptionsDescription()
        {
            this.SelectedGameModeDescription.Value = LocalizationManager.GetOptionsDescription();
        }

        public void SetOnePlayerDescription()
        {
            this.SelectedGameModeDescription.Value = LocalizationManager.GetPlayerModeDescription(PlayerModeMenu.OnePlayer);
        }

        public void SetMultiplayerDescription()
        {
            this.SelectedGameModeDescription.Value = LocalizationManager.GetPlayerModeDescription(PlayerModeMenu.Multiplayer);
        }

        public void SetQuitDescription()
        {
            this.SelectedGameModeDescription.Value = LocalizationManager.GetQuitDescription();
        }

        public void SetBuyDescription()
        {
            this.SelectedGameModeDescription.Value = TextLocalization.Localize("demo_buy_now_description");
        }
    }
}
