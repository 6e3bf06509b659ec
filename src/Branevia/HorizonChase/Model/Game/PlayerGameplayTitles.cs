/*
 * Chooses one gameplay title per player after a race. Each title gets a factor from the player's
 * event counts or race result, which is multiplied by a configured weight; the highest score wins.
 * Players are processed in index order, and titles already given to earlier players are skipped,
 * so no title is given twice in one pass. PlayerTitles exposes the results as a read-only view, in
 * player order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branevia.HorizonChase.Data;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
public static class PlayerGameplayTitles {
    /// <summary>
    /// Read-only wrapper over _playerTitles, so it shows each rebuild made by ProcessPlayerTitles.
    /// </summary>
    public static ReadOnlyCollection<EGameplayTitle> PlayerTitles;
    
    private static readonly List<EGameplayTitle> _playerTitles;

    static PlayerGameplayTitles() {
        _playerTitles = new List<EGameplayTitle>();
        PlayerTitles = new ReadOnlyCollection<EGameplayTitle>(_playerTitles);
    }

    /// <summary>
    /// Maps a title to the event it counts. Titles returning None get their factor in another way.
    /// </summary>
    private static EGameplayEvent GetEventForTitle(EGameplayTitle title) {
        switch (title) {
            case EGameplayTitle.BlindDriver: return EGameplayEvent.PropCollision;
            case EGameplayTitle.WhichWay: return EGameplayEvent.SignpostCollision;
            case EGameplayTitle.RearEnder: return EGameplayEvent.CarFrontCollision;
            case EGameplayTitle.Pusher: return EGameplayEvent.CarLateralCollision;
            case EGameplayTitle.Greedy: return EGameplayEvent.CoinCollected;
            case EGameplayTitle.Hyperspeed: return EGameplayEvent.Hyperspeed;
            case EGameplayTitle.FailedNitro: return EGameplayEvent.FailedNitro;
            case EGameplayTitle.Cautious: return EGameplayEvent.BrakeUsed;
            case EGameplayTitle.Unfriendly: return EGameplayEvent.CarBackCollision;
            case EGameplayTitle.NitroSaver:
                // Handled in GetEventMaxCount and GetTitleFactor separately
                return EGameplayEvent.None;
            case EGameplayTitle.FuelSaver:
                // Handled in GetTitleFactor separately
                return EGameplayEvent.None;
            case EGameplayTitle.Tourist:
                // Handled in GetEventMaxCount and GetTitleFactor separately
                return EGameplayEvent.None;
            default:
                return EGameplayEvent.None;
        }
    }

    /// <summary>
    /// Gives the denominator for a title's factor, meaning the event count at which the factor
    /// reaches 1.
    /// </summary>
    private static int GetEventMaxCount(EGameplayTitle title, PlayerGameplayData playerData) {
        switch (title) {
            case EGameplayTitle.NitroSaver:
                // Get nitro count from previous upgrades and current race
                CarModel carModel = playerData.PlayerCar.CarModel;
                int numberOfUses = carModel.NitroData.NumberOfUses;
                int raceNitroCount = RRApplication.Instance.RaceNitroCount;
                // Example: a car with 2 nitro uses and a race nitro count of 3 gives a maximum of
                // 5.
                return numberOfUses + raceNitroCount;
            case EGameplayTitle.Greedy:
                return StaticData.Race.NumberOfCoins;
            case EGameplayTitle.Hyperspeed:
                return 1;
            case EGameplayTitle.Tourist:
                return 1;
            default:
                // Other titles need both an event mapping and a config entry, or an
                // ArgumentException is thrown.
                EGameplayEvent eventType = GetEventForTitle(title);
                if (eventType == EGameplayEvent.None) {
                    throw new ArgumentException("[GetEventMaxCount] No eventType for gameplay title " + title);
                }

                GameplayTitlesData.GameplayTitleData titleData
                        = SingletonResourceScriptableObject<GameplayTitlesData>.Instance.GetTitleData(title);

                if (titleData == null) {
                    throw new ArgumentException("[GetEventMaxCount] No eventData for gameplay title " + title);
                }

                return titleData.MaxEventCount;
        }
    }

    /// <summary>
    /// Usually gives a ratio of count to maximum. Example for Greedy: 12 of 20 coins gives 0.6,
    /// which ProcessPlayerTitles multiplies by the title weight.
    /// </summary>
    private static float GetTitleFactor(EGameplayTitle title, PlayerGameplayData playerData) {
        switch (title) {
            case EGameplayTitle.FuelSaver:
                return playerData.RemainingFuelNormalized;
            case EGameplayTitle.Tourist:
                // If user finished last, it gets the best score
                int totalCars = RRApplication.Instance.Game.AllCars.Count;

                // Only 1 or 0: 1 when the player's ending position equals the number of cars,
                // meaning last place.
                return playerData.EndingPosition == totalCars ? 1 : 0;
            default:
                int maxEventCount = GetEventMaxCount(title, playerData);

                if (title == EGameplayTitle.NitroSaver) {
                    // Remaining nitros over the maximum. Example: 2 left of 5 gives 0.4.
                    return ((float)playerData.RemainingNitros) / maxEventCount;
                } else {
                    EGameplayEvent eventType = GetEventForTitle(title);
                    int playerCount = playerData.GameplayMetrics.GetEventCount(eventType);

                    return ((float)playerCount) / maxEventCount;
                }
        }
    }

    public static void ProcessPlayerTitles() {
        _playerTitles.Clear();
        for (int playerId = 0; playerId < StaticData.NumPlayers; ++playerId) {
            // A title must score strictly above zero to be chosen. If none does, None is added for
            // this player.
            float bestScore = 0;
            EGameplayTitle bestTitle = EGameplayTitle.None;

            PlayerGameplayData playerData = StaticData.CurrentRaceData.PlayerData[playerId];

            foreach (EGameplayTitle title in Enum.GetValues(typeof(EGameplayTitle))) {
                if (title == EGameplayTitle.None) {
                    continue;
                }

                // Skips titles already given, so player 0 chooses from all titles.
                if (_playerTitles.Contains(title)) continue;

                float titleFactor = GetTitleFactor(title, playerData);
                float titleWeight = GameplayTitlesData.Instance.GetTitleData(title).Weight;

                float score = titleFactor * titleWeight;

                // Strict comparison means a tie keeps the title that came first in enum order.
                if (score > bestScore) {
                    bestScore = score;
                    bestTitle = title;
                }
            }

            _playerTitles.Add(bestTitle);
        }
    }
}
}
