/*
 * Builds and runs the tournament game mode. Construction reads the tournament config and creates
 * one availability entry per cup and enabled difficulty, reading unlock state and best position
 * from the saved profile. Callers then set SelectedCup and Difficulty. The first LoadNextRace call
 * uses those two values to load the rivals and races. After the last race, the player's final
 * position is saved and the podium scene is loaded. Upgrades are fixed per difficulty rather than
 * taken from the player.
 */
using System;
using System.Linq;
using UnityEngine;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Data;
using com.branevia.retroracers.model.item.game.cup;
using Branevia.Pattern.Singleton;
using Branevia.HorizonChase.Model;
using Branevia.HorizonChase.Manager;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Branevia.HorizonChase.Model.Game
{
    public class TournamentGameModeData : MultiRaceGameModeData
    {
        /// <summary>
        /// Encapsulates a cup and availability info for the tournament.
        /// </summary>
        public class CupAvailabilityInfo
        {
            public Cup Cup;
            public bool IsAvailable;
            public int BestPosition;
            public UserProfile.ETournamentMode Difficulty;


            public CupAvailabilityInfo(Cup cup, UserProfile.ETournamentMode difficulty)
            {
                Cup = cup;
                IsAvailable = UserProfilePersistence.Instance.HasCupUnlockedForTournament(cup.ItemId, difficulty);
                BestPosition = UserProfilePersistence.Instance.GetBestPositionInTournament(cup.ItemId, difficulty);
                Difficulty = difficulty;
            }

            /// <summary>
            /// Reads the profile again with the stored cup and difficulty, so a cup unlocked or
            /// improved since construction is shown correctly.
            /// </summary>
            public void RefreshAvailabilityInfo()
            {
                IsAvailable = UserProfilePersistence.Instance.HasCupUnlockedForTournament(Cup.ItemId, Difficulty);
                BestPosition = UserProfilePersistence.Instance.GetBestPositionInTournament(Cup.ItemId, Difficulty);
            }
        }

        /// <summary>
        /// Has one entry per cup and enabled difficulty pair, so one cup can appear up to three
        /// times.
        /// </summary>
        public ReadOnlyCollection<CupAvailabilityInfo> AvailableCups;
        public UserProfile.ETournamentMode Difficulty;


        /// <summary>
        /// Cup selected in the tournament.
        /// </summary>
        public Cup SelectedCup;


        public TournamentGameModeData()
        {
            var tournamentCupsData = SingletonResourceScriptableObject<TournamentConfigData>.Instance.CupsData;
            var cups = GameItemContainer.Instance.GetCupsList();

            IList<CupAvailabilityInfo> tempAvailableCups = new List<CupAvailabilityInfo>();

            for (int i = 0; i < tournamentCupsData.Count; i++)
            {
                // Finds the cup whose ItemId matches the config entry's CampaignCupId. First
                // throws if no cup in the container matches.
                Cup cup = cups.First(c => c.ItemId == SingletonResourceScriptableObject<TournamentConfigData>.Instance.CupsData[i].CampaignCupId);

                if (cup == null)
                {
                    return;
                }

                // Difficulties is treated as a set of flags, and each set flag adds its own entry.
                // For example, a cup configured with Easy and Hard adds two entries, in Easy then
                // Hard order.
                if ((tournamentCupsData[i].Difficulties & UserProfile.ETournamentMode.Easy) != 0)
                {
                    tempAvailableCups.Add(new CupAvailabilityInfo(cup, UserProfile.ETournamentMode.Easy));
                }

                if ((tournamentCupsData[i].Difficulties & UserProfile.ETournamentMode.Medium) != 0)
                {
                    tempAvailableCups.Add(new CupAvailabilityInfo(cup, UserProfile.ETournamentMode.Medium));
                }

                if ((tournamentCupsData[i].Difficulties & UserProfile.ETournamentMode.Hard) != 0)
                {
                    tempAvailableCups.Add(new CupAvailabilityInfo(cup, UserProfile.ETournamentMode.Hard));
                }
            }
            AvailableCups = new ReadOnlyCollection<CupAvailabilityInfo>(tempAvailableCups);
        }

        public override EGameMode Mode
        {
            get { return EGameMode.Tournament; }
        }

        public override bool HasRaceCoins
        {
            get { return false; }
        }

        public override string BackToMenuUiState
        {
            get { return "TOURNAMENT"; }
        }

        #region Environment Data For Podium
        public Texture DayTexture {
            get;
            private set;
        }

        public Texture NightTexture {
            get;
            private set;
        }

        public Texture AlphaTexture {
            get;
            private set;
        }

        public AnimationClip EnvironmentAnimation {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Loads rivals and races for the chosen SelectedCup and Difficulty. Both must be set
        /// beforehand. If no config matches, it logs an error and returns, and neither racers nor
        /// races are loaded.
        /// </summary>
        private void InitTournamentData()
        {
            var tournamentData =
                SingletonResourceScriptableObject<TournamentConfigData>.Instance.GetCupData(SelectedCup.ItemId,
                    Difficulty);

            if (tournamentData == null)
            {
                Debug.LogErrorFormat("[TournamentGameModeData::InitTournamentData] Tournament data not found for {0} / {1}", SelectedCup.ItemId, Difficulty);
                return;
            }

            InitRacerData(tournamentData.CarModels, CarModelDataList.Instance.GetAvailableEnemyCars(SelectedCup));
            LoadRaces(tournamentData.Races);
        }

        public override void LoadNextRace()
        {
            // Uses the null enemy list as the "not yet initialised" marker, so the config is
            // loaded only before the first race of the tournament.
            if (_enemyCarModels == null)
            {
                InitTournamentData();
            }
            base.LoadNextRace();
        }

        /// <summary>
        /// The user argument is not used. Every player gets the upgrade set configured for the
        /// current Difficulty.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> GetPlayerCarUpgrades(IInputUser user)
        {
            return SingletonResourceScriptableObject<TournamentConfigData>.Instance.GetUpgradesToInstall(Difficulty);
        }

        public override bool HasUpgradeInstalled(string upgradeId, IInputUser player = null)
        {
            return SingletonResourceScriptableObject<TournamentConfigData>.Instance.GetUpgradesToInstall(Difficulty).Contains(upgradeId);
        }

        protected override void OnAfterLastRaceResults()
        {
            // Orders racers by TieBreakerScore, highest first.
            _racerData.Sort((a, b) => a.TieBreakerScore > b.TieBreakerScore ? -1 : 1);

            // Gives a 1-based position. For example, scores 50, 40 and 30 with the player on 40
            // give a position of 2. If no racer is the player, the position stays 0.
            int pos = 0;
            for (int i = 0; i < _racerData.Count; i++)
            {
                if (_racerData[i].IsPlayer)
                {
                    pos = 1 + i;
                    break;
                }
            }

            // Captures the current track's environment before the podium scene is requested, so
            // the podium properties describe the track just raced.
            StoreEnvironmentData();


            UserProfilePersistence.Instance.UpdateBestPositionInTournament(SelectedCup.ItemId, Difficulty, pos);
            
            LoadingManager.Instance.LoadHorizonScene(HorizonScene.TournamentPodium);
        }

        /// <summary>
        /// During a race the base handling runs. Outside a race, control passes to
        /// MultiRaceEndingManager.
        /// </summary>
        public override void OnAfterResultsShown()
        {
            if (StaticData.IsInRace)
            {
                base.OnAfterResultsShown();
            }
            else
            {
                MultiRaceEndingManager.Instance.Proceed();
            }
        }

        public override bool ShouldResetGameModeAfterBackToMenu
        {
            get { return true; }
        }

        /// <summary>
        /// Copies the environment textures and animation from the first track. If
        /// RRApplication.Instance is null, nothing changes and the properties keep their earlier
        /// values.
        /// </summary>
        private void StoreEnvironmentData() {

            if(RRApplication.Instance == null) {
                return;
            }

            EnvironmentManager manager = RRApplication.Instance.Tracks[0].Environment;
            DayTexture = manager.GetDayTexture();
            NightTexture = manager.GetNightTexture();
            AlphaTexture = manager.GetAlphaTexture();
            EnvironmentAnimation = manager.GetAnimation();
        }
    }
}
