/*
 * Serializable cup definition: cost, city ids, achievement and prize car. It can derive a
 * zero-based cup index from its id and find a race by its server replay index by walking its
 * cities.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using Branevia.HorizonChase.Achievements.Model;

namespace com.branevia.retroracers.model.item.game.cup
{
    [Serializable]
    public class Cup : GameItem
    {
        public int TokenCost;

        public List<string> CityIds;

        public EAchievementId AchievementId;

        public string PrizeCar;

        [Header("SERVER CONFIG DATA - NEVER CHANGE THIS")]
        [Header("UNLESS YOU'RE REALLY SURE WHAT YOU'RE DOING")]
        [ReadOnly]
        public int TusSlotIndex;

        /// <summary>
        /// -1 means "not computed yet". Any value of 0 or more is returned as cached.
        /// </summary>
        private int _cachedCupIndex = -1;
        public int CupIndex
        {
            get
            {
                if (_cachedCupIndex < 0)
                {
                    // ItemId must begin with two digits, or int.Parse or Substring throws. For
                    // example, an id beginning "03" gives index 2.
                    _cachedCupIndex = int.Parse(ItemId.Substring(0, 2)) - 1;   
                }
                return _cachedCupIndex;
            }
        }

        /// <summary>
        /// Searches the cities in CityIds order, then each city's races in order, and returns the
        /// first race whose ReplayDataIndexOnServer matches. Returns null if no race matches.
        /// </summary>
        public Race GetRaceByServerIndex(int serverIndex)
        {
            for (int i = 0; i < CityIds.Count; i++)
            {
                var city = GameItemContainer.Instance.GetGameItem<City>(CityIds[i]);
                for (int j = 0; j < city.RacesIds.Count; j++)
                {
                    var race = GameItemContainer.Instance.GetGameItem<Race>(city.RacesIds[j]);
                    if (race.ReplayDataIndexOnServer == serverIndex)
                    {
                        return race;
                    }
                }
            }

            return null;
        }

        public Cup()
        {
        }

        /// <summary>
        /// Creates the list lazily and ignores duplicate city ids.
        /// </summary>
        internal void AddCity(string p_cityId)
        {
            if (CityIds == null)
            {
                CityIds = new List<string>();
            }

            if (!CityIds.Contains(p_cityId))
            {
                CityIds.Add(p_cityId);
            }
        }
    }
}
