/*
 * For each player slot, collects the upgrades active in a race: their ids, a bitmask built by
 * OR-ing each upgrade's BitMaskValue, and float totals per upgrade type. Initialize clears every
 * slot and then fills it, either from the inspector's debug selection or from the car upgrades the
 * current game mode reports for each input user. PopulateWith fills every player with one given
 * list instead. Callers read the results through the per-player getters after one of these fills.
 * It also hands out up to three next offerable upgrades from the configured id lists, skipping
 * ones already installed.
 */
using UnityEngine;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using com.branevia.retroracers.model.item.game.upgrade;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it as it is. Only the instance that
    /// holds it clears it.
    /// </summary>
    public static UpgradeManager Instance;

	[SerializeField]
	bool m_activateDebugUpgrades = false;
	[SerializeField]
	BoolableStrings m_debugUpgrades;

	[SerializeField, Space(10)]
	List<string> m_firstUpgrades = null;

	[SerializeField]
	List<string> m_upgradeOrder = null;

	bool _useLiveTrialsOverride;

	/// <summary>
	/// Four slots indexed by player id; a fill touches only the first StaticData.NumPlayers of
	/// them.
	/// </summary>
	readonly int[] m_activeUpgradesMask = new int[4];
	readonly List<string>[] m_activeUpgrades = new List<string>[4];
	readonly List<float>[] m_upgradeValues = new List<float>[4];

	/// <summary>
	/// Returns the live list. ResetUpgradeLists replaces it, so a reference kept from before the
	/// next fill no longer updates.
	/// </summary>
	public List<string> GetActiveUpgrades(int playerId)
	{
		return m_activeUpgrades[playerId];
	}

	public int GetActiveUpgradesMask(int playerId)
	{
		return m_activeUpgradesMask[playerId];
	}

	public List<float> GetUpgradeValues(int playerId)
	{
		return m_upgradeValues[playerId];
	}

	void Awake() 
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}

	void OnDestroy()
	{
		if(Instance == this)
		{
			Instance = null;
		}
	}

	public void Initialize()
	{
		ResetUpgradeLists();

		if(m_activateDebugUpgrades)
		{
			PopulateWithDebug();
		}
		else
		{
			PopulateWithGameModeData();
		}
	}

	/// <summary>
	/// Masks are cleared here too, so no bits from an earlier fill stay set.
	/// </summary>
	void ResetUpgradeLists()
	{
		for(int i = 0; i < m_activeUpgrades.Length; i++)
		{
			m_activeUpgrades[i] = new List<string>();
			m_activeUpgradesMask[i] = 0;
			m_upgradeValues[i] = new List<float>();

			// One zero per UpgradeType value, because fills index this list by casting the type to
			// int.
			int UpgradeTypeCount = System.Enum.GetValues(typeof(UpgradeType)).Length;
			for (int j = 0; j < UpgradeTypeCount; j++)
			{
				m_upgradeValues[i].Add(0.0f);
			}
		}
	}

	void PopulateWithGameModeData()
    {
        if(StaticData.GameModeData == null)
        {
            // With no game mode, the slots stay empty after the reset.
            return;
        }

        for (int i = 0; i < StaticData.NumPlayers; i++)
		{
            // In test mode, a null user is passed to the game mode instead of reading the input
            // players.
            var user = RRApplication.Instance.IsTestMode ? null : InputHandler.Instance.Players[i].User;
            var upgrades = StaticData.GameModeData.GetPlayerCarUpgrades(user);
            foreach (string upgradeId in upgrades)
			{
				var upgrade = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.upgrade.Upgrade>(upgradeId);
				m_activeUpgrades[i].Add(upgrade.ItemId);
				m_activeUpgradesMask[i] |= upgrade.BitMaskValue;

				List<com.branevia.retroracers.model.item.game.upgrade.Upgrade.UpgradeValues> upgradeList = upgrade.UpgradeNumbers;
				for (int j = 0; j < upgradeList.Count; j++)
				{
					// Values of the same type add up: two upgrades giving 0.1 each leave 0.2 in
					// that slot. A repeated id adds its value again, while its mask bit stays set
					// only once.
					m_upgradeValues[i][(int)(upgradeList[j].Type)] += upgradeList[j].Value;
				}
			}
		}
	}

	void PopulateWithDebug()
	{
		for(int i = 0; i < StaticData.NumPlayers; i++)
		{
			for (int j = 0; j < m_debugUpgrades.Count; j++) 
			{
				// Only checked debug entries apply, and every player gets the same set.
				if(m_debugUpgrades.IsSelected(j))
				{
					var upgrade = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.upgrade.Upgrade>(m_debugUpgrades[j]);
					m_activeUpgrades[i].Add(upgrade.ItemId);
					m_activeUpgradesMask[i] |= upgrade.BitMaskValue;

					List<com.branevia.retroracers.model.item.game.upgrade.Upgrade.UpgradeValues> upgradeList = upgrade.UpgradeNumbers;
					for (int k = 0; k < upgradeList.Count; k++)
					{
						m_upgradeValues[i][(int)(upgradeList[k].Type)] += upgradeList[k].Value;
					}
				}
			}
		}
	}

	public void PopulateWith(List<string> upgradeList)
	{
		// Resets first, so this replaces whatever Initialize filled.
		ResetUpgradeLists();

		for (int i = 0; i < StaticData.NumPlayers; i++)
		{
			foreach (string upgradeId in upgradeList)
			{
				var upgrade = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.upgrade.Upgrade>(upgradeId);
				// Ids with no matching item are skipped, so the rest of the list still applies.
				if (upgrade == null)
					continue;
				
				m_activeUpgrades[i].Add(upgrade.ItemId);
				m_activeUpgradesMask[i] |= upgrade.BitMaskValue;

				List<com.branevia.retroracers.model.item.game.upgrade.Upgrade.UpgradeValues> upgradeValues = upgrade.UpgradeNumbers;
				for (int j = 0; j < upgradeValues.Count; j++)
				{
					m_upgradeValues[i][(int)(upgradeValues[j].Type)] += upgradeValues[j].Value;
				}
			}
		}
	}

	public List<string> GetUpgradeOrder()
	{
		return m_upgradeOrder;
	}

	public List<Upgrade> GetFirstUpgrades()
	{
		return GetUpgrades(m_firstUpgrades, null);
	}

	internal List<Upgrade> GetAvailableUpgradesAfterFirst(Branevia.HorizonChase.Input.Model.IInputUser player = null)
	{
		return GetUpgrades(m_upgradeOrder, player);
	}

	/// <summary>
	/// Walks the ids in order, skips any the game mode says the player already has, and stops once
	/// three are collected; installed ids don't count toward the three. For example, ids a, b, c,
	/// d, e with b installed give a, c, d.
	/// </summary>
	public List<Upgrade> GetUpgrades(List<string> p_upgradeIds, Branevia.HorizonChase.Input.Model.IInputUser player = null)
	{
		List<Upgrade> upgrades = new List<com.branevia.retroracers.model.item.game.upgrade.Upgrade>();
		int count = 0;
		for (int i = 0; i < p_upgradeIds.Count; i++)
		{
			if(StaticData.GameModeData.HasUpgradeInstalled(p_upgradeIds[i], player))
			{
				continue;
			}

			if(count >= 3)
			{
				break;
			}
			count++;

			upgrades.Add(GameItemContainer.Instance.GetGameItem<Upgrade>(p_upgradeIds[i]));
		}

		return upgrades;
	}

	/// <summary>
	/// Replaces the debug selection list with the upgrade order, so the debug options match the
	/// offered upgrades.
	/// </summary>
	public void UpdateDebugList()
	{
		m_debugUpgrades.Clear();
		m_debugUpgrades.AddRange(m_upgradeOrder);
	}
}
