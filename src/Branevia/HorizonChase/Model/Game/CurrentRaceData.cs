/*
 * Holds the player and enemy result lists for the current race and builds the final standings,
 * caching them in RaceStandings. Enemies are sorted by total time, and players who are not
 * disqualified are inserted at their ending positions. Every entry then gets its index-based
 * finishing position, and multi-race modes assign a score by position. Disqualified players are
 * appended last.
 */
using UnityEngine;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using System.Linq;
using com.branevia.retroracers.model.item.game.city;
using Branevia.Pattern.Singleton;

namespace Branevia.HorizonChase.Model.Game
{
    public class CurrentRaceData
    {
        public List<PlayerGameplayData> PlayerData;
        public List<BaseCarGameplayData> EnemyData;
        public List<BaseCarGameplayData> RaceStandings;

        public PlayerCar BestPlayer { get; set; }
        public PlayerCar WorstPlayer { get; set; }

        public List<BaseCarGameplayData> CalculateRaceStandings()
        {
            // Built only while RaceStandings is null; later calls return the cached list
            // unchanged.
            if (RaceStandings == null)
            {
                RaceStandings = new List<BaseCarGameplayData>();

                if (EnemyData != null)
                {
                    foreach (var ai in EnemyData)
                    {
                        RaceStandings.Add(ai);
                    }
                }

                RaceStandings.Sort(delegate (BaseCarGameplayData x, BaseCarGameplayData y)
                {
                    // The comparer never returns 0, so cars with equal times end up in no fixed
                    // order.
                    return x.TotalTime < y.TotalTime ? -1 : 1;
                });

                int numEnemies = EnemyData == null ? 0 : EnemyData.Count;
                // Positions are walked in ascending order so each insert lands in its own slot.
                // For enemies A and B and a player who ended 2nd, the player goes in at index 1,
                // giving A, player, B. A non-disqualified player with EndingPosition 0 matches no
                // slot and is not added.
                for (int i = 0; i < PlayerData.Count + numEnemies; ++i)
                {
                    int posForCar = i + 1;
                    foreach (var player in PlayerData)
                    {
                        if (!player.Disqualified)
                        {
                            if (posForCar == player.EndingPosition)
                            {
                                RaceStandings.Insert(i, player);
                            }
                        }
                    }
                }

                for (int i = 0; i < RaceStandings.Count; ++i)
                {
                    // Rewrites every EndingPosition as its 1-based index, so the final places run
                    // 1, 2, 3 with no gaps.
                    RaceStandings[i].RaceFinished(i + 1);
                }

                //We hack the score in the Tournament and Endurance Mode
                if (StaticData.GameModeData is MultiRaceGameModeData)
                {
                    for (int i = 0; i < RaceStandings.Count; ++i)
                    {
                        int score = 0;
                        switch (StaticData.SelectedGameMode)
                        {
                            case EGameMode.Tournament:
                                // ScoreByPosition is indexed by the 1-based ending position just
                                // assigned.
                                score = SingletonResourceScriptableObject<TournamentConfigData>.Instance.ScoreByPosition[RaceStandings[i].EndingPosition];
                                break;
                            case EGameMode.Endurance:
                                score = SingletonResourceScriptableObject<EnduranceConfigData>.Instance.ScoreByPosition[RaceStandings[i].EndingPosition];
                                break;
                        }

                        // Writes the same score as both this race's and last race's winnings; any
                        // mode other than these two gives 0.
                        RaceStandings[i].RacerData.ScoreWonThisRace = RaceStandings[i].RacerData.ScoreWonLastRace = score;
                    }
                }

                // Appended after positions and scores are assigned, so RaceFinished is not called
                // for these entries here; those who travelled farthest come first.
                IOrderedEnumerable<BaseCarGameplayData> disqualifieds = PlayerData.
                                                                                    Where(playerData => playerData.Disqualified).
                                                                                    Cast<BaseCarGameplayData>().
                                                                                    OrderByDescending(x => x.BaseCar.Evaluator.TravelledPercentage);
                RaceStandings.AddRange(disqualifieds);
            }

            return RaceStandings;
        }
    }
}
