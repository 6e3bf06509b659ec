/*
 * Measures a player's progress through the racing campaign by joining static game data (cups,
 * cities, races and car models from the game and car containers) with the player's saved results
 * (player races and cities from the player container or the profile persistence). Most queries
 * first build a CupProgress with GetPlayerProgress, which tallies placings, pro scores, fuel, car
 * unlocks and upgrade unlocks for one cup. Completion checks, percentages and the game-wide totals
 * all read those tallies. Other helpers walk a cup's cities and races directly, skipping tutorial,
 * bonus or special entries. Nothing is cached, so each call reads the containers afresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.platform;
using com.branevia.retroracers.model.item.player.city;

public static class GameCompletionUtils
{
	/// <summary>
	/// Weights for the four terms of GetCupCompletionPercentage. They sum to 1.0, so the result
	/// stays between 0 and 1 while each ratio does.
	/// </summary>
	public struct ProgressionConfig
	{
		public static readonly float GoldThrophiesWeight = 0.6f; 
		public static readonly float ProScoreWeight = 0.2f;
		public static readonly float CarsUnlockedWeight = 0.1f; 
		public static readonly float UpgradesWeight = 0.1f; 
	}

	/// <summary>
	/// Fuel credited to FuelTotal for each ordinary (neither bonus nor special) race in
	/// GetPlayerProgress.
	/// </summary>
	private const int TOTAL_FUEL_PER_RACE = 10;
	private const float FUEL_ADDITIONAL_PERCENTAGE = 0.3f;

	public static List<PlayerRace> GetRacesFromCity(string p_cityId)
	{
		return GetRacesFromCity(GameItemContainer.Instance.GetGameItem<City>(p_cityId));
	}

	/// <summary>
	/// Returns only the races the player has a saved record for, in the city's race order. The list
	/// is empty when the player has no PlayerCity for this city.
	/// </summary>
	public static List<PlayerRace> GetRacesFromCity(City p_city)
	{
		PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItem<PlayerCity>(p_city.ItemId);
		List<PlayerRace> playerRaces = new List<PlayerRace>();

		if(playerCity == null)
		{
			return playerRaces;	
		}

		// Races without a PlayerRace are left out, so the result can be shorter than RacesIds.
		for (int i = 0; i < p_city.RacesIds.Count; i += 1)
		{
			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(p_city.RacesIds[i]);
			if (playerRace != null)
			{
				playerRaces.Add(playerRace);
			}
		}

		return playerRaces;
	}

	//returns vector where x is the number of completed races and y is the total number of races
	public static Vector2 GetCityCompletionRatio(string p_cityId)
	{
		return GetCityCompletionRatio(GameItemContainer.Instance.GetGameItem<City>(p_cityId));

	}

	//returns vector where x is the number of completed races and y is the total number of races
	public static Vector2 GetCityCompletionRatio(City p_city)
	{
		List<PlayerRace> playerRaces = GetRacesFromCity(p_city);
		int completedRaces = 0;
		// Starts from every race id, so races the player has never run still count toward the
		// total but can never count as completed.
		int totalRaces = p_city.RacesIds.Count;

		for (int i = 0; i < playerRaces.Count; i += 1)
		{
			// A played tutorial race is removed from the total and never counts as completed. For
			// example, 4 race ids with 1 played tutorial and 2 qualifying finishes give (2, 3).
			if (IsTutorialRace(playerRaces[i]))
			{
				totalRaces -= 1;
			}
			else if (HasCompletedRace(p_city, playerRaces[i]))
			{
				completedRaces += 1;
			}
		}

		return new Vector2(completedRaces, totalRaces);
	}

	/// <summary>
	/// A BestPosition of 0 never counts. In a bonus city the race needs a top-3 finish; in any
	/// other city a top-5 finish. A 4th place therefore counts in a normal city but not in a bonus
	/// city.
	/// </summary>
	static bool HasCompletedRace(City p_city, PlayerRace p_race)
	{
		bool completedRace = (p_race.BestPosition != 0);
		completedRace &= (p_city.IsBonus && p_race.BestPosition <= 3) ||
		                 (!p_city.IsBonus && !(p_race.BestPosition > 5));

		return completedRace;
	}

	private static bool IsTutorialRace(PlayerRace p_race)
	{
		return p_race.BaseGameItemId.Contains("tutorial");
	}

	public static float GetCupCompletionPercentage(string cupId)
	{
		return GetCupCompletionPercentage(GameItemContainer.Instance.GetGameItem<Cup>(cupId));
	}

	public static float GetCupCompletionPercentage(Cup cup)
	{
		CupProgress cupProgress = GetPlayerProgress(cup);

		// With 5 of 10 golds, all pro scores, 1 of 2 cars and no upgrades: 0.6*0.5 + 0.2*1 +
		// 0.1*0.5 + 0.1*0 = 0.55. A total of zero counts that term as fully done.
		float completion = ProgressionConfig.GoldThrophiesWeight * cupProgress.CalculateTrophyRatio() +
		                    ProgressionConfig.ProScoreWeight * SafeRatio(cupProgress.ProScores, cupProgress.ProScoreTotal) +
		                    ProgressionConfig.CarsUnlockedWeight * ((float)cupProgress.CarsUnlocked / (float)cupProgress.CarsTotal) +
		                    ProgressionConfig.UpgradesWeight * SafeRatio(cupProgress.UpgradesUnlocked, cupProgress.UpgradesTotal);

	    return completion;
	}

	private static float SafeRatio(int p_done, int p_total)
	{
		// A total of 0 returns 1, so a cup with nothing of that kind does not lower its
		// percentage.
		return p_total == 0 ? 1f : (float)p_done / (float)p_total;
	}

	public static bool IsCupGolden(Cup p_cup)
	{
		// Requires a PlayerCity for every city id, including special and tutorial ones, because
		// this check runs before those cities are skipped.
		for (int i = 0; i < p_cup.CityIds.Count; i += 1)
		{
			PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItem<PlayerCity>(p_cup.CityIds[i]);
			if (playerCity == null)
			{
				return false;
			}
			City city = GameItemContainer.Instance.GetGameItem<City>(p_cup.CityIds[i]);
			if(city.IsSpecial)
			{
				continue;
			}
			if (city.ItemId.Contains("tutorial"))
			{
				continue;
			}
			if (!IsCityGolden(city))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns the golden state of the first bonus city in the cup's list and ignores any later
	/// bonus city. It returns false when the cup has no bonus city.
	/// </summary>
	public static bool IsBonusCityGolden(Cup p_cup)
	{
		for (int i = 0; i < p_cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(p_cup.CityIds[i]);

			if (!city.IsBonus)
			{
				continue;
			}
			
			return  IsCityGolden(city);
			
		}
		return false;
	}

	/// <summary>
	/// Requires a first place in every race id. A missing record fails the check, and a city with
	/// no races counts as golden.
	/// </summary>
	public static bool IsCityGolden(City p_city)
	{
		for (int i = 0; i < p_city.RacesIds.Count; i += 1)
		{
			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(p_city.RacesIds[i]);

			if (playerRace == null || playerRace.BestPosition != 1)
			{
				return false;
			}
		}

		return true;
	}


	public static List<bool> GetCityCompletionList(City p_city)
	{
		List<PlayerRace> playerRaces = GetRacesFromCity(p_city);
		List<bool> raceCompletionResults = new List<bool>();

		for (int i = 0; i < playerRaces.Count; i += 1)
		{
			raceCompletionResults.Add(HasCompletedRace(p_city, playerRaces[i]));
		}

		return raceCompletionResults;
	}

	public static List<int> GetCityPositionList(City p_city)
	{
		List<PlayerRace> playerRaces = GetRacesFromCity(p_city);
		List<int> positionsResults = new List<int>();

		for (int i = 0; i < playerRaces.Count; i += 1)
		{
			positionsResults.Add(playerRaces[i].BestPosition);
		}

		return positionsResults;
	}

	/// <summary>
	/// Looks only at the first race of each bonus city across the whole game, so each city needs at
	/// least one race id or RacesIds[0] throws. Each bonus city with a top-3 finish there adds one.
	/// </summary>
	internal static int GetNumberOfDeservedUpgrades()
	{
		int upgrades = 0;
		var allCities = GameItemContainer.Instance.GetItemsOfType<City>();
		for(int i = 0; i < allCities.Count; i ++)
		{
			if (!allCities[i].IsBonus)
			{
				continue;
			}
			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(allCities[i].RacesIds[0]);
			if (playerRace == null)
			{
				continue;
			}
			if (playerRace.BestPosition <= 3 && playerRace.BestPosition != 0)
			{
				upgrades += 1;
			}

		}
		return upgrades;
	}

	public static TotalProgress GetPlayerTotalProgress()
	{
		TotalProgress totalProgress = new TotalProgress(); 

		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i += 1)
		{
			// Each cup's tally is folded in through TotalProgress.AddProgress.
			totalProgress.AddProgress(GetPlayerProgress(cups[i]));
		}

		return totalProgress;
	}


	public static CupProgress GetPlayerProgress(Cup p_cup)
	{
		CupProgress cup_progress = new CupProgress();

		// raceList and playerRaceList stay index-aligned because every race adds one entry,
		// possibly null when the player has no record for it.
		var raceList = GameItemUtils.GetAllRacesInCupExceptForSpecialRaces(p_cup);
		var playerRaceList = new List<PlayerRace>();
		raceList.ForEach((race) =>
		{
			playerRaceList.Add(PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(race.ItemId));
		});
		var firsts = 0;
		for (int i = 0; i < playerRaceList.Count; i += 1)
		{
			var playerRace = playerRaceList[i];
			var race = raceList[i];
			var city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
			
			if (playerRace != null)
			{
				// Only placings 1 to 5 are tallied. Any other BestPosition, including 0, adds
				// nothing.
				switch (playerRace.BestPosition)
				{
					case 1:
						cup_progress.FirstPlaces +=1;
						break;
					case 2:
						cup_progress.SecondPlaces += 1;
					break;
					case 3:
						cup_progress.ThirdPlaces += 1;
					break;
					case 4:
						cup_progress.FourthPlaces += 1;
					break;
					case 5:
						cup_progress.FifthPlaces += 1;
					break;
				}
			}


			// Special cities contribute only the placing tallies above, not cars, upgrades, pro
			// scores or fuel.
			if (city.IsSpecial)
			{
				Debug.Log("SPECIALLL");
			}
			else if (city.IsBonus)
			{
				// Each bonus race adds one possible car and one possible upgrade. A first place
				// unlocks the car, and a 1st to 3rd place unlocks the upgrade.
				cup_progress.CarsTotal += 1;
				cup_progress.UpgradesTotal += 1;

				if (playerRace != null && playerRace.BestPosition == 1)
				{
					cup_progress.CarsUnlocked += 1;
				}

				if (playerRace != null && 1 <= playerRace.BestPosition && playerRace.BestPosition <= 3)
				{
					cup_progress.UpgradesUnlocked += 1;
				}
			}
			else
			{
				// Ordinary races feed the pro score and fuel totals. Only ordinary-race wins go
				// into firsts.
				cup_progress.ProScoreTotal += 1;
				cup_progress.FuelTotal += TOTAL_FUEL_PER_RACE;

				if (playerRace != null)
				{
					cup_progress.FuelRemaining += playerRace.FuelRemaining;

					if (playerRace.HasProScore)
					{
						cup_progress.ProScores += 1;
					}
					
					if(playerRace.BestPosition == 1)
					{
						firsts += 1;
					}
				}
			}
		}

		// Adds one more car for the cup itself, which also keeps CarsTotal at least 1 so the
		// division in GetCupCompletionPercentage is never by zero.
		cup_progress.CarsTotal += 1;
		cup_progress.RaceCount = raceList.Count;
		// RaceCount includes bonus races but firsts does not. With 5 ordinary races and 1 bonus
		// race, RaceCount is 6, so all 5 ordinary races must be won to unlock this car.
		if (firsts >= cup_progress.RaceCount - 1)
		{
			cup_progress.CarsUnlocked += 1;
		}
		

		return cup_progress;
	}

	#region Determine if I completed the Cup spreads across 3 methods
	/// <summary>
	/// Sets p_cup even when the lookup fails, so callers get null alongside a false result.
	/// </summary>
	public static bool HasCompletedCupPro(string p_cupId, out Cup p_cup)
	{
		p_cup = GameItemContainer.Instance.GetGameItem<Cup>(p_cupId);

		if (p_cup == null)
		{
			return false;
		}
		
		return HasCompletedCupPro(p_cup);
	}

	public static bool HasCompletedCupPro(Cup p_cup)
	{
		CupProgress progress = GetPlayerProgress(p_cup);
		
		return HasCompletedCupPro(progress.RaceCount, progress.FirstPlaces, progress.ProScores, progress.ProScoreTotal,
		                          progress.CarsUnlocked, progress.CarsTotal, progress.UpgradesUnlocked, progress.UpgradesTotal);
	}

	public static bool HasCompletedCupPro(int p_raceCount, int p_goldTrophies, int p_proScores, int p_proScoresTotal,
	                                      int p_carsUnlocked, int p_carsTotal, int p_upgradesUnlocked, int p_upgradesTotal)
	{
		// FirstPlaces counts wins in bonus and special races too, so every race in RaceCount must
		// be won.
		bool goldTrophies = (p_goldTrophies == p_raceCount);
		bool proScores = (p_proScores == p_proScoresTotal);
		bool carsUnlocked = (p_carsUnlocked == p_carsTotal);
		bool upgradesUnlocked = (p_upgradesUnlocked == p_upgradesTotal);

		return goldTrophies && proScores && carsUnlocked && upgradesUnlocked;
	}

	/// <summary>
	/// Returns true when there are no cups.
	/// </summary>
	public static bool HasCompletedGame()
	{
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i += 1)
		{
			if (!HasCompletedCupPro(cups[i]))
			{
				return false;
			}
		}

		return true;
	}

	public static bool HasCompletedCup(string p_cupId, out Cup p_cup)
	{
		p_cup = GameItemContainer.Instance.GetGameItem<Cup>(p_cupId);
		
		if (p_cup == null)
		{
			return false;
		}
		
		return HasCompletedCup(p_cup);
	}

	/// <summary>
	/// Has the same conditions as HasCompletedCupPro except that pro scores are not required.
	/// </summary>
	public static bool HasCompletedCup(Cup p_cup)
	{
		CupProgress progress = GetPlayerProgress(p_cup);
		
		bool goldTrophies = (progress.FirstPlaces == progress.RaceCount);
		bool carsUnlocked = (progress.CarsUnlocked == progress.CarsTotal);
		bool upgradesUnlocked = (progress.UpgradesUnlocked == progress.UpgradesTotal);
		
		return goldTrophies && carsUnlocked && upgradesUnlocked;
	}

	#endregion
	#region Has All gold Trophies
	public static bool HasAllGoldInCup(Cup p_cup)
	{
		CupProgress progress = GetPlayerProgress(p_cup);

		bool goldTrophies = (progress.FirstPlaces == progress.RaceCount);

		return goldTrophies;
	}

	public static bool HasAllGoldInGame()
	{
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i += 1)
		{
			if (!HasAllGoldInCup(cups[i]))
			{
				return false;
			}
		}
		
		return true;
	}
	#endregion

	#region Determine if I finished the Cup spreads across 2 methods
	public static bool HasFinishedGame()
	{
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i += 1)
		{
			if (!HasFinishedCup(cups[i]))
			{
				return false;
			}
		}
		
		return true;
	}

	public static bool HasFinishedCup(string p_cupId, out Cup p_cup)
	{
		p_cup = GameItemContainer.Instance.GetGameItem<Cup>(p_cupId);

		if (p_cup == null)
		{
			return false;
		}
		
		return HasFinishedCup(p_cup);
	}

	public static bool HasFinishedCup(Cup p_cup)
	{
		// Only non-bonus races are checked. Each needs a saved record that passes the campaign
		// controller's HasPassedRace test.
		List<Race> races = GameItemUtils.GetAllRacesInCupExceptForSpecialRaces(p_cup);
		
		for (int i = 0; i < races.Count; i += 1)
		{
			Race race = races[i];
			
			if (GameItemContainer.Instance == null)
			{
				Debug.LogWarning("GameItemContainer is NULL, should not be");
			}

			City raceCity = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
			if (!raceCity.IsBonus)
			{
				PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(race.ItemId);
				
				if (playerRace == null || !Branevia.HorizonChase.NewUI.Component.BaseProgressController<Branevia.HorizonChase.NewUI.Component.CampaignProgressController>.HasPassedRace(playerRace))
				{
					return false;
				}
			}
		}
		
		return true;
		
	}
	
	public static bool HasFinishedCup100Percent(Cup cup)
	{
		// The difference from 1 must be smaller than Mathf.Epsilon, so in practice every weighted
		// term has to be complete.
		if (Mathf.Abs(GetCupCompletionPercentage(cup) - 1f) < Mathf.Epsilon) //to avoid floating point precision errors
		{
			return true;
		}
		
		return false;
	}
	#endregion

	/// <summary>
	/// Skips tutorial cities, cities whose cup id contains "ev_", and bonus cities, then returns
	/// true at the first remaining city the player has that is golden.
	/// </summary>
	public static bool HasAtLeastOneGoldenCity()
	{
		IEnumerable<PlayerCity> playerCities = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCity>();
		foreach (var pc in playerCities)
		{
			var city = GameItemContainer.Instance.GetGameItem<City>(pc.BaseGameItemId);
			if (city.ItemId.Contains("tutorial"))
			{
				continue;
			}
			if(city.CupId.Contains("ev_"))
			{
				continue;
			}
			if (city.IsBonus)
			{
				continue;
			}
			
			if (IsCityGolden(city))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns true as soon as any city the player has a PlayerCity for is a bonus city.
	/// </summary>
	public static bool HasAtLeastOneBonusCity()
	{
		IEnumerable<PlayerCity> playerCities = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCity>();
		foreach (var pc in playerCities)
		{
			var city = GameItemContainer.Instance.GetGameItem<City>(pc.BaseGameItemId);
			if (city.IsBonus)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Averages the cup percentages with equal weight per cup. With no cups the float division 0/0
	/// gives NaN.
	/// </summary>
	public static float GetGlobalCompletion()
	{
		List<Cup> cups = GameItemContainer.Instance.GetCupsList();
		float completion = 0;

		for (int i = 0; i < cups.Count; i += 1)
		{
			completion += GetCupCompletionPercentage(cups[i]); 
		}

		return completion / cups.Count;
	}

	/// <summary>
	/// Reads results through UserProfilePersistence and returns 1 at the first bonus city whose
	/// first race has a 1st to 3rd finish, so the result is only ever 0 or 1.
	/// </summary>
	public static int GetNumberOfUnlockedUpgradesInCup(Cup cup)
	{
		var cityIds = cup.CityIds;
		for (int i = 0; i < cityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cityIds[i]);
			if (city.IsBonus)
			{
				var res = UserProfilePersistence.Instance.GetPlayerRace(city.RacesIds.FirstOrDefault());
				if (res == null)
				{
					continue;
				}
				if (res.BestPosition <= 3 && res.BestPosition > 0)
				{
					return 1;
				}
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Unlike the pro-score count, this walks bonus and special cities too. It skips race ids
	/// containing "tutorial" or "porto_alegre", then counts first places.
	/// </summary>
	public static int GetNumberOfGoldTrophiesInCup(Cup cup)
	{
		int goldTrophies = 0;
		for (int i = 0; i < cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			List<string> raceIDs = city.RacesIds;
			for (int j = 0; j < raceIDs.Count; j += 1)
			{
				if (raceIDs[j].Contains("tutorial"))
				{
					continue;
				}
				if (raceIDs[j].Contains("porto_alegre"))
				{
					continue;
				}
				
				PlayerRace playerRace = UserProfilePersistence.Instance.GetPlayerRace(raceIDs[j]);
				if (playerRace == null)
				{
					continue;
				}
				if (playerRace.BestPosition == 1)
				{
					goldTrophies++;
				}
			}
		}
		return goldTrophies;
	}
	
	/// <summary>
	/// Counts pro scores in non-bonus cities only, skipping tutorial races and races without a
	/// saved record.
	/// </summary>
	public static int GetNumberOfProTrophiesInCup(Cup cup)
	{
		int goldTrophies = 0;
		for (int i = 0; i < cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			if (city.IsBonus)
			{
				continue;
			}
			List<string> raceIDs = city.RacesIds;
			for (int j = 0; j < raceIDs.Count; j += 1)
			{
				if (raceIDs[j].Contains("tutorial"))
				{
					continue;
				}
				
				PlayerRace playerRace = UserProfilePersistence.Instance.GetPlayerRace(raceIDs[j]);
				if (playerRace == null)
				{
					continue;
				}
				if (playerRace.HasProScore)
				{
					goldTrophies++;
				}
			}
		}
		return goldTrophies;
	}
	
	/// <summary>
	/// Counts possible golds from game data alone: every non-tutorial race in non-special cities,
	/// bonus cities included.
	/// </summary>
	public static int GetAllPossibleGoldsInCup(Cup cup)
	{
		int goldTrophies = 0;
		for (int i = 0; i < cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			if (city.IsSpecial)
			{
				continue;
			}
			
			List<string> raceIDs = city.RacesIds;
			for (int j = 0; j < raceIDs.Count; j += 1)
			{
				if (raceIDs[j].Contains("tutorial"))
				{
					continue;
				}

				goldTrophies++;
			}
		}
		return goldTrophies;
	}
	
	/// <summary>
	/// Counts the same races as GetAllPossibleGoldsInCup minus those in bonus cities, again from
	/// game data alone.
	/// </summary>
	public static int GetAllPossibleProScoresInCup(Cup cup)
	{
		int goldTrophies = 0;
		for (int i = 0; i < cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			if (city.IsBonus)
			{
				continue;
			}
			if (city.IsSpecial)
			{
				continue;
			}
			
			List<string> raceIDs = city.RacesIds;
			for (int j = 0; j < raceIDs.Count; j += 1)
			{
				if (raceIDs[j].Contains("tutorial"))
				{
					continue;
				}
				
				goldTrophies++;
			}
		}
		return goldTrophies;
	}
	
	public static int GetGlobalNumberOfGold()
	{
		int goldTrophies = 0;
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i += 1)
		{
			goldTrophies += GetNumberOfGoldTrophiesInCup(cups[i]);
		}

		return goldTrophies;
	}

	#region car unlock functions 

	public enum CarUnlockCondition
	{
		Currency,
		Victory,
		Custom
	}

	/// <summary>
	/// The checks run in order of precedence: a non-empty custom key wins over a token cost, and a
	/// token cost of 0 falls through to Victory.
	/// </summary>
	public static CarUnlockCondition GetCarUnlockCondition(string carId)
	{
		if (!string.IsNullOrEmpty(CarModelDataList.Instance.GetCarModelById(carId).CustomUnlockKey))
			return CarUnlockCondition.Custom;

		if (CarModelDataList.Instance.GetCarModelById(carId).TokenCost != 0)
			return CarUnlockCondition.Currency;

		return CarUnlockCondition.Victory;
	}

	public static int GetCarUnlockingCost(string carId)
	{
		return CarModelDataList.Instance.GetCarModelById(carId).TokenCost;
	}

	public static string GetCarUnlockingCup(string carId)
	{
		return CarModelDataList.GetCarUnlockingCup(carId);
	}

	public static string GetCarUnlockCustomKey(string carId)
	{
		return CarModelDataList.Instance.GetCarModelById(carId).CustomUnlockKey;
	}

	public static CarModel.IconToUseUnlock GetIconToUseUnlock(string carId)
    {
	    return CarModelDataList.Instance.GetCarModelById(carId).IconToUse;
	}

	#endregion
	
	#region cup completion numbers functions

	public static int GetCupRoundedCompletionPercentage(Cup cup)
	{
		float completion = GetCupCompletionPercentage(cup);
		// The small offset keeps a product such as 54.9999 from flooring to 54 when the value
		// should be 55.
		return Mathf.FloorToInt((completion * 100) + 0.001f);
	}

	public static int GetAllCarsAvailableInCup(Cup cup)
	{
		// Counts the car models, outside the ignored set, whose UnlockedBy equals this cup's id.
		return CarModelDataList.Instance.CarModelsExceptIgnored.FindAll(x => x.UnlockedBy == cup.ItemId).Count;
	}

	public static int GetNumberOfUnlockedCarsInCup(Cup cup)
	{
		return CarModelDataList.Instance.CarModelsExceptIgnored.FindAll(x =>
		                                                                	x.UnlockedBy == cup.ItemId && UserProfilePersistence.Instance.HasUnlockedCar(x)).Count;
	}

	#endregion

	#region last city

	public static bool IsThisLastCity(string cityId)
	{
		return GameItemContainer.Instance.LastCity == cityId;
	}

	public static bool IsLastCityAvailable()
	{
		// The last city is available once the token balance is at least its cost; equal amounts
		// qualify.
		return UserProfilePersistence.Instance.UserProfile.NumberOfTokens >= GameItemContainer.Instance.LastCityCost;
	}

	#endregion
}
