/*
 * Serializable city definition: token cost, owning cup, race ids and prize car, with helpers that
 * read the race list safely.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game;

namespace com.branevia.retroracers.model.item.game.city
{
    [Serializable]
    public class City : GameItem
    {
        public int TokenCost;

        public string CupId;

        public List<string> RacesIds;

        public bool IsBonus;

        public bool IsSpecial;

        public string PrizeCar;

        public City()
        {
        }

        /// <summary>
        /// True when this city's ItemId equals the container's LastCity id.
        /// </summary>
        public bool IsFinalCity
        {
            get { return ItemId == GameItemContainer.Instance.LastCity; }
        }

        /// <summary>
        /// Returns 0 when RacesIds is null rather than throwing.
        /// </summary>
        public int NumberOfRaces
        {
            get
            {
                if (RacesIds == null)
                {
                    return 0;
                }
                return this.RacesIds.Count;
            }
        }

        /// <summary>
        /// Creates the list on first use and skips ids already present, so repeated calls never
        /// duplicate a race.
        /// </summary>
        internal void AddRace(string p_id)
        {
            if (RacesIds == null)
            {
                RacesIds = new List<string>();
            }

            if (!RacesIds.Contains(p_id))
            {
                RacesIds.Add(p_id);
            }
        }
    }
}
