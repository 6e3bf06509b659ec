/*
 * Runs one extra campaign, a series of live-trial races whose per-race settings (coins, laps,
 * cars, upgrades, HUD, music) override the base game mode. The campaign is chosen beforehand
 * through SetCampaignToStart. The constructor reads it, reconciles the profile's saved race
 * entries with the configured race list, selects the first race and activates the campaign. The
 * newest instance is kept in a static field, so static lookups such as GetLoadedCampaign can reach
 * it until Dispose clears it. After each race, OnLateRaceFinished merges the best position and
 * coins into the profile and commits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.branevia.retroracers.model.item.game.extras;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using UnityEngine;

public class ExtraCampaignGameModeData : GameModeData
{
	public ExtraCampaign SelectedCampaign;

	public ExtraCampaignData Data;

	public LiveTrialsRace CurrentRace;

    static ExtraCampaignGameModeData _instance;

    
	static ExtraCampaign _campaignToLoad;

	public List<LiveTrialsRace> RaceList;

	public int CampaignLeaderboardId = 9999;

	private EGameMode _mode = EGameMode.ExtraCampaign;

	public ExtraCampaignGameModeData()
	{
        _instance = this;
		// Without a campaign set by SetCampaignToStart, only an error is logged, and the campaign,
		// data and race list stay null.
		if (_campaignToLoad == null)
		{
			Debug.LogError("No Campaign set to load");
		}
		else
		{
			this.SelectedCampaign = _campaignToLoad;
			this.SelectedCampaign.Initialize();
			this.Data = this.SelectedCampaign.Data;
			ExtraCampaignSaveData extraCampaignSaveData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(this.SelectedCampaign);
			for (int i = 0; i < extraCampaignSaveData.RaceDataList.Count; i++)
			{
				if (extraCampaignSaveData.RaceDataList[i] == null)
				{
					extraCampaignSaveData.RaceDataList.RemoveAt(i);
					// Steps back after a removal so the element that shifted into this slot is
					// still checked.
					i--;
				}
			}
			this.RaceList = new List<LiveTrialsRace>();
			using (List<LiveTrialsRace>.Enumerator enumerator = this.Data.Configuration.RaceList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LiveTrialsRace race = enumerator.Current;
					ExtraCampaignSaveData.ExtraCampaignRaceSaveData extraCampaignRaceSaveData = extraCampaignSaveData.RaceDataList.Find((ExtraCampaignSaveData.ExtraCampaignRaceSaveData x) => x.RaceId == race.RaceItemId);
					if (extraCampaignRaceSaveData == null)
					{
						// A race with no save entry gets one with BestPosition 99, which any real
						// finishing position replaces through the Min in OnLateRaceFinished.
						extraCampaignSaveData.RaceDataList.Add(new ExtraCampaignSaveData.ExtraCampaignRaceSaveData
						{
							CoinsCollected = 0,
							RaceId = race.RaceItemId,
							BestPosition = 99,
							SeenUnlock = false,
							KeepThisTrack = true
						});
					}
					else
					{
						extraCampaignRaceSaveData.KeepThisTrack = true;
					}
					this.RaceList.Add(race);
				}
			}
			this.CleanUpOldRacesInSaveFile(ref extraCampaignSaveData);
			// Selects the first race, which also pushes it into the configuration's CurrentRace
			// before the campaign is activated.
			this.CurrentRaceIndex = 0;
			this.SelectedCampaign.Data.Configuration.ActivateExtraCampaign();
			this.Data.Configuration.LoadLiveTrials();
		}
	}
    public static ExtraCampaignGameModeData GetInstance()
    {
        return _instance;
    }

	public int NumberOfRaces()
	{
		return this.RaceList.Count;
	}

	public static void SetCampaignToStart(ExtraCampaign campaign)
	{
		ExtraCampaignGameModeData._campaignToLoad = campaign;
	}

	public static ExtraCampaign GetLoadedCampaign()
	{
		// Requires a live instance: it reads SelectedCampaign from the static instance, which is
		// null before construction and after Dispose.
		return GetInstance().SelectedCampaign;
	}

	private void CleanUpOldRacesInSaveFile(ref ExtraCampaignSaveData saveData)
	{
	}

	public LiveTrialsRace SelectedLiveTrialRace
	{
		get
		{
			return CurrentRace;
		}
	}

	public int CurrentRaceIndex
	{
		get
		{
			// Falls back to 0 when the current race is not in the list, so callers never see -1.
			int num = this.RaceList.IndexOf(SelectedLiveTrialRace);
			return (num >= 0) ? num : 0;
		}
		set
		{
			// Out-of-range values are ignored, leaving the current race unchanged.
			if (value >= 0 && value < this.RaceList.Count)
			{
				this.CurrentRace = this.RaceList[value];
				this.SelectedCampaign.Data.Configuration.CurrentRace = this.CurrentRace;
			}
		}
	}

	public override EGameMode Mode
	{
		get
		{
			return this._mode;
		}
	}

	/// <summary>
	/// Copies the asset, keeps the copy out of saved scenes and lets it survive scene loads.
	/// </summary>
	private static LiveTrialsSeason InstantiateSeason(LiveTrialsSeason asset)
	{
		LiveTrialsSeason liveTrialsSeason = UnityEngine.Object.Instantiate<LiveTrialsSeason>(asset);
		liveTrialsSeason.gameObject.hideFlags = HideFlags.DontSave;
		UnityEngine.Object.DontDestroyOnLoad(liveTrialsSeason);
		return liveTrialsSeason;
	}

	public override void OnAfterResultsShown()
	{
		// Clears the race overrides before returning to the menu, as OnQuitRace does for an
		// abandoned race.
		Data.Configuration.ResetAllOverrides();
		UIStateManager.BackToMenu();
	}

	public override void OnQuitRace()
	{
		this.Data.Configuration.ResetAllOverrides();
	}

	public override void OnLateRaceFinished()
	{
		// The base constructor attaches this handler, so the selected mode is checked before the
		// profile is touched.
		if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
		{ 
			return;
		}

		Debug.Log("[ExtraCampaignGameModeData] Race Finished");
		ExtraCampaignSaveData.ExtraCampaignRaceSaveData raceData = UserProfilePersistence.Instance.UserProfile
			.GetExtraCampaignSaveData(SelectedCampaign).GetRaceData(StaticData.Race.ItemId);

		if (raceData == null)
		{
			Debug.Log("[ExtraCampaignGameModeData] Race is Null");
			return;
		}

		Debug.Log("[ExtraCampaignGameModeData] Preparing to save data");
		var cachedCoins = raceData.CoinsCollected;
		var lastPosition = raceData.BestPosition;

		// Saved values and this race's values are tracked separately. cachedCoins and lastPosition
		// merge with the profile, while coins and position, starting at -1 and 99, hold only this
		// race for the super trophy check. Example: a saved best of 4 with 10 coins, plus players
		// finishing 2nd with 15 coins and 5th with 20 coins, gives a saved best of 2 and 20 coins.
		int coins = -1;
		int position = 99;

		foreach (PlayerGameplayData playerData in StaticData.CurrentRaceData.PlayerData)
		{
			cachedCoins = Mathf.Max(cachedCoins, playerData.CollectedCoins);
			coins = Mathf.Max(coins, playerData.CollectedCoins);
			Debug.Log("[ExtraCampaignGameModeData] Your Position is: "+playerData.EndingPosition + " Saved is: " + lastPosition);

			// A saved position of 0 is treated as unset and replaced with 99, so the Min below can
			// only take real positions.
			if (lastPosition == 0)
			{
				Debug.Log("[ExtraCampaignGameModeData] Saved position is invalid(0), setting to 99");
				lastPosition = 99;
				position = 99;
			}

			// A player ending position of 0 is skipped, so it never becomes a best position.
			if (playerData.EndingPosition != 0)
			{
				lastPosition = Mathf.Min(lastPosition, playerData.EndingPosition);
				position = Mathf.Min(position, playerData.EndingPosition);
			}

			if (playerData.PlayerId == 0 && GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign &&
				playerData.EndingPosition <= 3)
			{
				UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModeMedalCount(playerData.EndingPosition);
			}
		}

		raceData.BestPosition = lastPosition;
		raceData.CoinsCollected = cachedCoins;

		// The super trophy needs both a win in this race and the race's full coin count collected
		// by a single player.
		if (position == 1 && coins == StaticData.Race.NumberOfCoins)
		{
			raceData.HasSuperTrophy = true;
		}

		UserProfilePersistence.Instance.CommitProfile();
	}

	public override void Dispose()
	{
		// Clears the static instance first, then unloads and deactivates the campaign, resets the
		// tracks view's last selection and finally unsubscribes through the base.
		_instance = null;
		this.SelectedCampaign.Data.Configuration.UnloadLiveTrials();
		this.SelectedCampaign.Data.Configuration.DeactivateExtraCampaign();
		Branevia.UI.MVVM.SingletonViewModel<Branevia.HorizonChase.NewUI.ViewModel.ExtraCampaignTracksViewModel>.Instance.ResetLastSelected();
		base.Dispose();
	}

	public override void LoadNextRace()
	{
		// Caches the selected race's track before loading, whereas the base loads whatever was
		// already cached.
		LoadingManager.Instance.CacheTrack(this.CurrentRace.RaceItemId);
		LoadingManager.Instance.LoadCachedTrack();
	}

	public override bool NoHud()
	{
		return SelectedLiveTrialRace.NoHud;
	}

	public override bool HasRaceCoins
	{
		get
		{
			// The three coin properties compare the same CoinsType against different values, so at
			// most one is true for a race.
			return SelectedLiveTrialRace.CoinsType == LiveTrialsRace.CoinGameplayModifiers.RaceCoins;
		}
	}

	public override bool HasBoostCoins
	{
		get
		{
			return SelectedLiveTrialRace.CoinsType == LiveTrialsRace.CoinGameplayModifiers.NitroCoins;
		}
	}

	public override bool HasGoldenCoins
	{
		get
		{
			return SelectedLiveTrialRace.CoinsType == LiveTrialsRace.CoinGameplayModifiers.GoldenCoin;
		}
	}

	public List<CarModel> GetAvailableCars()
	{
		// Copies the non-ignored car list, then keeps only the allowed cars if the race edits
		// availability, and drops banned cars if it edits bans; both filters can apply.
		List<CarModel> list = new List<CarModel>(CarModelDataList.Instance.CarModelsExceptIgnored);
		if (SelectedLiveTrialRace.EditCarsAvailability)
		{
			list = list.Where((CarModel carModel) => SelectedLiveTrialRace.AvailableCars.Contains(carModel.ItemId)).ToList<CarModel>();
		}
		if (SelectedLiveTrialRace.EditCarsBanned)
		{
			list = list.Where((CarModel c) => !SelectedLiveTrialRace.CarsBanned.Contains(c.ItemId)).ToList<CarModel>();
		}
		return list;
	}

	public bool IsUsingCustomCarList
	{
		get
		{
			return SelectedLiveTrialRace.EditCarsAvailability;
		}
	}

	public override int NumberOfLaps
	{
		get
		{
			if (SelectedLiveTrialRace.EditNumberOfLaps)
			{
				return SelectedLiveTrialRace.NumberOfLaps;
			}
			return base.NumberOfLaps;
		}
	}

	public override IEnumerable<string> GetPlayerCarUpgrades(IInputUser user)
	{
		if (SelectedLiveTrialRace.EditUpgrades)
		{
			return SelectedLiveTrialRace.Upgrades;
		}
		return base.GetPlayerCarUpgrades(user);
	}

	public override bool CanHaveGhost
	{
		get
		{
			return true;
		}
	}

	public override bool OverrideUpgrade
	{
		get
		{
			return SelectedLiveTrialRace.EditUpgrades;
		}
	}

	public AudioClip GetCustomMusic
	{
		get
		{
			// A race-specific track overrides the music of StaticData.Race.
			if (this.CurrentRace.Music != null)
			{
				return this.CurrentRace.Music;
			}
			return StaticData.Race.Music;
		}
	}
}
