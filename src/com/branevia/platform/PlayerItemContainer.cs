using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.Utilities;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.player.upgrade;

namespace com.branevia.platform
{
    /// <summary>
    /// Index of the items in the current user profile, looked up by the id of the game item they
    /// unlock. It is a snapshot: UpdateContainer must run after the profile's item lists change.
    /// </summary>
    public class PlayerItemContainer
    {
        public static PlayerItemContainer Instance
        {
            get { return Singleton<PlayerItemContainer>.Instance; }
        }

        /// <summary>
        /// Per item type, the profile's items keyed by BaseGameItemId; the first of a duplicate
        /// id wins.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, PlayerItem>> _items = new Dictionary<Type, Dictionary<string, PlayerItem>>();

        private PlayerItemContainer()
        {
            UpdateContainer();
        }

        /// <summary>
        /// Rebuilds the index from the loaded profile; with no profile it is empty.
        /// </summary>
        public void UpdateContainer()
        {
            _items.Clear();
            UserProfile profile = UserProfilePersistence.Instance.UserProfile;
            if (profile == null)
            {
                return;
            }

            IEnumerable<PlayerItem>[] lists = { profile.Cups, profile.Cities, profile.Races, profile.Upgrades, profile.ExtraUnlockables, profile.Cars };
            foreach (PlayerItem item in lists.Where(list => list != null).SelectMany(list => list))
            {
                Dictionary<string, PlayerItem> byId;
                if (!_items.TryGetValue(item.GetType(), out byId))
                {
                    byId = new Dictionary<string, PlayerItem>();
                    _items.Add(item.GetType(), byId);
                }

                if (!byId.ContainsKey(item.BaseGameItemId))
                {
                    byId.Add(item.BaseGameItemId, item);
                }
            }
        }

        /// <summary>
        /// Null when the player has no T for that game item.
        /// </summary>
        public T GetPlayerItem<T>(string itemId) where T : PlayerItem
        {
            Dictionary<string, PlayerItem> byId;
            PlayerItem item;
            return itemId != null && _items.TryGetValue(typeof(T), out byId) && byId.TryGetValue(itemId, out item) ? (T)item : null;
        }

        public IEnumerable<T> GetPlayerItemsByType<T>() where T : PlayerItem
        {
            Dictionary<string, PlayerItem> byId;
            return _items.TryGetValue(typeof(T), out byId) ? byId.Values.Cast<T>() : Enumerable.Empty<T>();
        }

        /// <summary>
        /// True when the player owns the game item as any kind of player item.
        /// </summary>
        public bool HasPlayerItem(string itemId)
        {
            return itemId != null && _items.Values.Any(byId => byId.ContainsKey(itemId));
        }

        /// <summary>
        /// The upgrade whose unlock is credited to cupId, or null.
        /// </summary>
        public PlayerUpgrade GetUpgradeUnlockedInCup(string cupId)
        {
            return GetPlayerItemsByType<PlayerUpgrade>().FirstOrDefault(upgrade => upgrade.CupWhichUnlocked == cupId);
        }
    }
}
