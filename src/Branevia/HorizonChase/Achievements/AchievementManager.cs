/*
 * Tracks player progress toward achievements by listening to game, UI and view-model events, then
 * sending stat updates and unlocks to an achievement platform. One instance is created through
 * CreateInstance. Its constructor subscribes to loading exits and, after a short delay, to
 * view-state changes. Whenever loading ends inside a race, per-race handlers are attached to the
 * current game and its player cars. Campaign, reward and ending handlers are attached only on the
 * first such load. Handlers that receive a PlayerCar report to that car's user, while the rest
 * report to every player known to the input handler, usually sending a progress stat before
 * checking the unlock threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Util;
using Branevia.UI.MVVM;
using com.branevia.retroracers.model.item.game.cup;
using Branevia.HorizonChase.Achievements.Platform;
using Branevia.HorizonChase.Achievements.Model;
using Branevia.UI.Base;

namespace Branevia.HorizonChase.Achievements
{
    public class AchievementManager
    {
        /// <summary>
        /// Static, so it outlives any instance; it keeps the handlers in the guarded block from
        /// being added again on later loads, which would make each of them run once per extra
        /// subscription.
        /// </summary>
        private static bool _assignOnce = false;

        /// <summary>
        /// Thresholds read by the validate methods below: token count, displayed speed, consecutive
        /// wins, kilometres, winning margin in the units of EstimatedTotalTime, and the gold or
        /// upgrade counts each unlock needs.
        /// </summary>
        public const int _achievementLotsOfScoreValue = 12000;
        public const float _achievementReachSpeedKph = 370f;
        public const int _achievementReachFirstAmount = 20;
        public const float _achievementTotalKmDriven = 800f;
        public const float _achievementWinBySmallDifference = 0.1f;
        public const int _tournamentEasyAmount = 4;
        public const int _tournamentMediumAmount = 8;
        public const int _tournamentHardAmount = 12;
        public const int _totalNumberOfRaces = 109;
        /// <summary>
        /// Ticks skipped between distance updates: the counter runs from 0 to 10, so
        /// ValidateRunLotsOfMiles does its work on every eleventh call.
        /// </summary>
        public const int LotsOfMilesThrottle = 10;
        public const int _totalWorldTourCompletion = 100;
        public const int _campaignUpgradesCount = 12;
        /// <summary>
        /// Shared by every player car's per-second tick, so with two cars both cars' calls advance
        /// the same count.
        /// </summary>
        private int _lotsOfMilesCounter = 0;

        /// <summary>
        /// Stays null until CreateInstance runs; the validate handlers rely on this instance's
        /// private platform field.
        /// </summary>
        public static AchievementManager Instance { get; private set; }

        /// <summary>
        /// Calling this again leaves the existing instance and its subscriptions untouched.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new AchievementManager();
            }
        }

        /// <summary>
        /// Every unlock and stat update in this class goes through this object.
        /// </summary>
        private readonly IAchievementPlatform _platform;

        private AchievementManager()
        {
            // The platform is fixed at construction; GetCurrentPlatform hands the same object to
            // other code.
            _platform = new SteamAchievementPlatform();

            LoadingManager.Instance.OnLoadingExit += OnLoadingExit;
            // The UIManager subscriptions are made one second later through EventProxy instead of
            // in the constructor.
            EventProxy.InvokeLater(1f, () =>
            {
                UIManager.Instance.OnAfterViewStateChange += ValidateTrophiesOnEnduranceStart;
                UIManager.Instance.OnAfterViewStateChange += ValidateTrophiesOnTournamentStart;
            }, false);
        }

        /// <summary>
        /// Read fresh on every access, so checks see the profile that is current at that moment.
        /// </summary>
        private UserProfile _mainProfile
        {
            get { return UserProfilePersistence.Instance.UserProfile; }
        }

        /// <summary>
        /// Does nothing outside a race. Inside a race, the game and car subscriptions below are
        /// made on every such load, while the guarded block runs only once.
        /// </summary>
        private void OnLoadingExit()
        {
            if (StaticData.IsInRace)
            {
                //init listeners
                RRApplication.Instance.Game.OnRaceFinished += ValidateFinishModeRace;
                // On race finish, the handlers run in subscription order: mode first-race, ghost,
                // fuel win, clean win, win streak, then cars driven.
                RRApplication.Instance.Game.OnRaceFinished += ValidateBeatGhost;

                RRApplication.Instance.Game.OnPlayerLoseNoFuel += ValidateOutOfFuelLoseRace;
                RRApplication.Instance.Game.OnRaceFinished += ValidateOutOfFuelWinRace;
                RRApplication.Instance.Game.OnRaceFinished += ValidateWinRaceWithoutColliding;
                RRApplication.Instance.Game.OnRaceFinished += ValidateWinLotsOfConsecutiveRaces;
                RRApplication.Instance.Game.OnRaceFinished += ValidateDriveAllCars;
                // Each player car gets the speed and distance checks on its per-second tick, plus
                // the close-finish check when its game ends.
                foreach (var car in RRApplication.Instance.Game.PlayerCars)
                {
                    car.OnEverySecond += ValidateGetReallyFast;
                    car.OnEverySecond += ValidateRunLotsOfMiles;
                    car.OnAfterGameEnd += ValidateWinBySmallDifference;
                }

                //initial setup -- assigns only on first level/race loading
                if (!_assignOnce)
                {
                    // ValidateCompleteCup is subscribed here and again to the score animation end,
                    // so one cup result can report its progress twice.
                    CampaignGameModeData.OnAfterResults += ValidateCompleteCup;
                    CampaignGameModeData.OnAfterResults += ValidateGolds;
                    CampaignGameModeData.OnAfterResults += ValidateSupers;
                    SingletonViewModel<RewardsNewCarViewModel>.Instance.OnUnlockedCar += ValidateUnlockCar;
                    SingletonViewModel<RewardsScoreTotalViewModel>.Instance.OnEndedAnimation += ValidateCompleteCup;
                    CampaignEndingManager.OnCampaignEndingStarted += ValidateFinishWorldTour;

                    MultiRaceEndingManager.OnTournamentEndingStarted += ValidateFinishAllTournamentsGold;
                    MultiRaceEndingManager.OnEnduranceEndingStarted += ValidateFinishAllEndurancesGold;

                    SingletonViewModel<RewardsSelectUpgradeBaseViewModel>.Instance.OnInstalledUpgrade += ValidateInstallOneUpgrade;
                    SingletonViewModel<RewardsSelectUpgradeBaseViewModel>.Instance.OnInstalledUpgrade += ValidateInstallAllUpgrades;

                    SingletonViewModel<RewardsScoreTotalViewModel>.Instance.OnEndedAnimation += ValidateGetLotsOfScore;

                    _assignOnce = true;
                }
            }
        }

        /// <summary>
        /// Unlocks for every player from the input handler, not only the one whose action triggered
        /// the check.
        /// </summary>
        private void UnlockForAllUsers(EAchievementId achievement)
        {
            foreach (var player in InputHandler.Instance.Players)
            {
                _platform.Unlock(player.User, achievement);
            }
        }


        /// <summary>
        /// The int overload serves counts such as golds, tokens and upgrades.
        /// </summary>
        private void UpdateForAllUsers(EAchievementId achievementId, int value)
        {
            foreach (var player in InputHandler.Instance.Players)
            {
                _platform.UpdateStat(player.User, achievementId, value);
            }
        }

        /// <summary>
        /// The float overload is the one ValidateCompleteCup reaches, because its completion value
        /// times 100 is a float.
        /// </summary>
        private void UpdateForAllUsers(EAchievementId achievementId, float value)
        {
            foreach (var player in InputHandler.Instance.Players)
            {
                _platform.UpdateStat(player.User, achievementId, value);
            }
        }

        /// <summary>
        /// Only campaign, tournament and endurance races unlock anything; any other mode falls
        /// through with no action.
        /// </summary>
        private void ValidateFinishModeRace(PlayerCar playerCar)
        {
            switch (StaticData.GameModeData.Mode)
            {
                case EGameMode.Campaign:
                    _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.FirstRaceWorldTour);
                    break;
                case EGameMode.Tournament:
                    _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.FirstRaceTournament);
                    break;
                case EGameMode.Endurance:
                    _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.FirstRaceEndurance);
                    break;
            }
        }

        /// <summary>
        /// Car ids that count toward DriveAllCars. Driven ids missing from this list are ignored,
        /// and the unlock needs at least as many matches as the list holds (31).
        /// </summary>
        public static List<string> _carsConsideredForDriveAllCarsAchievement = new List<string>
        {
            "cruiser",
            "infinity",
            "bliss",
            "legend",
            "senna",
            "dynamite",
            "ghost",
            "dustdriver",
            "loveride",
            "westbound",
            "trueno",
            "kombi",
            "fancy_grey",
            "crimson_chief",
            "madbot",
            "haze",
            "zeus",
            "macchina",
            "royal",
            "twilight",
            "fury",
            "mini",
            "eclipse",
            "elite275",
            "mgtc",
            "tesla",
            "batmobile",
            "beetle",
            "explorer",
            "police",
            "special",
        };

        private void ValidateBeatGhost(PlayerCar playerCar)
        {
            // The player must be strictly faster than the recorded replay; an equal total time
            // does not unlock.
            if (StaticData.GhostEnabled && StaticData.HasReplayData && playerCar.PlayerGameplayData.TotalTime < StaticData.ReplayMetadata.TotalTime)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.BeatGhost);
            }
        }

        /// <summary>
        /// Acts only on super results. The cup comes from the race's CupId, but the completion
        /// percentage is read for StaticData.LastSelectedCup.
        /// </summary>
        private void ValidateCompleteCup(int position, int scoreGained, bool isSuper)
        {
            if (!isSuper)
            {
                return;
            }
            Cup cupFinished = GameItemContainer.Instance.GetCupsList().FirstOrDefault(c => c.ItemId == StaticData.Race.CupId);
            // No cup with a matching id means nothing is reported.
            if (cupFinished == null)
            {
                return;
            }

            // For example, a completion of 0.75 sends a stat of 75 and returns, while 1.0 sends
            // 100 and then unlocks.
            float totalCompletion = GameCompletionUtils.GetCupCompletionPercentage(StaticData.LastSelectedCup);
            var completionCondition = totalCompletion >= 1f;
            UpdateForAllUsers(cupFinished.AchievementId, totalCompletion * 100);
            if (!completionCondition)
            {
                return;
            }
            UnlockForAllUsers(cupFinished.AchievementId);
        }

        private void ValidateUnlockCar()
        {
            UnlockForAllUsers(EAchievementId.UnlockCar);
        }

        /// <summary>
        /// Each ending tier also unlocks the tiers below it: Easy unlocks one achievement, Medium
        /// two, and Hard all three.
        /// </summary>
        private void ValidateFinishWorldTour(CampaignEndingManager.EndingType endingType)
        {
            switch (endingType)
            {
                case CampaignEndingManager.EndingType.Easy:
                    UnlockForAllUsers(EAchievementId.FinishWorldTour);
                    break;
                case CampaignEndingManager.EndingType.Medium:
                    UnlockForAllUsers(EAchievementId.FinishWorldTour);
                    UnlockForAllUsers(EAchievementId.FinishWorldTourAllGold);
                    break;
                case CampaignEndingManager.EndingType.Hard:
                    UnlockForAllUsers(EAchievementId.FinishWorldTour);
                    UnlockForAllUsers(EAchievementId.FinishWorldTourAllGold);
                    UnlockForAllUsers(EAchievementId.FinishWorldTourAllSuper);
                    break;
            }
        }

        /// <summary>
        /// Maps the tournament achievement to the gold count it needs; an unlisted id is logged and
        /// returns before any stat is sent.
        /// </summary>
        private void CheckAllGoldTournament(UserProfile.ETournamentMode mode, EAchievementId achievement)
        {
            int amount = 0;
            switch (achievement)
            {
                case EAchievementId.FinishAllTournamentsGoldEasy:
                    amount = _tournamentEasyAmount;
                    break;
                case EAchievementId.FinishAllTournamentsGoldMedium:
                    amount = _tournamentMediumAmount;
                    break;
                case EAchievementId.FinishAllTournamentsGoldHard:
                    amount = _tournamentHardAmount;
                    break;
                default:
                    Debug.Log($"Achievement not listed for CheckAllGoldTournament [{achievement}]");
                    return;
            }
            var golds = UserProfilePersistence.Instance.GetNumberOfGoldInTournament(mode);
            UpdateForAllUsers(achievement, golds);
            // The test is equality, so for Medium the unlock fires only when the gold count is
            // exactly 8.
            if (amount == golds)
            {
                UnlockForAllUsers(achievement);
            }
        }

        /// <summary>
        /// On a switch to the "TOURNAMENT" view it waits half a second, then reads the chosen
        /// difficulty. A null difficulty skips the check, and position 1 is passed so the check is
        /// not filtered out.
        /// </summary>
        private void ValidateTrophiesOnTournamentStart(string from, string to, int layer, object context)
        {
            if (to == "TOURNAMENT")
            {
                EventProxy.InvokeLater(0.5f, () =>
                {
                    var tournamentMode = SingletonViewModel<TournamentRacesViewModel>.Instance.GetDifficulty();
                    if (tournamentMode != null)
                    {
                        ValidateFinishAllTournamentsGold((UserProfile.ETournamentMode)tournamentMode, 1);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Positions other than 1 return at once; a mode outside the three cases keeps the Easy
        /// achievement.
        /// </summary>
        private void ValidateFinishAllTournamentsGold(UserProfile.ETournamentMode mode, int position)
        {
            if (position != 1)
            {
                return;
            }

            EAchievementId achievement = EAchievementId.FinishAllTournamentsGoldEasy;
            switch (mode)
            {
                case UserProfile.ETournamentMode.Easy:
                    achievement = EAchievementId.FinishAllTournamentsGoldEasy;
                    break;
                case UserProfile.ETournamentMode.Medium:
                    achievement = EAchievementId.FinishAllTournamentsGoldMedium;
                    break;
                case UserProfile.ETournamentMode.Hard:
                    achievement = EAchievementId.FinishAllTournamentsGoldHard;
                break;
            }
            CheckAllGoldTournament(mode, achievement);
        }

        /// <summary>
        /// Works like the tournament variant, but for the "ENDURANCE" view and with a one-second
        /// delay.
        /// </summary>
        private void ValidateTrophiesOnEnduranceStart(string from, string to, int layer, object context)
        {
            if (to == "ENDURANCE")
            {
                EventProxy.InvokeLater(1f, () =>
                {
                    var enduranceMode = SingletonViewModel<EnduranceRacesViewModel>.Instance.GetDifficulty();
                    if (enduranceMode != null)
                    {
                        ValidateFinishAllEndurancesGold((UserProfile.EEnduranceMode)enduranceMode, 1);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Races12, Races36 and RacesAll map to the easy, medium and hard endurance achievements.
        /// No progress stat is sent here; the profile decides the unlock.
        /// </summary>
        private void ValidateFinishAllEndurancesGold(UserProfile.EEnduranceMode mode, int position)
        {
            if (position != 1)
            {
                return;
            }
            switch (mode)
            {
                case UserProfile.EEnduranceMode.Races12:
                    if (UserProfilePersistence.Instance.HasAllGoldInEnduranceEasy())
                    {
                        UnlockForAllUsers(EAchievementId.FinishEnduranceGoldEasy);
                    }
                    break;
                case UserProfile.EEnduranceMode.Races36:
                    if (UserProfilePersistence.Instance.HasAllGoldInEnduranceMedium())
                    {
                        UnlockForAllUsers(EAchievementId.FinishEnduranceGoldMedium);
                    }
                    break;
                case UserProfile.EEnduranceMode.RacesAll:
                    if (UserProfilePersistence.Instance.HasAllGoldInEnduranceHard())
                    {
                        UnlockForAllUsers(EAchievementId.FinishEnduranceGoldHard);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs only when some score was gained, but it measures the profile's total tokens, not
        /// scoreGained: 11999 tokens sends the stat and returns, while 12000 unlocks.
        /// </summary>
        private void ValidateGetLotsOfScore(int position, int scoreGained, bool isSuper)
        {
            if (scoreGained <= 0)
            {
                return;
            }
            UpdateForAllUsers(EAchievementId.GetLotsOfScore, _mainProfile.NumberOfTokens);
            if (_mainProfile.NumberOfTokens < _achievementLotsOfScoreValue)
            {
                return;
            }
            UnlockForAllUsers(EAchievementId.GetLotsOfScore);
        }

        private void ValidateInstallOneUpgrade()
        {
            UnlockForAllUsers(EAchievementId.InstallOneUpgrade);
        }

        /// <summary>
        /// Sends the installed upgrade count first; with 11 upgrades it stops there, and 12 or more
        /// unlocks.
        /// </summary>
        private void ValidateInstallAllUpgrades()
        {
            UpdateForAllUsers(EAchievementId.InstallAllUpgrades, _mainProfile.Upgrades.Count);
            if (_mainProfile.Upgrades.Count < _campaignUpgradesCount)
            {
                return;
            }
            UnlockForAllUsers(EAchievementId.InstallAllUpgrades);
        }

        /// <summary>
        /// Any loss from running out of fuel unlocks this achievement immediately, with no other
        /// condition.
        /// </summary>
        private void ValidateOutOfFuelLoseRace(PlayerCar playerCar)
        {
            _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.OutOfFuelLoseRace);
        }

        private void ValidateOutOfFuelWinRace(PlayerCar playerCar)
        {
            // A race position of 0 or less is treated as a win here, as in the other win checks.
            if (playerCar.RacePosition <= 0 && playerCar.RanOutOfFuelDuringRace)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.OutOfFuelWinRace);
            }
        }

        private void ValidateWinRaceWithoutColliding(PlayerCar playerCar)
        {
            if (playerCar.RacePosition <= 0 && !playerCar.CollidedThisRace)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.WinRaceWithoutColliding);
            }
        }

        /// <summary>
        /// The stored kilometres plus the current race's share are compared with 800, and the stat
        /// is sent truncated to an int.
        /// </summary>
        private void ValidateRunLotsOfMiles(PlayerCar playerCar)
        {
            if (_lotsOfMilesCounter < LotsOfMilesThrottle)
            {
                _lotsOfMilesCounter++;
                return;
            }
            _lotsOfMilesCounter = 0;

            // Lerp clamps its factor to the range 0 to 1. For example, with RaceDistance 5000, 3
            // laps and TravelledPercentage 1.5, the factor is 0.5, giving 2500, which becomes 2.5
            // after the 0.001 scale.
            var distanceCurrentLap = Mathf.Lerp(0, StaticData.Race.RaceDistance, playerCar.Evaluator.TravelledPercentage / StaticData.Race.NumberOfLaps);
            var distanceCurrentRace = distanceCurrentLap * 0.001f;
            var kmDriven = UserProfilePersistence.Instance.GetKmDriven(playerCar.PlayerGameplayData.User) + distanceCurrentRace;

            _platform.UpdateStat(playerCar.PlayerGameplayData.User, EAchievementId.RunLotsOfMiles, (int)kmDriven);
            if (kmDriven >= _achievementTotalKmDriven)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.RunLotsOfMiles);
            }
        }

        private void ValidateWinLotsOfConsecutiveRaces(PlayerCar playerCar)
        {
            // Uses the streak stored in the profile; a streak of 20 or more unlocks.
            var consecutiveFirstPlace = UserProfilePersistence.Instance.GetConsecutiveFirstPlace(playerCar.PlayerGameplayData.User);
            _platform.UpdateStat(playerCar.PlayerGameplayData.User, EAchievementId.WinLotsOfConsecutiveRaces, consecutiveFirstPlace);
            if (consecutiveFirstPlace >= _achievementReachFirstAmount)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.WinLotsOfConsecutiveRaces);
            }
        }

        private void ValidateGetReallyFast(PlayerCar playerCar)
        {
            // The raw speed is scaled by the configured factor before the comparison, so the 370
            // threshold applies to the scaled value.
            if (playerCar.CurrentSpeedKPH * RRApplication.Instance.Configuration.SpeedMaskingFactor >= _achievementReachSpeedKph)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.GetReallyFast);
            }
        }

        private void ValidateWinBySmallDifference(PlayerCar playerCar)
        {
            // Needs a first-place player and at least two cars, so that index 1 exists.
            if (playerCar.RacePosition > 0 || RRApplication.Instance.Game.AllCars.Count <= 1)
            {
                return;
            }

            // The car at index 1 in AllCars is taken as the runner-up. A gap under 0.1 unlocks,
            // and a negative gap also passes.
            float secondCarTime = RRApplication.Instance.Game.AllCars[1].EstimatedTotalTime;
            float playerTime = playerCar.EstimatedTotalTime;
            if (secondCarTime - playerTime < _achievementWinBySmallDifference)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.WinBySmallDifference);
            }
        }

        private void ValidateDriveAllCars(PlayerCar playerCar)
        {
            // A null driven list stops the check; the list is fetched again on the next line.
            if (UserProfilePersistence.Instance.GetCarsDriven(playerCar.PlayerGameplayData.User) == null)
            {
                return;
            }
            // Counts each driven id that appears in the considered list, so the stat is the number
            // of matches.
            var carsDriven = UserProfilePersistence.Instance.GetCarsDriven(playerCar.PlayerGameplayData.User).Count(carId => _carsConsideredForDriveAllCarsAchievement.Contains(carId));

            _platform.UpdateStat(playerCar.PlayerGameplayData.User, EAchievementId.DriveAllCars, carsDriven);
            var totalCount = _carsConsideredForDriveAllCarsAchievement.Count;
            if (carsDriven >= totalCount)
            {
                _platform.Unlock(playerCar.PlayerGameplayData.User, EAchievementId.DriveAllCars);
            }
        }
        
        /// <summary>
        /// Runs on every campaign result, whatever isSuper is. The stat is the global completion
        /// times 100, while the unlock compares the unscaled value with _totalWorldTourCompletion.
        /// </summary>
        private void ValidateSupers(int position, int scoreGained, bool isSuper)
        {
            var currentGlobalCompletion = GameCompletionUtils.GetGlobalCompletion();
            UpdateForAllUsers(EAchievementId.FinishWorldTourAllSuper, (int)(currentGlobalCompletion * 100));
            if (currentGlobalCompletion >= _totalWorldTourCompletion)
            {
                UnlockForAllUsers(EAchievementId.FinishWorldTourAllSuper);
            }
        }

        /// <summary>
        /// Sends the global gold count, and unlocks once it reaches 109.
        /// </summary>
        private void ValidateGolds(int position, int scoreGained, bool isSuper)
        {
            var numOfGolds = GameCompletionUtils.GetGlobalNumberOfGold();
            UpdateForAllUsers(EAchievementId.FinishWorldTourAllGold, numOfGolds);
            if (numOfGolds >= _totalNumberOfRaces)
            {
                UnlockForAllUsers(EAchievementId.FinishWorldTourAllGold);
            }
        }

        /// <summary>
        /// Returns the same platform object this manager uses for all its reports.
        /// </summary>
        public IAchievementPlatform GetCurrentPlatform()
        {
            return _platform;
        }
    }
}
