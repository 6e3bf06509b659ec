/*
 * Shows the intro card for a race and then advances the UI. The card has the city and track name
 * and, depending on the game mode, the race number, cup name and qualifying position. PreLoad
 * hooks Show to the end of race loading, and Show asks UIStateManager for the mode's track-name
 * state after a per-mode start delay. OnEnable fills the bindings and schedules
 * AfterAnimationFinish after the per-mode animation length. AfterAnimationFinish moves on with
 * ShowNext, first showing the mirror-mode flag when that extra is enabled.
 */
using System.Collections;
using com.branevia.retroracers.model.item.game.extras;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.Pattern.Singleton;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class TrackNameViewModel : Branevia.UI.MVVM.ViewModel, IPreLoad
    {
        #region Properties
        
        /// <summary>
        /// Delays in seconds between the end of race loading and the track-name state, used by
        /// Show.
        /// </summary>
        public float StartDelayCampaign = 0.5f;
        public float StartDelayTournament = 0.5f;
        public float StartDelayEndurance = 0.5f;

        /// <summary>
        /// Seconds from OnEnable until AfterAnimationFinish runs, chosen per mode in OnEnable.
        /// </summary>
        public float AnimationLengthCampaign = 2.0f;
        public float AnimationLengthTournament = 2.0f;
        public float AnimationLengthEndurance = 2.0f;
        
        #endregion
        #region Bindings

        public PropertyBinding<string> CityName;
        public PropertyBinding<string> TrackName;
        public PropertyBinding<string> QualifyText;
        public PropertyBinding<bool> HasQualifyText;
        public PropertyBinding<bool> IsMirrorMode;
        public PropertyBinding<string> RaceCurrentNumber;
        public PropertyBinding<string> RaceTotal;
        public PropertyBinding<string> CupName;
        
        #endregion
        #region Unity Callbacks

        private void OnEnable ()
        {
            City raceCity = GameItemContainer.Instance.GetGameItem<City>(StaticData.Race.CityId);
            
            CityName.Value = LocalizationManager.GetCityName(raceCity);
            TrackName.Value = LocalizationManager.GetRaceName(StaticData.Race);

            // Live trials replace the track name with their own localized race name; the city
            // still comes from StaticData.Race.
            LiveTrialsGameModeData liveTrialsGameModeData = StaticData.GameModeData as LiveTrialsGameModeData;

           if (liveTrialsGameModeData != null)
            {
                TrackName.Value = TextLocalization.Localize(liveTrialsGameModeData.SelectedLiveTrials.RaceName);
            }

           // Extra campaign also takes its name from the selected live-trial race and clears the
           // city, overriding the values set above.
           if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
           {
               TrackName.Value = TextLocalization.Localize(ExtraCampaignGameModeData.GetInstance().SelectedLiveTrialRace.RaceName);
               CityName.Value = string.Empty;
           }

            // Reset on every enable, since MirrorNameRoutine sets it to true during the previous
            // display.
            IsMirrorMode.Value = false;

            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Tournament:
                    {
                        // These casts assume the game mode data matches the selected mode; a
                        // mismatch throws InvalidCastException.
                        RaceCurrentNumber.Value = (((TournamentGameModeData)StaticData.GameModeData).NextRaceIndex).ToString();
                        RaceTotal.Value = (((TournamentGameModeData)StaticData.GameModeData).RaceList.Count).ToString();
                        CupName.Value = LocalizationManager.GetCompoundCupName(GameItemContainer.Instance.GetGameItem<Cup>(StaticData.Race.CupId));
                        EventProxy.InvokeLater(AnimationLengthTournament, AfterAnimationFinish, false);
                        break;
                    }
                case EGameMode.Endurance:
                    {
                        RaceCurrentNumber.Value = (((EnduranceGameModeData)StaticData.GameModeData).NextRaceIndex).ToString();
                        RaceTotal.Value = (((EnduranceGameModeData)StaticData.GameModeData).Races.Count).ToString();
                        EventProxy.InvokeLater(AnimationLengthEndurance, AfterAnimationFinish, false);
                        break;
                    }
                // Every other mode, including campaign, live trials and extra campaign, uses the
                // campaign length and leaves the race counter and cup name as they were.
                default:
                    {
                        EventProxy.InvokeLater(AnimationLengthCampaign, AfterAnimationFinish, false);
                        break;
                    }
            }

            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Endurance:
                    {
                        HasQualifyText.Value = true;
                        // Only endurance shows a qualify line. It is built from the localized key
                        // with the config's minimum qualifying position inserted as an ordinal.
                        QualifyText.Value = LocalizationManager.InsertOrdinal("track_name_qualify", SingletonResourceScriptableObject<EnduranceConfigData>.Instance.MinPositionToQualify);
                        break;
                    }
                default:
                    {
                        HasQualifyText.Value = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds 1.5 seconds in total: 0.5 seconds before the mirror flag appears and 1 second more
        /// before advancing.
        /// </summary>
        private IEnumerator MirrorNameRoutine()
        {
            yield return new WaitForSeconds(0.5f);

            IsMirrorMode.Value = true;

            yield return new WaitForSeconds(1.0f);

            UIStateManager.ShowNext();
        }

        private void AfterAnimationFinish()
        {
            bool isMirrored = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode);

            // Mirror mode applies only when the extra is enabled and the mode is not extra
            // campaign. Otherwise the UI advances at once.
            if (isMirrored && StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
            {
                StartCoroutine(MirrorNameRoutine());    
            }
            else
            {
                UIStateManager.ShowNext();
            }
        }

        #endregion

        #region IPreLoad implementation

        public void PreLoad()
        {
            // Each PreLoad call adds one subscription, and every end of race loading then triggers
            // Show.
            LoadingManager.Instance.OnLoadRaceEnded += Show;
        }

        #endregion

        private void CheckTestMode()
        {
            if (RRApplication.Instance != null && RRApplication.Instance.IsTestMode)
            {
                Show();
            }
        }
        private void Show()
        {
            // Modes not listed here schedule nothing, so no track-name state is shown for them.
            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Tournament:
                    {
                        EventProxy.InvokeLater(StartDelayTournament, UIStateManager.ShowTrackNameTournament, false);
                        break;
                    }
                case EGameMode.Endurance:
                    {
                        EventProxy.InvokeLater(StartDelayEndurance, UIStateManager.ShowTrackNameEndurance, false);
                        break;
                    }
                case EGameMode.Campaign:
                case EGameMode.LiveTrials:
                case EGameMode.ExtraCampaign:
                    {
                        EventProxy.InvokeLater(StartDelayCampaign, UIStateManager.ShowTrackName, false);
                        break;
                    }
            }
        }
    }
}
