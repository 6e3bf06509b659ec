/*
 * Base for the player-side records of game items. Each record is keyed by the game item's id with
 * "_player" appended and keeps the original id in BaseGameItemId. It stores whether the unlock
 * animation and notification have been seen. Subclasses override Update to copy their own
 * progress, and equality and hashing are based on the ids.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;

namespace com.branevia.retroracers.model.item.player
{
    [Serializable]
    public class PlayerItem
    {
        public string ItemId;
        public string ItemName;
        public bool PrivateSeenUnlockAnimation;
        public bool PrivateSeenUnlockNotification;
        public string BaseGameItemId;

        /// <summary>
        /// For example, an item with id "cup01" gives ItemId "cup01_player" and BaseGameItemId
        /// "cup01".
        /// </summary>
        public PlayerItem(GameItem p_item)
        {
            ItemId = string.Format("{0}_{1}", p_item.ItemId, "player");
            ItemName = string.Format("{0}_{1}", p_item.ItemName, "player");
            BaseGameItemId = p_item.ItemId;
        }

        /// <summary>
        /// Empty strings instead of null, so Equals and GetHashCode can run on a default-built
        /// item.
        /// </summary>
        public PlayerItem()
        {
            ItemId = string.Empty;
            ItemName = string.Empty;
            BaseGameItemId = string.Empty;
        }

        /// <summary>
        /// Copies only the two seen flags. A null argument leaves this item unchanged.
        /// </summary>
        public virtual void Update(PlayerItem other)
        {
            if (other == null)
            {
                return;
            }
            PrivateSeenUnlockAnimation = other.PrivateSeenUnlockAnimation;
            PrivateSeenUnlockNotification = other.PrivateSeenUnlockNotification;
        }

        public override bool Equals(object p_obj)
        {
            if (p_obj == null)
            {
                return false;
            }

            var _playerItem = p_obj as PlayerItem;
            if (_playerItem == null)
            {
                return false;
            }

            // Compares both ids but not the runtime type, so two different PlayerItem subclasses
            // with matching ids are equal.
            return ItemId.Equals(_playerItem.ItemId) && BaseGameItemId.Equals(_playerItem.BaseGameItemId);
        }

        public bool HasSeenUnlockAnimation()
        {
            return PrivateSeenUnlockAnimation;
        }

        /// <summary>
        /// Seeing the animation also counts as seeing the notification. The reverse does not hold.
        /// </summary>
        public void SetUnlockAnimationAsSeen()
        {
            PrivateSeenUnlockAnimation = true;
            SetUnlockNotificationAsSeen();
        }

        public bool HasSeenUnlockNotification()
        {
            return PrivateSeenUnlockNotification;
        }

        public void SetUnlockNotificationAsSeen()
        {
            PrivateSeenUnlockNotification = true;
        }

        /// <summary>
        /// Uses ItemId only, which stays consistent with Equals because equal items share ItemId.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemId.GetHashCode();
        }

        public void SetAnimationToUnseen()
        {
            this.PrivateSeenUnlockAnimation = false;
        }

        public void SetNotificationToUnseen()
        {
            this.PrivateSeenUnlockNotification = false;
        }
    }
}
