/*
 * Serializable race definition with laps, minimap layout, prizes, coin and nitro counts, music,
 * and ids used on the server. It also derives the highest score a race can give from its token
 * prize and coin count.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.race.ui;
using Branevia.HorizonChase.Input.Model;

namespace com.branevia.retroracers.model.item.game.race
{
    [Serializable]
    public class Race : GameItem
    {
        public List<Vector3> MinimapPoints;

        public int NumberOfLaps;

        public double MinimapScale;

        public double MinimapRotation;

        public double FinishLinePercentage;

        public int TokenPrize;

        public int NumberOfCoins;

        public int NumberOfNitros;

        public string RaceDataPath;

        private RaceUIData m_raceUIData;

        public string RaceUIDataPath;

        ////////////////////
        // Race UI Settings

        private Race race;

        public string CityId;

        public string CupId;

        public float RaceDistance;

        public AudioClip Music;

        public AudioClip SecondaryMusic;

        /// <summary>
        /// The Range attributes limit these values to sliders in the Unity inspector. They do not
        /// limit values set from code.
        /// </summary>
        [Space(-3)]
        [Header("MiniMap Adjustments")]
        [Space(3)]

        [Range(0, 10)]
        public float MiniMapHeightMultiplier;

        [Range(0, 2)]
        public float MiniMapScaleMultiplier;

        /// <summary>
        /// Defaults to 2 for newly created races.
        /// </summary>
        public double RaceSelectMinimapScale = 2;

        [Range(-90, 90)]
        public float XPivotAdjust;

        [Range(-90, 90)]
        public float YPivotAdjust;

        [Header("SERVER CONFIG DATA - NEVER CHANGE THIS")]
        [Header("UNLESS YOU'RE REALLY SURE WHAT YOU'RE DOING")]

        [ReadOnly]
        public int ReplayDataIndexOnServer;

        [ReadOnly]
        public uint LeaderboardIdOnServer;

        public Race()
        {
        }

        /// <summary>
        /// Sum of TokenPrize and NumberOfCoins. For example, 10 tokens and 40 coins give 50.
        /// </summary>
        public int MaxScore
        {
            get { return TokenPrize + NumberOfCoins; }
        }
    }
}
