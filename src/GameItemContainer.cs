using System;
using System.Collections.Generic;
using System.Linq;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using UnityEngine;

/// <summary>
/// The game's catalogue: cups, cities, races, upgrades, extras and unlock triggers, in play order.
/// Cars come from CarModelDataList. Items are found by ItemId. Loaded from Resources.
/// </summary>
public class GameItemContainer : ScriptableObject
{
    static GameItemContainer _instance;

    public static GameItemContainer Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<GameItemContainer>("GameItemContainer");
            }
            return _instance;
        }
    }

    public List<Cup> Cups;
    public List<City> Cities;
    public List<Race> Races;
    public List<Upgrade> Upgrades;
    public List<ExtraUnlockable> ExtraUnlockables;
    public List<UnlockTrigger> Triggers;

    [Tooltip("ItemId of the final city, bought with LastCityCost tokens.")]
    public string LastCity;
    public int LastCityCost;

    /// <summary>
    /// Built on first lookup and not serialized.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, GameItem> _itemsById;

    /// <summary>
    /// Every item in catalogue order, cars last. A later item with an id already taken is only
    /// reachable through its list.
    /// </summary>
    private IEnumerable<GameItem> AllItems
    {
        get
        {
            return Cups.Cast<GameItem>().Concat(Cities).Concat(Races).Concat(Upgrades).Concat(ExtraUnlockables)
                .Concat(CarModelDataList.Instance.CarModels);
        }
    }

    /// <summary>
    /// Null for an unknown or null id.
    /// </summary>
    public GameItem GetGameItem(string itemId)
    {
        if (_itemsById == null)
        {
            _itemsById = new Dictionary<string, GameItem>();
            foreach (GameItem item in AllItems)
            {
                if (!_itemsById.ContainsKey(item.ItemId))
                {
                    _itemsById.Add(item.ItemId, item);
                }
            }
        }

        GameItem found;
        return itemId != null && _itemsById.TryGetValue(itemId, out found) ? found : null;
    }

    /// <summary>
    /// Null when the id is unknown or names an item of another type.
    /// </summary>
    public T GetGameItem<T>(string itemId) where T : GameItem
    {
        return GetGameItem(itemId) as T;
    }

    public List<T> GetItemsOfType<T>() where T : GameItem
    {
        return AllItems.OfType<T>().ToList();
    }

    public List<Cup> GetCupsList() { return Cups; }

    public List<City> GetCitiesList() { return Cities; }

    public List<Race> GetRacesList() { return Races; }

    public List<Upgrade> GetUpgradesList() { return Upgrades; }

    public List<ExtraUnlockable> GetExtraUnlockablesList() { return ExtraUnlockables; }

    public List<City> GetAllBonusCities()
    {
        return Cities.FindAll(city => city.IsBonus);
    }

    /// <summary>
    /// Position in the race list, or -1.
    /// </summary>
    public int GetIndexOfRace(Race race)
    {
        return Races.IndexOf(race);
    }

    public List<UnlockTrigger> UnlockTriggers()
    {
        return Triggers;
    }

    /// <summary>
    /// Finds the rule of the first trigger that rewards id.
    /// </summary>
    public bool TryGetUnlockTriggerRule(string id, out UnlockRule.RuleEnum rule)
    {
        UnlockTrigger trigger = Triggers.Find(t => Array.IndexOf(t.RewardId, id) >= 0);
        rule = trigger != null ? trigger.Rule : default(UnlockRule.RuleEnum);
        return trigger != null;
    }
}
