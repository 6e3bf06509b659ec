/*
 * Player-side upgrade record that notes which cup unlocked it. Update copies only the base seen
 * flags, and only from another PlayerUpgrade.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.upgrade;

namespace com.branevia.retroracers.model.item.player.upgrade
{
    [Serializable]
    public class PlayerUpgrade : PlayerItem
    {
        public string CupWhichUnlocked;

        public PlayerUpgrade(Upgrade upgrade) : base(upgrade)
        {
        }

        public PlayerUpgrade()
        {
        }

        /// <summary>
        /// CupWhichUnlocked is not copied, so it keeps this item's own value.
        /// </summary>
        public override void Update(PlayerItem other)
        {
            var e = other as PlayerUpgrade;
            if (e == null)
            {
                return;
            }
            base.Update(other);
        }
    }
}
