/*
 * Serializable upgrade definition: a list of stat-type and value pairs, a small icon, and whether
 * it belongs to the campaign or the tournament.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game;

namespace com.branevia.retroracers.model.item.game.upgrade
{
    [Serializable]
    public class Upgrade : GameItem
    {
        [Serializable]
        public class UpgradeValues
        {
            public UpgradeType Type;
            public float Value;
        }

        public enum UpgradeMode
        {
            Campaign,
            Tournament
        }

        /// <summary>
        /// Defaults to 1 unless set in data.
        /// </summary>
        public int BitMaskValue = 1;

        public List<UpgradeValues> UpgradeNumbers;

        public Sprite SmallSprite;

        public UpgradeMode Mode;
    }
}
