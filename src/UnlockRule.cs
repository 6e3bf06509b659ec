/*
 * Maps each unlock rule enum value to a parameterless predicate, so callers can look up a rule and
 * call it to learn whether it is met. The map is built lazily on the first read of RuleDictionary,
 * and calling Init again replaces it with a fresh one. Most predicates read best positions or cup
 * unlocks from UserProfilePersistence.Instance. BeatWorldTour instead inspects the game mode and
 * race held in StaticData. Where a rule compares positions itself, gold means a best position of
 * exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using com.branevia.retroracers.model.item.game.cup;
using Branevia.HorizonChase.Model.Game;

public static class UnlockRule
{
	/// <summary>
	/// Each value gets exactly one Add in Init. A new value needs its own entry there, or looking
	/// it up in RuleDictionary fails.
	/// </summary>
	public enum RuleEnum
	{
		StartUnlocked,
		BeatWorldTour,
		GoldInWorldTour,
		ProGoldInWorldTour,
		GoldInAllTournamentsEasy,
		GoldInAllTournamentsMedium,
		GoldInAllTournamentsHard,
		GoldInEndurance12,
		GoldInEndurance36,
		GoldInEnduranceAllRaces,
		OpenChileWorldTour,
		OpenBrazilWorldTour,
		OpenSouthAfricaWorldTour,
		OpenGreeceWorldTour,
		OpenIcelandWorldTour,
		OpenUnitedArabEmiratesWorldTour,
		OpenIndiaWorldTour,
		OpenAustraliaWorldTour,
		OpenChinaWorldTour,
		OpenJapanWorldTour,
		OpenHawaiiWorldTour,
		GoldInCaliforniaTournamentEasy,
		GoldInChileTournamentEasy
	}

	private static Dictionary<RuleEnum, Func<bool>> _ruleDictionary;

	public static Dictionary<RuleEnum, Func<bool>> RuleDictionary
	{
		get
		{
			// The first access builds the map; later reads return the same instance.
			if (null == _ruleDictionary)
			{
				Init();
			}
			return _ruleDictionary;
		}
	}

	public static void Init()
	{
		// Add throws on a repeated key, so each enum value may appear only once.
		Dictionary<RuleEnum, Func<bool>> dictionary = new Dictionary<RuleEnum, Func<bool>>();
		dictionary.Add(RuleEnum.StartUnlocked, StartUnlocked);
		dictionary.Add(RuleEnum.BeatWorldTour, BeatWorldTour);
		dictionary.Add(RuleEnum.GoldInWorldTour, GoldInWorldTour);
		dictionary.Add(RuleEnum.ProGoldInWorldTour, ProGoldInWorldTour);
		dictionary.Add(RuleEnum.GoldInAllTournamentsEasy, GoldInAllTournamentsEasy);
		dictionary.Add(RuleEnum.GoldInAllTournamentsMedium, GoldInAllTournamentsMedium);
		dictionary.Add(RuleEnum.GoldInAllTournamentsHard, GoldInAllTournamentsHard);
		dictionary.Add(RuleEnum.GoldInEndurance12, GoldInEndurance12);
		dictionary.Add(RuleEnum.GoldInEndurance36, GoldInEndurance36);
		dictionary.Add(RuleEnum.GoldInEnduranceAllRaces, GoldInEnduranceAllRaces);
		dictionary.Add(RuleEnum.OpenChileWorldTour, OpenChileWorldTour);
		dictionary.Add(RuleEnum.OpenBrazilWorldTour, OpenBrazilWorldTour);
		dictionary.Add(RuleEnum.OpenSouthAfricaWorldTour, OpenSouthAfricaWorldTour);
		dictionary.Add(RuleEnum.OpenGreeceWorldTour, OpenGreeceWorldTour);
		dictionary.Add(RuleEnum.OpenIcelandWorldTour, OpenIcelandWorldTour);
		dictionary.Add(RuleEnum.OpenUnitedArabEmiratesWorldTour, OpenUnitedArabEmiratesWorldTour);
		dictionary.Add(RuleEnum.OpenIndiaWorldTour, OpenIndiaWorldTour);
		dictionary.Add(RuleEnum.OpenAustraliaWorldTour, OpenAustraliaWorldTour);
		dictionary.Add(RuleEnum.OpenChinaWorldTour, OpenChinaWorldTour);
		dictionary.Add(RuleEnum.OpenJapanWorldTour, OpenJapanWorldTour);
		dictionary.Add(RuleEnum.OpenHawaiiWorldTour, OpenHawaiiWorldTour);
		dictionary.Add(RuleEnum.GoldInCaliforniaTournamentEasy, GoldInCaliforniaTournamentEasy);
		dictionary.Add(RuleEnum.GoldInChileTournamentEasy, GoldInChileTournamentEasy);
		_ruleDictionary = dictionary;
	}

	/// <summary>
	/// Walks every cup from GameItemContainer but checks only cups that have a tournament config
	/// entry whose Difficulties flags include the requested difficulty; all other cups are skipped.
	/// It returns false at the first checked cup whose best position is not 1. It returns true when
	/// every checked cup is gold, or when no cup qualifies.
	/// </summary>
	private static bool GoldInAllTournaments(UserProfile.ETournamentMode difficulty)
	{
		List<TournamentConfigData.TournamentDataItem> cupsData = TournamentConfigData.Instance.CupsData;
		List<Cup> cupsList = GameItemContainer.Instance.GetCupsList();
		for (int i = 0; i < cupsList.Count; i++)
		{
			// The lambda reads i within this same iteration, because Find runs immediately.
			TournamentConfigData.TournamentDataItem tournamentDataItem = cupsData.Find((TournamentConfigData.TournamentDataItem x) => x.CampaignCupId == cupsList[i].ItemId && 0 != (x.Difficulties & difficulty));
			if (tournamentDataItem == null || tournamentDataItem.Difficulties == UserProfile.ETournamentMode.None)
			{
				continue;
			}
			int bestPositionInTournament = UserProfilePersistence.Instance.GetBestPositionInTournament(cupsList[i].ItemId, difficulty);
			if (1 != bestPositionInTournament)
			{
				return false;
			}
		}
		return true;
	}

	public static bool StartUnlocked()
	{
		return true;
	}

	public static bool BeatWorldTour()
	{
		CampaignGameModeData campaignGameModeData = StaticData.GameModeData as CampaignGameModeData;
		// Needs three things at once: the mode is a campaign, its best position is between 1 and
		// 5, and the current race's ItemId is kilauea_03.
		return campaignGameModeData != null && campaignGameModeData.BestPosition > 0 && campaignGameModeData.BestPosition <= 5 && StaticData.Race.ItemId == "kilauea_03";
	}

	public static bool GoldInWorldTour()
	{
		return GameCompletionUtils.HasAllGoldInGame();
	}

	public static bool ProGoldInWorldTour()
	{
		return GameCompletionUtils.HasCompletedGame();
	}

	/// <summary>
	/// Finds the cup by ItemId among the loaded cups and asks the profile whether it is unlocked.
	/// An unknown name passes null on.
	/// </summary>
	public static bool OpenCupWorldTour(string cupName)
	{
		List<Cup> cupsList = GameItemContainer.Instance.GetCupsList();
		Cup cup = cupsList.FirstOrDefault((Cup c) => c.ItemId == cupName);
		return UserProfilePersistence.Instance.HasCupUnlocked(cup);
	}

	public static bool OpenChileWorldTour()
	{
		return OpenCupWorldTour("02_chile");
	}

	public static bool OpenBrazilWorldTour()
	{
		return OpenCupWorldTour("03_brazil");
	}

	public static bool OpenSouthAfricaWorldTour()
	{
		return OpenCupWorldTour("04_south_africa");
	}

	public static bool OpenGreeceWorldTour()
	{
		return OpenCupWorldTour("05_greece");
	}

	public static bool OpenIcelandWorldTour()
	{
		return OpenCupWorldTour("06_iceland");
	}

	public static bool OpenUnitedArabEmiratesWorldTour()
	{
		return OpenCupWorldTour("07_united_arab_emirates");
	}

	public static bool OpenIndiaWorldTour()
	{
		return OpenCupWorldTour("08_india");
	}

	public static bool OpenAustraliaWorldTour()
	{
		return OpenCupWorldTour("09_australia");
	}

	public static bool OpenChinaWorldTour()
	{
		return OpenCupWorldTour("10_china");
	}

	public static bool OpenJapanWorldTour()
	{
		return OpenCupWorldTour("11_japan");
	}

	public static bool OpenHawaiiWorldTour()
	{
		return OpenCupWorldTour("12_hawaii");
	}

	public static bool GoldInAllTournamentsEasy()
	{
		return GoldInAllTournaments(UserProfile.ETournamentMode.Easy);
	}

	public static bool GoldInAllTournamentsMedium()
	{
		return GoldInAllTournaments(UserProfile.ETournamentMode.Medium);
	}

	public static bool GoldInAllTournamentsHard()
	{
		return GoldInAllTournaments(UserProfile.ETournamentMode.Hard);
	}

	/// <summary>
	/// Each endurance rule reads the profile's best position for one endurance length and requires
	/// exactly 1.
	/// </summary>
	public static bool GoldInEndurance12()
	{
		return UserProfilePersistence.Instance.GetBestPositionInEndurance(UserProfile.EEnduranceMode.Races12) == 1;
	}

	public static bool GoldInEndurance36()
	{
		return UserProfilePersistence.Instance.GetBestPositionInEndurance(UserProfile.EEnduranceMode.Races36) == 1;
	}

	public static bool GoldInEnduranceAllRaces()
	{
		return UserProfilePersistence.Instance.GetBestPositionInEndurance(UserProfile.EEnduranceMode.RacesAll) == 1;
	}

	/// <summary>
	/// Checks one named tournament on easy only, unlike the all-tournament rules.
	/// </summary>
	public static bool GoldInCaliforniaTournamentEasy()
	{
		return UserProfilePersistence.Instance.GetBestPositionInTournament("01_california", UserProfile.ETournamentMode.Easy) == 1;
	}

	public static bool GoldInChileTournamentEasy()
	{
		return UserProfilePersistence.Instance.GetBestPositionInTournament("02_chile", UserProfile.ETournamentMode.Easy) == 1;
	}
}
