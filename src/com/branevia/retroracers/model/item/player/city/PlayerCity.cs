/*
 * Player-side city record. Update copies the base seen flags only when the other item is also a
 * PlayerCity.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.city;

namespace com.branevia.retroracers.model.item.player.city
{
    [Serializable]
    public class PlayerCity : PlayerItem
    {
        public bool IsBonusAndSeenPopup = false;

        public PlayerCity(City p_city) : base(p_city)
        {
        }

        public PlayerCity()
        {
        }

        /// <summary>
        /// IsBonusAndSeenPopup is not copied and keeps its current value.
        /// </summary>
        public override void Update(PlayerItem other)
        {
            var e = other as PlayerCity;
            if (e == null)
            {
                return;
            }
            base.Update(other);
        }
    }
}
