/*
 * Holds the endurance tuning asset that is loaded as a singleton resource: one entry per
 * difficulty, each listing its car models, the race indexes that award a prize, and groups of
 * candidate races, plus the shared score table and the position limits for qualifying and winning
 * an upgrade. Each group's candidate race ids are resolved lazily from game items and cached. An
 * entry's race count is derived from its groups and also cached, so both caches hold whatever the
 * config and game items contained at first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.Pattern.Singleton;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Branevia.HorizonChase.Model.Game
{
    [CreateAssetMenu]
    public class EnduranceConfigData : SingletonResourceScriptableObject<EnduranceConfigData>
    {
        [Serializable]
        public class EnduranceDataItem
        {
            public string ItemId;
            public UserProfile.EEnduranceMode Difficulty;
            public List<int> RaceIndexesWithPrize;
            public List<string> CarModels;
            public List<EnduranceGroupItem> RaceGroups;
            public int RaceCountFromEachGroup;

            [NonSerialized]
            private int _cachedRaceCount = -1;
            /// <summary>
            /// Sum over groups of the smaller of the group's race count and RaceCountFromEachGroup,
            /// computed once. For example, groups of 4 and 10 races with RaceCountFromEachGroup 6
            /// give 4 + 6 = 10.
            /// </summary>
            public int RaceCount
            {
                get
                {
                    if (_cachedRaceCount < 0)
                    {
                        _cachedRaceCount = 0;
                        foreach (EnduranceGroupItem group in RaceGroups)
                        {
                            _cachedRaceCount += Mathf.Min(group.Races.Count, RaceCountFromEachGroup);
                        }
                    }

                    return _cachedRaceCount;
                }
            }
        }

        [Serializable]
        public class EnduranceGroupItem
        {
            public string CopyRacesFromCup;
            public string CopyRacesFromCity;
            [SerializeField]
            private List<string> _additionalRaces;

            [NonSerialized]
            private List<string> _cachedRaces;

            /// <summary>
            /// Built once and cached: the additional races, then the races of CopyRacesFromCity,
            /// then those of every city in CopyRacesFromCup except ids containing "tutorial".
            /// Duplicates are dropped with the first occurrence kept. Each concatenation builds a
            /// new list, so the serialized _additionalRaces list itself is not extended.
            /// </summary>
            public List<string> Races
            {
                get
                {
                    if (_cachedRaces == null)
                    {
                        List<string> races = _additionalRaces;

                        com.branevia.retroracers.model.item.game.city.City city = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(CopyRacesFromCity);
                        if (city != null)
                        {
                            races = races.Concat(city.RacesIds).ToList();
                        }

                        com.branevia.retroracers.model.item.game.cup.Cup cup = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.cup.Cup>(CopyRacesFromCup);
                        if (cup != null)
                        {
                            foreach (string cityId in cup.CityIds)
                            {
                                if(cityId.Contains("tutorial")) continue;

                                city = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(cityId);
                                if (city != null)
                                {
                                    races = races.Concat(city.RacesIds).ToList();   
                                }
                            }
                        }

                        _cachedRaces = races.Distinct().ToList();
                    }

                    return _cachedRaces;
                }
            }
        }

        public List<EnduranceDataItem> EndurancesData;
        public List<int> ScoreByPosition;
        public int MinPositionToQualify = 5;
        public int MinPositionToWinUpgrade = 3;

        /// <summary>
        /// Returns the first entry whose Difficulty matches, or null when none does.
        /// </summary>
        public EnduranceDataItem GetEnduranceData(UserProfile.EEnduranceMode difficulty)
        {
            for (int i = 0; i < EndurancesData.Count; i++)
            {
                EnduranceDataItem data = EndurancesData[i];
                if (data.Difficulty == difficulty)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps each ItemId tied to its difficulty when the asset is edited; a difficulty named
        /// Hard, for example, gets "endurance_hard".
        /// </summary>
        private void OnValidate()
        {
            for (int i = 0; i < EndurancesData.Count; i++)
            {
                EndurancesData[i].ItemId = $"endurance_{EndurancesData[i].Difficulty.ToString().ToLower()}";
            }
        }
    }
}
