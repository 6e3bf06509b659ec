/*
 * Holds the per-session race settings that every game mode shares, and answers the gameplay
 * questions a race asks: which coin kinds, fuel, nitros, laps and upgrades apply. Concrete modes
 * override these defaults. Each player slot is a pair of entries, one car id and one colour index,
 * and AddPlayer, RemovePlayer and the NumPlayers setter keep the two lists the same length. A
 * race's outcome is counted through OnRaceStarted, then OnRaceFinished or OnOutOfFuel for each
 * player, and the game ends once every player is accounted for. Construction subscribes
 * OnLateRaceFinished to the results screen, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.upgrade;
using Branevia.HorizonChase.NewUI;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game
{
	public abstract class GameModeData : IDisposable
	{

		public abstract EGameMode Mode { get; }
        /// <summary>
        /// Shared across all instances, and the constructor replaces it with a fresh object each
        /// time a mode object is created.
        /// </summary>
        public static GameModeDataEvents GameModeEvents;
        public List<string> PlayerCars;

		public List<int> PlayerCarColorIndex;

		public Race SelectedRace;

		public bool LastRaceEndedWithOutOfFuel;

        public string LastPlayedMusicName;

		/// <summary>
		/// Counts for the current race. OnRaceStarted zeroes both, and their sum is compared
		/// against StaticData.NumPlayers to decide when the race is over.
		/// </summary>
		protected int _playersOutOfFuel;

		protected int _playersFinishedRace;
        
        
		public abstract void OnAfterResultsShown();

        protected GameModeData()
        {
	        PlayerCars = new List<string>();
	        PlayerCarColorIndex = new List<int>();
            GameModeEvents = new GameModeDataEvents();
            // Paired with the removal in Dispose; an instance that is never disposed keeps
            // receiving results-screen callbacks.
            UIStateManager.OnShowResults += OnLateRaceFinished;
        }
        
        public int NumPlayers
		{
			get
			{
				return this.PlayerCars.Count;
			}
			// Trims slots from the end or appends empty ones until the count matches, then copies
			// the count into StaticData.NumPlayers. When the count already matches, it returns
			// before that write. Example: going from 3 to 1 removes index 2, then index 1.
			set
			{
				if (this.NumPlayers == value)
				{
					return;
				}
				while (this.NumPlayers > value)
				{
					this.RemovePlayer(this.NumPlayers - 1);
				}
				while (this.NumPlayers < value)
				{
					this.AddPlayer();
				}
				StaticData.NumPlayers = value;
			}
		}

		public virtual bool OverrideUpgrade
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Appends a slot with a null car and colour 0, and returns its index, which equals the
		/// count before the add.
		/// </summary>
		public int AddPlayer()
		{
			int count = this.PlayerCars.Count;
			this.PlayerCars.Add(null);
			this.PlayerCarColorIndex.Add(0);
			return count;
		}

		/// <summary>
		/// Removes both parallel entries at the index, so later players shift down by one; an index
		/// outside 0 to NumPlayers-1 throws.
		/// </summary>
		public void RemovePlayer(int playerIndex)
		{
			if (playerIndex < 0 || playerIndex >= this.NumPlayers)
			{
				throw new ArgumentException("playerIndex");
			}
			this.PlayerCars.RemoveAt(playerIndex);
			this.PlayerCarColorIndex.RemoveAt(playerIndex);
		}

		public virtual void LoadNextRace()
		{
			LoadingManager.Instance.LoadCachedTrack();
		}

		public virtual bool HasRaceCoins
		{
			get
			{
				return true;
			}
		}

		public virtual bool HasBoostCoins
		{
			get
			{
				// By default boost coins appear exactly when race coins do not, so a subclass that
				// overrides only HasRaceCoins also flips this.
				return !this.HasRaceCoins;
			}
		}

		public virtual bool HasGoldenCoins
		{
			get
			{
				return false;
			}
		}

		public virtual bool HasRaceFuel
		{
			get
			{
				// Reads the global selected mode rather than this instance's Mode. In the extra
				// campaign it also needs the static extra campaign instance to exist, and the
				// rookie campaign runs without fuel.
				if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
				{
					return true;
				}
				return ExtraCampaignGameModeData.GetLoadedCampaign() != ExtraCampaign.RookieModeCampaign;
			}
		}

		public virtual bool HasRaceNitros
		{
			get
			{
				return true;
			}
		}

		public virtual bool CanHaveGhost
		{
			get
			{
				return false;
			}
		}

		public virtual int NumberOfLaps
		{
			get
			{
				return RRApplication.Instance.RaceDataManager.Data.NumberOfLaps;
			}
		}

		public virtual bool CanChangePlayerList
		{
			get
			{
				// Player list edits are blocked during a race, while a scene loads, and while the
				// race configuration is locked.
				return !StaticData.IsInRace && !LoadingManager.IsLoadingScene && !StaticData.HasLockedRaceConfig;
			}
		}

		public bool IsInRace { get; set; }

		public virtual GameModeData.CustomEnemyModel GetCustomEnemyCarModel(int gridPosition)
		{
			return null;
		}

		public virtual int CompletionPercentage
		{
			get
			{
				return 0;
			}
		}

		public virtual string BackToMenuUiState
		{
			get
			{
				return "TITLE";
			}
		}

		public virtual bool ShouldResetGameModeAfterBackToMenu
		{
			get
			{
				return false;
			}
		}

		public virtual bool HasSavedData
		{
			get
			{
				return false;
			}
		}

		public virtual IEnumerable<string> GetPlayerCarUpgrades(IInputUser user)
		{
			// Ignores the user and returns the base item ids of every upgrade the profile owns.
			return PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>().Select((PlayerUpgrade upgrade) => upgrade.BaseGameItemId);
		}

        /// <summary>
        /// Must run before the per-player callbacks, so the finish and fuel counters start from
        /// zero and the out-of-fuel flag from the previous race is cleared.
        /// </summary>
        public virtual void OnRaceStarted()
        {
            StaticData.PlayedAnyRace = true;
            LastRaceEndedWithOutOfFuel = false;
            _playersOutOfFuel = 0;
            _playersFinishedRace = 0;
        }
        
		public virtual void OnRaceFinished(PlayerCar player)
		{
			this._playersFinishedRace++;
			// Example with two players: the first finish gives 0+1, which is below 2. When the
			// second player finishes or runs out, the sum reaches 2 and the race ends as finished.
			if (this._playersOutOfFuel + this._playersFinishedRace >= StaticData.NumPlayers)
			{
				RRApplication.Instance.Game.RaceFinishedEndGame();
			}
		}

		public virtual void OnOutOfFuel(PlayerCar player)
		{
			this._playersOutOfFuel++;
			if (this._playersOutOfFuel + this._playersFinishedRace >= StaticData.NumPlayers)
			{
				// The race ends as out of fuel only when nobody finished. With two players, where
				// one finished and one ran dry, it still ends as finished.
				if (this._playersFinishedRace == 0)
				{
					this.LastRaceEndedWithOutOfFuel = true;
					RRApplication.Instance.Game.OutOfFuelEndGame();
					return;
				}
				RRApplication.Instance.Game.RaceFinishedEndGame();
			}
		}

		public virtual List<Upgrade> GetAvailableUpgrades(IInputUser player = null)
		{
			// Owning any upgrade switches from the starting set to the list that follows it, and
			// only that second list receives the player.
			if (PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>().Any<PlayerUpgrade>())
			{
				return UpgradeManager.Instance.GetAvailableUpgradesAfterFirst(player);
			}
			return UpgradeManager.Instance.GetFirstUpgrades();
		}

		public virtual bool HasUpgradeInstalled(string upgradeId, IInputUser player = null)
		{
			return PlayerItemContainer.Instance.HasPlayerItem(upgradeId);
		}

		/// <summary>
		/// Before saving, tags the new upgrade with the cup of the first bonus city that meets
		/// three conditions: the profile has the city, the city's first race was finished in
		/// positions 1 to 3, and no upgrade is tagged with that cup yet. The loop stops at the
		/// first match, so one install credits at most one cup.
		/// </summary>
		public virtual void InstallUpgrade(Upgrade upgrade, IInputUser player = null)
		{
			PlayerUpgrade playerUpgrade = new PlayerUpgrade(upgrade);
			List<City> allBonusCities = GameItemContainer.Instance.GetAllBonusCities();
			for (int i = 0; i < allBonusCities.Count; i++)
			{
				City bonus = allBonusCities[i];
				if (UserProfilePersistence.Instance.UserProfile.Cities.Find((PlayerCity x) => x.BaseGameItemId == bonus.ItemId) != null)
				{
					PlayerRace playerRace = UserProfilePersistence.Instance.GetPlayerRace(bonus.RacesIds[0]);
					if (playerRace.BestPosition > 0 && playerRace.BestPosition <= 3)
					{
						PlayerUpgrade bonusCupUpgrade = UserProfilePersistence.Instance.UserProfile.Upgrades.Find((PlayerUpgrade x) => x.CupWhichUnlocked == bonus.CupId);
						if (bonusCupUpgrade == null)
						{
							playerUpgrade.CupWhichUnlocked = bonus.CupId;
							break;
						}
					}
				}
			}
			// Saved to the profile first, then reported to telemetry with the new upgrade's item
			// id.
			UserProfilePersistence.Instance.AddPlayerUpgradeToUserProfile(playerUpgrade, true);
			TelemetryManager.DispatchUpgradeUnlocked(playerUpgrade.ItemId);
		}

		/// <summary>
		/// Returns false with a null result both for a null race and for a race the player has no
		/// item for.
		/// </summary>
		protected bool GetPlayerRace(Race race, out PlayerRace playerRace)
		{
			if (race == null)
			{
				playerRace = null;
				return false;
			}
			playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(race.ItemId);
			return playerRace != null;
		}

		public virtual void OnAfterUpgradeInstalled()
		{
			UIStateManager.ShowNext();
		}

		public virtual void OnRaceFinished()
		{
		}

		public virtual void OnLateRaceFinished()
		{
		}

		public virtual void OnQuitRace()
		{
		}

		public virtual void Dispose()
		{
            UIStateManager.OnShowResults -= OnLateRaceFinished;

        }

		public virtual bool ShowUninstalledUpgrade(UpgradeManager upgradeManager, Upgrade upgrade)
		{
			// An upgrade that is not installed is shown only if its id appears in the manager's
			// upgrade order.
			return upgradeManager.GetUpgradeOrder().Contains(upgrade.ItemId);
		}

		public virtual bool NoHud()
		{
			return false;
		}

		public class CustomEnemyModel
		{
			public CustomEnemyModel(GameObject modelPrefab, string name)
			{
				this.ModelPrefab = modelPrefab;
				this.Name = name;
			}
			public GameObject ModelPrefab;
			public int ColorIndex;
			public string Name = string.Empty;
		}
        public class GameModeDataEvents
        {
            public Action OnBeforeSplineCollisionInit;
        }
	}
}
