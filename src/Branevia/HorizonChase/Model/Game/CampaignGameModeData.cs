/*
 * Handles campaign-mode results. OnRaceFinished scans the players' results for the best coins,
 * fuel, finishing position and time, and moves disqualified players to the last places. It also
 * records which players tied each best value. OnLateRaceFinished relies on those bests, so it must
 * run after OnRaceFinished: it scores the race against the stored PlayerRace record, updates
 * records and tokens, validates items, commits the profile and sends telemetry.
 * OnAfterResultsShown opens the rewards screen and raises OnAfterResults with the best position.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Branevia.HorizonChase.Data;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.game.city;
using Branevia.HorizonChase.NewUI;

namespace Branevia.HorizonChase.Model.Game
{
    public class CampaignGameModeData : GameModeData
    {
        #region Properties

        /// <summary>
        /// Ids of every player who matched the best value; these lists are cleared and refilled on
        /// each OnRaceFinished.
        /// </summary>
        public readonly List<int> BestCoinsPlayers = new List<int>();
        public readonly List<int> BestFuelPlayers = new List<int>();
        public readonly List<int> BestPositionPlayers = new List<int>();

        public int FinalCoinScore { get; private set; }
        public int FinalFuelScore { get; private set; }
        public int FinalPositionScore { get; private set; }

        public int BestPosition { get; private set; }
        public int BestCoinsCollected { get; private set; }
        public int BestFuelUnitsRemaining { get; private set; }
        /// <summary>
        /// Lowest total time and highest normalised fuel across players, set in OnRaceFinished and
        /// read in OnLateRaceFinished.
        /// </summary>
        private float _bestTime, _bestFuelNormalized;

        public int ScoreDiff { get; private set; }
        public bool HasNewTimeRecord { get; private set; }
        public bool HasImprovedRaceTime { get; private set; }
        public bool HasNewScoreRecord { get; private set; }
        public override EGameMode Mode { get { return EGameMode.Campaign; } }
        public override bool CanHaveGhost { get { return true; } }
        public override int CompletionPercentage
        {
            get
            {
                // The 0.01 nudge before flooring stops float error from losing a point: 0.4999999
                // * 100 = 49.99999, plus 0.01 gives 50.00999, which floors to 50 rather than 49.
                return Mathf.FloorToInt(0.01f + GameCompletionUtils.GetGlobalCompletion() * 100f);
            }
        }

        public string LastCarUnlockedId { get; private set; }

        /// <summary>
        /// Set when a run beats the stored score, and stays true until CleanHighScoreFlag is
        /// called.
        /// </summary>
        private bool _hasNewHighScore;
        #endregion

        #region Events

        /// <summary>
        /// Static, so subscribers are shared by every instance; it is raised with the best
        /// position, 0 and true.
        /// </summary>
        public static Action<int, int, bool> OnAfterResults;

        #endregion

        public override void OnRaceFinished()
        {
            BestCoinsCollected = 0;
            BestFuelUnitsRemaining = 0;
            // Starting values that any real result replaces: lower wins for time and position,
            // higher wins for coins and fuel.
            _bestTime = 999999f;
            _bestFuelNormalized = 0;
            BestPosition = 999;

            IList<PlayerGameplayData> disqualifieds = new List<PlayerGameplayData>();
            foreach (PlayerGameplayData p in StaticData.CurrentRaceData.PlayerData)
            {
                BestCoinsCollected = Mathf.Max(BestCoinsCollected, p.CollectedCoins);
                BestFuelUnitsRemaining = Mathf.Max(BestFuelUnitsRemaining, p.RemainingFuelUnits);
                // An EndingPosition of 0 means not finished, so such players never set the best;
                // if nobody finished, BestPosition stays 999.
                if (p.EndingPosition != 0)
                {
                    BestPosition = Mathf.Min(BestPosition, p.EndingPosition);
                }

                _bestTime = Mathf.Min(_bestTime, p.TotalTime);
                _bestFuelNormalized = Mathf.Max(_bestFuelNormalized, p.RemainingFuelNormalized);

                if (p.Disqualified)
                {
                    disqualifieds.Add(p);
                }
            }

            //We have to order the DQs by their max distance travelled
            disqualifieds = disqualifieds.OrderByDescending(p => p.RacePosition).ToList();

            int numberOfCars = StaticData.CurrentRaceData.EnemyData == null ? 0 : StaticData.CurrentRaceData.EnemyData.Count;
            // Zero-based last slot: with 7 enemies and 1 player it is 7, so the disqualified
            // player with the highest current position gets 7, the next one 6, and so on.
            int lastPosition = numberOfCars + StaticData.NumPlayers - 1;
            foreach (PlayerGameplayData p in disqualifieds)
            {
                p.BaseCar.RacePosition = lastPosition;
                lastPosition--;
            }

            BestCoinsPlayers.Clear();
            BestFuelPlayers.Clear();
            BestPositionPlayers.Clear();

            // Ties are all kept, so each list may hold several ids; with BestPosition left at 999
            // the position list stays empty.
            foreach (PlayerGameplayData p in StaticData.CurrentRaceData.PlayerData)
            {
                if (p.CollectedCoins == BestCoinsCollected)
                {
                    BestCoinsPlayers.Add(p.PlayerId);
                }

                if (p.RemainingFuelUnits == BestFuelUnitsRemaining)
                {
                    BestFuelPlayers.Add(p.PlayerId);
                }

                if (p.EndingPosition == BestPosition)
                {
                    BestPositionPlayers.Add(p.PlayerId);
                }
            }
        }

        //Important fields are updated here
        public override void OnLateRaceFinished()
        {
            PlayerRace prevRace;
            // Without a stored record for this race, nothing is scored, saved or sent.
            if (!GetPlayerRace(StaticData.Race, out prevRace))
            {
                Debug.LogError("[CampaignGameModeData::OnRaceFinished] PlayerRace is null");
                return;
            }

            City currentCity = GameItemContainer.Instance.GetGameItem<City>(StaticData.Race.CityId);
            // Coins and fuel count toward the score only in non-bonus cities whose cup id does not
            // contain "ev_"; elsewhere only position tokens score.
            bool isProScore = !currentCity.IsBonus && !currentCity.CupId.Contains("ev_");

            FinalCoinScore = BestCoinsCollected;
            FinalFuelScore = BestFuelUnitsRemaining;
            // Position tokens are derived from the best finishing position for this race item.
            FinalPositionScore = PlayerItemValidator.GetTokensCollected(prevRace.BaseGameItemId, BestPosition);

            int newScore = 0;
            if (isProScore)
            {
                newScore += BestCoinsCollected;
                newScore += BestFuelUnitsRemaining;
            }

            newScore += FinalPositionScore;

            // The stored score always sums all three parts, even when the new score leaves out
            // coins and fuel.
            int oldScore = prevRace.CoinsCollected + prevRace.TokensCollected + prevRace.FuelRemaining;
            // Example: a stored 10 coins + 3 tokens + 5 fuel makes 18; a new pro score of 12 + 4 +
            // 5 makes 21, so ScoreDiff is 3 and 3 tokens are granted below.
            ScoreDiff = newScore - oldScore;

            // Saved before the record may be overwritten further down.
            StaticData.PlayerRacePreviousScore.Coins = prevRace.CoinsCollected;
            StaticData.PlayerRacePreviousScore.Fuel = prevRace.FuelRemaining;
            StaticData.PlayerRacePreviousScore.Tokens = prevRace.TokensCollected;

            // A stored best position of 0 or less counts as unset and is always replaced.
            if (prevRace.BestPosition <= 0 || prevRace.BestPosition > BestPosition)
            {
                prevRace.BestPosition = BestPosition;
            }

            HasNewTimeRecord = false;
            HasImprovedRaceTime = false;
            // A stored time under 0.01 counts as unset: the first recorded time sets a new record
            // but does not count as an improvement.
            if (prevRace.BestTime < 0.01 || _bestTime < prevRace.BestTime)
            {
                HasNewTimeRecord = true;

                if (prevRace.BestTime > 0.01)
                {
                    HasImprovedRaceTime = true;
                }
                prevRace.BestTime = _bestTime;
            }
            UserProfilePersistence.Instance.RegisterRaceFinishedTime(_bestTime, false);

            // Only the gain is granted as tokens. The whole stored breakdown is then replaced, so
            // a run that is better overall but worse in one part overwrites that part.
            if (ScoreDiff > 0)
            {
                UserProfilePersistence.Instance.IncreaseNumberOfTokens(ScoreDiff);
                prevRace.FuelRemaining = BestFuelUnitsRemaining;
                prevRace.CoinsCollected = BestCoinsCollected;
                prevRace.TokensCollected = FinalPositionScore;
                _hasNewHighScore = true;
            }

            PlayerItemValidator.Validate(false);
            PlayerItemValidator.ValidateProScore(StaticData.Race, FinalPositionScore, BestCoinsCollected);

            Debug.Log("[GameModeData] Updating Congratulations <b>" + StaticData.Race.CupId + "</b>");
            UserProfilePersistence.Instance.UpdateCongratulations(StaticData.Race.CupId);

            LastCarUnlockedId = UserProfilePersistence.Instance.LastCarUnlockedId;

            // A pending unlock of the car with id "cruiser" is cleared both here and in the
            // profile, so it is not reported.
            if (LastCarUnlockedId != null && LastCarUnlockedId.Equals("cruiser", StringComparison.InvariantCultureIgnoreCase))
            {
                UserProfilePersistence.Instance.LastCarUnlockedId = null;
                LastCarUnlockedId = null;
            }

            UserProfilePersistence.Instance.SetHasFinishedFirstRace(true);
            // Called after every profile change above, so they are persisted together.
            UserProfilePersistence.Instance.CommitProfile();

            // The coin ratio falls back to 0 when the race has no coins, which avoids dividing by
            // zero.
            RaceResultsData data = new RaceResultsData
            {
                CollectedCoinsRatio = StaticData.Race.NumberOfCoins > 0 ? BestCoinsCollected / (float)StaticData.Race.NumberOfCoins : 0,
                RemainingFuelRatio = _bestFuelNormalized,
                PlayerPosition = BestPosition,
                RaceTime = _bestTime,
                RaceTimesPlayed = prevRace.TimesRaced,
                UpgradesUsed = RRApplication.Instance.Upgrades.GetActiveUpgradesMask(0)
            };
            TelemetryManager.DispatchRaceCompleted(data);
            // The race and car ids are cleared only after the completion event has been
            // dispatched.
            TelemetryManager.Instance.CurrentRaceId = null;
            TelemetryManager.Instance.CurrentCarId = null;
        }

        public bool HasNewHighScore()
        {
            return _hasNewHighScore;
        }

        public void CleanHighScoreFlag()
        {
            _hasNewHighScore = false;
        }


        #region GameModeData Implementation
        /// <summary>
        /// Opens the rewards screen before notifying the static listeners.
        /// </summary>
        public override void OnAfterResultsShown()
        {
            UIStateManager.ShowRewards();

            if (OnAfterResults != null)
            {
                OnAfterResults(BestPosition, 0, true);
            }
        }

        #endregion
    }
}
