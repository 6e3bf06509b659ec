/*
 * Keeps a saved player profile in line with the game's unlock rules: it recomputes the token
 * total, drops races no longer in the game data, and grants every cup, city, race, car, tournament
 * level, endurance mode, rookie item and extra the profile has earned. Validate drives one pass in
 * a fixed order: tokens are computed first because cup, city and car unlocks are gated by them,
 * and the profile is committed last. Cups cascade into cities and cities into races, and unlock
 * triggers route reward ids through UnlockById. The GiveAll methods bypass the rules and grant
 * everything at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;
using Branevia.HorizonChase;
using Branevia.HorizonChase.LiveTrials;
using System;
using Branevia.HorizonChase.Model.Game;

public static class PlayerItemValidator
{
	/// <summary>
	/// Invoked once per Validate pass with the token total, after all unlocks are applied but
	/// before the total is stored on the profile.
	/// </summary>
	public static Action<int> OnValidate;

	/// <summary>
	/// Worst finishing position that still counts as won when unlocking the next race, and the last
	/// position that earns tokens.
	/// </summary>
	public const int MIN_RACE_POSITION_REQUIREMENT = 5;
	/// <summary>
	/// Worst best-position in a tournament cup that unlocks the next cup at the same difficulty.
	/// </summary>
	public const int MIN_BONUS_RACE_POSITION_REQUIREMENT = 3;

	private static bool _gaveAllItems;

	public static void Validate(bool p_notifyChanges = true)
	{
		if (UserProfilePersistence.Instance.UserProfile == null)
		{
			return;
		}

		// Order matters: races are pruned after tokens are summed, and every Validate step reads
		// the container refreshed by RemoveDeprecatedRaces.
		RemoveDLCData();
		int tokens = GetUpdatedNumberOfTokens();

		RemoveDeprecatedRaces();

		ValidateCups(tokens);
		ValidateCars(tokens);
		ValidateUpgrades();
		ValidateUnlockTriggers();
		ValidateLiveTrialsRaces();
		ValidateRookieMode();
		
		OnValidate.SafeCall(tokens);

		UserProfilePersistence.Instance.SetNumberOfTokens(tokens, p_notifyChanges);
		UserProfilePersistence.Instance.CommitProfile();
	}

    private static void ValidateRookieMode()
    {
		// Rookie progress lives in its own user data, apart from the main cup and city lists.
		RookieExtraCampaignData rookieData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;
		if (rookieData == null)
		{
			Debug.LogError("Not able to validate Rookie Mode");
			return;
		}
		var rookieUserData = UserProfilePersistence.Instance.UserProfile.RookieModeUserData;
		// Stops one short of the end because each completed cup unlocks the one after it. With 4
		// cups, cups 0 to 2 are checked and can unlock cups 1 to 3.
		for (int i = 0; i < rookieData.CampaignCups.Count - 1; i++)
		{
			bool cupCompleted = rookieData.HasCompletedAllRacesInCup(rookieData.CampaignCups[i].ItemId);
			if (cupCompleted)
			{
				var nextCup = rookieData.CampaignCups[i + 1];
				if (!rookieUserData.HasPlayerUnlockedRookieCup(nextCup))
				{
					var rookieCup = new com.branevia.retroracers.model.item.player.cup.PlayerCup(nextCup);
					rookieUserData.Cups.Add(rookieCup);
				}
			}
		}
		var saveData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaign.RookieModeCampaign);
		// City i+1 unlocks once race i of the rookie race list has a best position from 1 to 19,
		// with 0 meaning never finished. Cities at odd i are added with their animation and
		// notification already marked as seen.
		for (int i = 0; i < rookieData.CampaignCities.Count - 1; i++)
		{
			var raceId = rookieData.Configuration.RaceList[i].RaceItemId;
			var raceData = saveData.GetRaceData(raceId);
			if (raceData.BestPosition < 20 && raceData.BestPosition != 0)
			{
				var city = rookieData.CampaignCities[i + 1];
				if (!rookieUserData.HasPlayerUnlockedRookieCity(city))
				{
					var rookieCity = new com.branevia.retroracers.model.item.player.city.PlayerCity(city);
					if (i % 2 != 0)
					{
						rookieCity.SetUnlockAnimationAsSeen();
						rookieCity.SetUnlockNotificationAsSeen();
					}
					rookieUserData.Cities.Add(rookieCity);
				}
			}
		}	
		// The first rookie cup and city are always granted, silently, so a fresh profile has a
		// starting point.
		if(!rookieUserData.HasPlayerUnlockedRookieCup(rookieData.CampaignCups[0]))
		{
			var rookieCup = new com.branevia.retroracers.model.item.player.cup.PlayerCup(rookieData.CampaignCups[0]);
			rookieCup.SetUnlockAnimationAsSeen();
			rookieCup.SetUnlockNotificationAsSeen();
			rookieUserData.Cups.Add(rookieCup);
		}

		if (!rookieUserData.HasPlayerUnlockedRookieCity(rookieData.CampaignCities[0]))
		{
			var rookieCity = new com.branevia.retroracers.model.item.player.city.PlayerCity(rookieData.CampaignCities[0]);
			rookieCity.SetUnlockAnimationAsSeen();
			rookieCity.SetUnlockNotificationAsSeen();
			rookieUserData.Cities.Add(rookieCity);
		}

    }

    private static void RemoveDLCData()
    {
    }

    private static void RemoveDeprecatedRaces()
	{
		List<PlayerRace> races = UserProfilePersistence.Instance.UserProfile.Races;

		// Removing at i and then decrementing i makes the loop re-check the element that shifted
		// into slot i.
		for (int i = 0; i < races.Count; i++)
		{
			Race race = GameItemContainer.Instance.GetGameItem<Race>(races[i].BaseGameItemId);
			if (race == null)
			{
				races.RemoveAt(i--);
			}
		}

		// Rebuilds the item container so later lookups no longer see the removed races.
		PlayerItemContainer.Instance.UpdateContainer();
	}

	private static void ValidateCars(int tokens)
	{
		// Cleared first, so after this pass the field holds only a car granted with an animation
		// during this call, or stays null.
		UserProfilePersistence.Instance.LastCarUnlockedId = null;

		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i++)
		{
			// A cup's prize car is given only when the cup counts as golden. Its bonus city's
			// prize car is checked separately, using the bonus-city golden rule.
			if (!string.IsNullOrEmpty(cups[i].PrizeCar) && GameCompletionUtils.IsCupGolden(cups[i]))
			{
				GiveCar(cups[i].PrizeCar);
			}

			City bonusCity = GetBonusCity(cups[i]);

			if (bonusCity != null && !string.IsNullOrEmpty(bonusCity.PrizeCar) && GameCompletionUtils.IsBonusCityGolden(cups[i]))
			{
				GiveCar(bonusCity.PrizeCar);
			}
		}

		UnlockCarsWithTokens(tokens);
	}

	private static void UnlockCarsWithTokens(int tokens)
	{
		// Cars with a zero TokenCost are not granted by this loop. Every other car is granted once
		// the total reaches its cost. For example, 120 tokens unlock a car costing 100 but not one
		// costing 150.
		IList<CarModel> cars = CarModelDataList.Instance.CarModelsExceptIgnored;
		for (int i = 0; i < cars.Count; i++)
		{
			if(cars[i].TokenCost == 0)
			{
				continue;
			}
			if (tokens >= cars[i].TokenCost)
			{
				GiveCar(cars[i].ItemId);
			}
		}
	}

	/// <summary>
	/// Single-car form of UnlockCarsWithTokens. It does nothing for an unknown id, an ignored car,
	/// or a car with zero cost.
	/// </summary>
	public static void UnlockCarWithToken(int tokens, string itemId)
	{
		CarModel carModel = CarModelDataList.Instance.CarModelsExceptIgnored.FirstOrDefault(c => c.ItemId == itemId);
		if(carModel == null || carModel.TokenCost == 0)
		{
			return;
		}
		if (tokens >= carModel.TokenCost)
		{
			GiveCar(carModel.ItemId);
		}
	}

	private static void ValidateUpgrades()
	{
		// Only sets a pending flag and grants no upgrade. With 4 deserved upgrades and 3 owned,
		// the flag is true.
		int numberOfDeservedUpgrades = GameCompletionUtils.GetNumberOfDeservedUpgrades();
		int numberOfPlayerUpgradesRecevied = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>().Count();

		bool hasPending = numberOfDeservedUpgrades > numberOfPlayerUpgradesRecevied;

		// Passed false, presumably to suppress change notification, as Validate does for tokens.
		UserProfilePersistence.Instance.SetPendingUpgrade(hasPending, false);
	}

	public static void RefreshDeservedUpgrades()
	{
		// Runs before the local check so the deserved count already reflects that call.
		DemoRetailManager.ValidateUpgrades();

		ValidateUpgrades();
	}

	private static City GetBonusCity(Cup cup)
	{
		// Returns the first city in the cup's list flagged as a bonus, or null if there is none.
		for (int i = 0; i < cup.CityIds.Count; i++)
		{
			var city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			if(city.IsBonus)
			{
				return city;
			}
		}
		return null;
	}

	public static void GiveCar(string carId, bool showUnlockAnim = true, bool save = true)
	{
		if(string.IsNullOrEmpty(carId))
		{
			return;
		}

		// Cars already owned are left untouched, so granting is idempotent and keeps the original
		// unlock state.
		if(PlayerItemContainer.Instance.HasPlayerItem(carId))
		{
			return;
		}

		// An animated unlock also reports telemetry and becomes the car shown as last unlocked. A
		// silent unlock is stored with its animation already seen.
		if (showUnlockAnim) 
		{
			TelemetryManager.DispatchCarUnlocked(carId);
			UserProfilePersistence.Instance.LastCarUnlockedId = carId;
		}

		CarModel model = CarModelDataList.Instance.GetNamedModel(carId);
		PlayerCarModel playerModel = new PlayerCarModel(model);

		if(!showUnlockAnim)
		{
			playerModel.SetUnlockAnimationAsSeen();
		}

		// The save flag lets bulk grants such as GiveAllCarsExceptDlcOnes skip saving after each
		// car.
		UserProfilePersistence.Instance.AddPlayerCarModelToUserProfile(playerModel, save);
	}

	public static void GiveAllItems(bool seenUnlockAnimation = false)
	{ 
		// Grants everything in sequence, then marks the unlock animation as seen on the profile
		// and rebuilds the container once at the end.
		_gaveAllItems = true;

		GiveAllCups (seenUnlockAnimation);
		GiveAllCarsExceptDlcOnes();
		GiveAllUpgrades();
		GiveAllModes();
		GiveAllExtras ();
		UserProfilePersistence.Instance.SetSeenUnlockAnimation();
		PlayerItemContainer.Instance.UpdateContainer();
	}

    private static void GiveAllExtras()
    {
		UserProfilePersistence.Instance.GiveExtraUnlockable(ExtraUnlockable.RetroMode, true);
		UserProfilePersistence.Instance.GiveExtraUnlockable(ExtraUnlockable.MirrorMode, true);
		UserProfilePersistence.Instance.GiveExtraUnlockable(ExtraUnlockable.TitleScreenMakeover, true);
    }

	public static void GiveExtra(string unlockable)
	{
		UserProfilePersistence.Instance.GiveExtraUnlockable(unlockable, false);
	}

	public static void GiveAllUpgrades()
	{
		List<Upgrade> upgrades = GameItemContainer.Instance.GetItemsOfType<Upgrade>();
		foreach (Upgrade upgrade in upgrades)
		{
			// Upgrades whose id contains "upgrade_tournament" are left out of the bulk grant.
			if (!upgrade.ItemId.Contains("upgrade_tournament"))
			{
				GiveUpgrade(upgrade);
			}
		}
	}

	public static void GiveAllCarsExceptDlcOnes()
	{
		CarModelDataList cardModelList = CarModelDataList.Instance;
		List<CarModel> cars = cardModelList.CarModelsExceptIgnoredAndDLC();
		for (int i = 0; i < cars.Count; i++) 
		{
			GiveCar(cars[i].ItemId, false, false);
		}
	}

	public static void GiveAllCups(bool seenUnlockAnimation = false)
	{
		var tournamentData = TournamentConfigData.Instance.CupsData;
		for(int i = 0; i < tournamentData.Count; i++)
		{
			// Unlocks each configured campaign cup for the tournament difficulties listed in its
			// config.
			UserProfilePersistence.Instance.UnlockCupForTournament(tournamentData[i].CampaignCupId, tournamentData[i].Difficulties, false, false, 1, false);
		}

		UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Easy);
        UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Medium);
        UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Hard);

		UserProfilePersistence.Instance.UnlockLiveTrialsMode(false);

		// Tournament cups and the current live trials data get both flags marked as seen, so the
		// bulk grant shows no unlock popups.
		foreach (var tournamentCup in UserProfilePersistence.Instance.UserProfile.TournamentCups)
        {
	        tournamentCup.SetUnlockAnimationAsSeen();
            tournamentCup.SetUnlockNotificationAsSeen();
        }
		
		UserProfile.LiveTrialsData liveTrialsData = UserProfilePersistence.Instance.UserProfile.CurrentLiveTrialsData;
		if (liveTrialsData != null)
		{
			liveTrialsData.SetUnlockAnimationAsSeen();
			liveTrialsData.SetUnlockNotificationAsSeen();
		}

		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
		for (int i = 0; i < cups.Count; i++)
		{
			// Reuses an existing player cup, so seenUnlockAnimation also applies to cups the
			// player already had. For races, it affects only newly created ones.
			PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cups[i].ItemId);
			if (playerCup == null)
			{
			    playerCup = new PlayerCup(cups[i]);
				UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, false, true);
			}

			if (seenUnlockAnimation)
			{
				playerCup.SetUnlockAnimationAsSeen();
			}
		}

		List<City> cities = GameItemContainer.Instance.GetItemsOfType<City>();
		for (int i = 0; i < cities.Count; i++)
		{
			PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItem<PlayerCity>(cities[i].ItemId);
			if (playerCity == null)
			{
				playerCity = new PlayerCity(cities[i]);
				UserProfilePersistence.Instance.AddPlayerCityToUserProfile(playerCity, false);
			}
		}

		List<Race> races = GameItemContainer.Instance.GetItemsOfType<Race>();
		for (int i = 0; i < races.Count; i++)
		{
			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(races[i].ItemId);
			if (playerRace == null)
			{
				playerRace = new PlayerRace(races[i]);
				UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(playerRace, false);
				
				if (seenUnlockAnimation)
				{
					playerRace.SetUnlockAnimationAsSeen();
				}
			}
		}


	}

	public static void GiveAllModes()
	{
		// Grants every tournament level, all three endurance modes and live trials, then marks
		// their unlock animations and notifications as seen.
		var tournamentData = TournamentConfigData.Instance.CupsData;
		for(int i = 0; i < tournamentData.Count; i++)
		{
			UserProfilePersistence.Instance.UnlockCupForTournament(tournamentData[i].CampaignCupId, tournamentData[i].Difficulties, false, false, 1, false);
		}

		UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Easy);
        UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Medium);
        UserProfilePersistence.Instance.UnlockTournamentMode(UserProfile.ETournamentMode.Hard);

		UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.Races12, false);
		UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.Races36, false);
		UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.RacesAll, false);

		UserProfilePersistence.Instance.UnlockLiveTrialsMode(false);

		foreach (var tournamentCup in UserProfilePersistence.Instance.UserProfile.TournamentCups)
        {
	        tournamentCup.SetUnlockAnimationAsSeen();
            tournamentCup.SetUnlockNotificationAsSeen();
        }
		
		foreach (var endurance in UserProfilePersistence.Instance.UserProfile.Endurances)
		{
			endurance.SetUnlockAnimationAsSeen();
			endurance.SetUnlockNotificationAsSeen();
		}
	}

	public static void GiveUpgrade(Upgrade upgrade)
	{
		// Skipped when the player already owns the upgrade, so repeated calls add nothing.
		if (!PlayerItemContainer.Instance.HasPlayerItem(upgrade.ItemId))
		{
			PlayerUpgrade playerUpgrade = new PlayerUpgrade(upgrade);
			UserProfilePersistence.Instance.AddPlayerUpgradeToUserProfile(playerUpgrade, false);
		}
	}

	private static void CheckTournamentCupUnlock(UserProfile.ETournamentMode difficulty, Cup cup, Cup previousCup)
	{
		// A position of 0 means the previous cup was never finished at this difficulty. Positions
		// 1 to 3 unlock the next cup, and 4 or worse does not.
		int previousCupPosition = UserProfilePersistence.Instance.GetBestPositionInTournament(previousCup.ItemId, difficulty);
		if (previousCupPosition > 0 && previousCupPosition <= MIN_BONUS_RACE_POSITION_REQUIREMENT)
		{
			UserProfilePersistence.Instance.UnlockCupForTournament(cup.ItemId, difficulty, true, false, 1, false);
		}
	}

	private static bool ValidateCups(int tokens)
	{
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();

		bool anyRewards = false;
		for (int i = 0; i < cups.Count; i++)
		{
			Cup cup = cups[i];

			// Runs before the token check below, so tournament unlocks follow campaign order and
			// ignore the cup's token cost.
			if(i > 0)
			{
				Cup previousCup = cups[i-1];

				CheckTournamentCupUnlock(UserProfile.ETournamentMode.Easy, cup, previousCup);
                CheckTournamentCupUnlock(UserProfile.ETournamentMode.Medium, cup, previousCup);
                CheckTournamentCupUnlock(UserProfile.ETournamentMode.Hard, cup, previousCup);
			}
			
			// Cups costing more than the current total are skipped entirely, including their
			// cities.
			if(cup.TokenCost > tokens)
			{
				continue;
			}

			PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cups[i].ItemId);
			// Ids containing "ev_" count as event cups. They are added with a different flag, send
			// no telemetry, and never become LastUnlockedCup.
			bool isEventCup = cup.ItemId.Contains("ev_");

			if (playerCup == null)
			{
                if (isEventCup)
                {
                    anyRewards = true;
                    playerCup = new PlayerCup(cup);

                    UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, true, true);
                    Debug.Log(string.Format("Giving event PlayerCup:{0}", cup.ItemId));

                }
                else
				{
                    anyRewards = true;
                    playerCup = new PlayerCup(cup);

                    UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, false, true);
                    Debug.Log(string.Format("Giving PlayerCup:{0}", cup.ItemId));

                    // This one cup is stored with its unlock animation already marked as seen.
                    if (cup.ItemId == "01_california") 
                    {
                        playerCup.SetUnlockAnimationAsSeen();
                    }

                    TelemetryManager.DispatchCupUnlocked(cup.ItemId);
                }
			}

			// Set on every affordable non-event cup, so it ends as the last such cup in list
			// order.
			if(!isEventCup)
			{
                UserProfilePersistence.Instance.UserProfile.LastUnlockedCup = cup.ItemId;
            }

            // Cities are revisited even for cups the player already owned, so newly affordable
            // cities and earned races still get added.
            anyRewards = ValidateCities(cups[i], tokens) || anyRewards;
		}
		return anyRewards;
	}

	/// <summary>
	/// Trigger-driven cup unlock. Unlike ValidateCups, it ignores token cost and grants all of the
	/// cup's cities.
	/// </summary>
	private static void UnlockCup(Cup cup, bool showUnlockAnim = true)
	{
		PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cup.ItemId);
		bool isEventCup = cup.ItemId.Contains("ev_");
        if (playerCup == null)
        {
            if (isEventCup)
            {
                playerCup = new PlayerCup(cup);
                UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, true, true);
            }
            else
            {
                playerCup = new PlayerCup(cup);
                UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, false, true);
                if(!showUnlockAnim)
                {
                    // When showUnlockAnim is false the animation is marked as seen, the same way
                    // GiveCar treats the flag.
                    playerCup.SetUnlockAnimationAsSeen();
                }

                TelemetryManager.DispatchCupUnlocked(cup.ItemId);
            }
        }

        if (!isEventCup)
        {
            UserProfilePersistence.Instance.UserProfile.LastUnlockedCup = cup.ItemId;
        }

        // Zero tokens with the override flag set makes ValidateCities skip its token check and add
        // every city in the cup.
        ValidateCities(cup, 0, true);
	}

	public static bool ValidateCities(Cup cup, int p_tokens, bool overrideUnlockFirstRace = false)
	{
		bool anyRewards = false;
		for (int i = 0; i < cup.CityIds.Count; i++)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);
			// The override bypasses the token gate. Without it, a city costing more than p_tokens
			// and its races are skipped.
			if (city.TokenCost > p_tokens && !overrideUnlockFirstRace)
			{
				continue;
			}

			PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItem<PlayerCity>(city.ItemId);
			if (playerCity == null)
			{
				anyRewards = true;
				playerCity = new PlayerCity(city);
				UserProfilePersistence.Instance.AddPlayerCityToUserProfile(playerCity, true);
			}

			// Races are checked even when the city was already owned, so a newly won race unlocks
			// the next one on a later pass.
			anyRewards = ValidateRaces(city) || anyRewards;
		}
		return anyRewards;
	}

	private static bool ValidateRaces(City p_city)
	{
		bool anyRewards = false;
		for (int i = 0; i < p_city.RacesIds.Count; i++)
		{
			Race race = GameItemContainer.Instance.GetGameItem<Race>(p_city.RacesIds[i]);

			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(race.ItemId);
			if(playerRace != null)
			{
				continue;
			}

			// Previous race
			Race previousRace = GameItemContainer.Instance.GetGameItem<Race>(p_city.RacesIds[Mathf.Clamp(i - 1, 0, p_city.RacesIds.Count)]);
			PlayerRace previousPlayerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(previousRace.ItemId);
			// Won means a best position from 1 to 5, where 0 means never finished. Winning race
			// i-1 unlocks race i on this pass only, so a streak of wins unlocks one race per
			// earlier win.
			bool previousRaceWasWon = previousPlayerRace != null && previousPlayerRace.BestPosition != 0 && !(previousPlayerRace.BestPosition > MIN_RACE_POSITION_REQUIREMENT);

			// Unlock condition
			if (i == 0 || previousRaceWasWon)
			{
				anyRewards = true;
				playerRace = new PlayerRace(race);
				//give the animation when unlock city
				if (!p_city.IsBonus)
				{
					playerRace.SetUnlockAnimationAsSeen();
				}
				UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(playerRace, true);
			}
		}
		return anyRewards;
	}

	public static int GetTokensCollected(string p_raceId, int p_position)
	{
		// Positions outside 1 to 5 earn nothing, as do unknown race ids.
		if(p_position < 1 || p_position > MIN_RACE_POSITION_REQUIREMENT)
		{
			return 0;
		}

		Race race = GameItemContainer.Instance.GetGameItem<Race>(p_raceId);
		if(race == null)
		{
			return 0;
		}

		int prize = race.TokenPrize;

		
		// Each place below first loses a fifth of the prize, using integer division. For a prize
		// of 100: 1st gets 100, 3rd gets 100 - 2*100/5 = 60, and 5th gets 20. For a prize of 7,
		// 2nd gets 7 - 7/5 = 6.
		return Mathf.Clamp(prize - ((p_position-1) * prize / MIN_RACE_POSITION_REQUIREMENT), 0, prize);
	}

	public static int GetUpdatedNumberOfTokens()
	{
		int numberOfTokens = 0;

		var playerRaces = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerRace>();
		foreach(PlayerRace playerRace in playerRaces)
		{
			// Side effect: stores each owned race's earned tokens, based on its best position.
			int raceTokens = GetTokensCollected(playerRace.BaseGameItemId, playerRace.BestPosition);
			playerRace.TokensCollected = raceTokens;

			// The running total adds each race's BaseScore and FuelRemaining.
			numberOfTokens += playerRace.BaseScore + playerRace.FuelRemaining;
		}

		return numberOfTokens;
	}

	public static void ValidateProScore(Race p_race, int p_tokensEarned, int p_coinsCollected)
	{
		// A pro score needs at least the full token prize and every coin. Races in special cities
		// and races the player doesn't own are never flagged.
		if (p_tokensEarned >= p_race.TokenPrize && p_coinsCollected >= p_race.NumberOfCoins)
		{
			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(p_race.ItemId);
			City city = GameItemContainer.Instance.GetGameItem<City>(p_race.CityId);

			if (playerRace != null && !city.IsSpecial)
			{
				playerRace.HasProScore = true;
			}
		}
	}

	private static void ValidateUnlockTriggers()
	{
		var unlockTriggers = GameItemContainer.Instance.UnlockTriggers();
		for(int i = 0; i < unlockTriggers.Count; i++)
		{
			var trigger = unlockTriggers[i];
			if(trigger.Validate())
			{
				for(int j = 0; j < trigger.RewardId.Length; j++)
				{
					// Triggers whose rule is StartUnlocked grant their rewards silently. All
					// others play the unlock animation.
					UnlockById(trigger.RewardId[j], trigger.Rule != UnlockRule.RuleEnum.StartUnlocked);
				}
			}
		}
	}

	public static void ValidateLiveTrialsRaces()
	{
		// Does nothing outside play mode or when no live trials season is loaded.
		if (!Application.isPlaying || LiveTrialsSeason.Instance == null)
		{
			return;
		}

		foreach (var liveTrialsRace in LiveTrialsSeason.Instance.RaceList)
		{
			// Races whose unlock condition has no entry in the rule dictionary are never unlocked.
			if (UnlockRule.RuleDictionary.TryGetValue(liveTrialsRace.UnlockCondition, out Func<bool> function) && function())
			{
				UserProfilePersistence.Instance.UnlockLiveTrialsRace(liveTrialsRace.RaceItemId);
			}
		}
	}

	/// <summary>
	/// Resolves a reward id by trying each kind in turn: car, campaign cup, tournament, endurance,
	/// live trials, then extra. The first match returns, so an id containing "tournament" never
	/// reaches the endurance check.
	/// </summary>
	private static void UnlockById(string rewardId, bool showUnlockAnim)
	{
		//is a car
		bool isCar = CarModelDataList.Instance.CarModelsExceptIgnored.Any(c => c.ItemId == rewardId);
		if (isCar)
		{
			GiveCar(rewardId, showUnlockAnim);
			return;
		}

		//is a cup
		Cup cupForUnlock = GameItemContainer.Instance.GetCupsList().FirstOrDefault(c => c.ItemId == rewardId);
		if(cupForUnlock != null)
		{
			UnlockCup(cupForUnlock, showUnlockAnim);
			return;
		}

		//is a tournament or tourmanet level
		bool isTournament = rewardId.Contains("tournament");
		bool isAll = rewardId.Contains("all");
		if(isTournament)
		{
			// A tournament id ends with the difficulty, preceded by the word tournament and the
			// cup id. For "a_b_tournament_hard", the difficulty is "hard", parsed
			// case-insensitively, and the cup id is "a_b".
			string[] subStrings = rewardId.Split('_');
			string difficultyString = subStrings[subStrings.Length - 1];
			string cupId = BuildCupId(rewardId);

			UserProfile.ETournamentMode difficulty = (UserProfile.ETournamentMode)Enum.Parse(typeof(UserProfile.ETournamentMode), difficultyString, true);
			UserProfilePersistence.Instance.UnlockTournamentMode(difficulty);
			
			List<string> cupsToUnlock = new List<string>();
			if (isAll)
			{
				// An id containing "all" unlocks every configured cup whose difficulty flags
				// include this difficulty, not just the named cup.
				cupsToUnlock.AddRange(TournamentConfigData.Instance.CupsData.Where(cupData => (cupData.Difficulties & difficulty) != 0).Select(cupData => cupData.CampaignCupId));
			}
			else
			{
				cupsToUnlock.Add(cupId);
			}

			for(int i = 0; i < cupsToUnlock.Count; i++)
			{
				// Only the first cup in the list gets the unlock animation, so a bulk unlock shows
				// a single animation.
				UserProfilePersistence.Instance.UnlockCupForTournament(cupsToUnlock[i], difficulty, showUnlockAnim && i == 0, false, 1, false);
			}
			return;
		}

		//is a endurance mode
		bool isEndurance = rewardId.Contains("endurance");
		if(isEndurance)
		{
			string[] subStrings = rewardId.Split('_');
			// The last underscore segment picks the endurance mode. Any other suffix unlocks
			// nothing, but still returns.
			switch (subStrings[subStrings.Length - 1])
			{
				case "racesall":
					UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.RacesAll, true);
					break;
				case "races36":
					UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.Races36, true);
					break;
				case "races12":
					UserProfilePersistence.Instance.UnlockEnduranceMode(UserProfile.EEnduranceMode.Races12, true);
					break;
			}
			return;
		}

		bool isLiveTrials = rewardId.Contains("livetrials");
		if(isLiveTrials)
		{
			// Live trials ids don't return here, so the extra lookup below still runs for them.
			UserProfilePersistence.Instance.UnlockLiveTrialsMode(true);
		}

		//is an extra
		var extra = GameItemContainer.Instance.GetGameItem<ExtraUnlockable>(rewardId);
		if(extra != null)
		{
			UserProfilePersistence.Instance.GiveExtraUnlockable(rewardId, false);
		}
	}

	private static string BuildCupId(string rewardId)
	{
		string[] subStrings = rewardId.Split('_');
		string cupId = string.Empty;
		// Joins every segment except the last two with underscores. For "x_y_z_tournament_easy",
		// that gives "x_y_z". An id with two or fewer segments gives an empty string.
		for(int i = 0; i < subStrings.Length - 2; i++)
		{
			if(i == subStrings.Length - 3)
			{
				cupId += subStrings[i];
			}
			else
			{
				cupId += subStrings[i] + "_";
			}
		}
		return cupId;
	}
}

/// <summary>
/// A serializable pair of an unlock rule and the reward ids it grants. The unlock-trigger pass in
/// PlayerItemValidator reads them from the game item container.
/// </summary>
[Serializable]
public class UnlockTrigger
{
	public UnlockRule.RuleEnum Rule;
	public string[] RewardId;

	public UnlockTrigger(UnlockRule.RuleEnum rule, string[] rewardId)
	{
		Rule = rule;
		RewardId = rewardId;
	}

	public bool Validate()
	{
		// A rule with no registered function never fires, so its rewards stay locked.
		if(UnlockRule.RuleDictionary.TryGetValue(Rule, out Func<bool> function))
		{
			return function();
		}
		return false;
	}
}
