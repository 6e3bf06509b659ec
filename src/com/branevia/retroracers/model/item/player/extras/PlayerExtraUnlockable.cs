/*
 * Player-side record of an extra unlockable. Its enabled state starts from the unlockable's
 * DefaultEnabled.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.extras;

namespace com.branevia.retroracers.model.item.player.extras
{
    [Serializable]
    public class PlayerExtraUnlockable : PlayerItem
    {
        public bool IsEnabled = false;

        public PlayerExtraUnlockable(ExtraUnlockable _unlockable) : base(_unlockable)
        {
            IsEnabled = _unlockable.DefaultEnabled;
        }

        public PlayerExtraUnlockable()
        {
        }
    }
}
