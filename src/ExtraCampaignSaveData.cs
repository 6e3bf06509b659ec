/*
 * Keeps extra-campaign save progress as a list of per-race records keyed by RaceId, plus static
 * helpers that work on the campaign currently selected in the game mode. The static helpers reach
 * the records through StaticData.GameModeData and the user profile, so they only answer while the
 * active mode is an ExtraCampaignGameModeData. GetRaceData creates a missing record with best
 * position 99 and no coins, and DidFinishRace reads 99 as not finished. The copy constructors
 * build new record objects, so a copy can change without touching the source list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ExtraCampaignSaveData
{
	public class ExtraCampaignRaceSaveData
	{
		[NonSerialized]
		public bool KeepThisTrack;

		public string RaceId;

		public int BestPosition;

		public int CoinsCollected;

		public bool SeenUnlock;

		public bool HasSuperTrophy;

		public ExtraCampaignRaceSaveData()
		{
		}

		/// <summary>
		/// Copies the saved fields only; KeepThisTrack is not copied and stays false.
		/// </summary>
		public ExtraCampaignRaceSaveData(ExtraCampaignRaceSaveData other)
		{
			RaceId = other.RaceId;
			BestPosition = other.BestPosition;
			CoinsCollected = other.CoinsCollected;
			SeenUnlock = other.SeenUnlock;
			HasSuperTrophy = other.HasSuperTrophy;
		}
	}

	public string Id;

	public List<ExtraCampaignRaceSaveData> RaceDataList = new List<ExtraCampaignRaceSaveData>();

	public ExtraCampaignSaveData()
	{
	}

	/// <summary>
	/// Each race record is copied into a new object.
	/// </summary>
	public ExtraCampaignSaveData(ExtraCampaignSaveData other)
	{
		Id = other.Id;
		foreach (ExtraCampaignRaceSaveData raceData in other.RaceDataList)
		{
			RaceDataList.Add(new ExtraCampaignRaceSaveData(raceData));
		}
	}

	/// <summary>
	/// Looks up id in the save data of the campaign selected in the extra campaign mode. Returns
	/// null when another game mode is active, or when that campaign has no record for id.
	/// </summary>
	public static ExtraCampaignRaceSaveData GetRaceSave(string id)
	{
		ExtraCampaignGameModeData extraCampaignGameModeData = Branevia.HorizonChase.Data.StaticData.GameModeData as ExtraCampaignGameModeData;
		if (extraCampaignGameModeData == null)
		{
			return null;
		}
		ExtraCampaignSaveData extraCampaignSaveData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(extraCampaignGameModeData.SelectedCampaign);
		return extraCampaignSaveData.RaceDataList.Find((ExtraCampaignRaceSaveData x) => x.RaceId == id);
	}

	public static bool IsRaceUnlocked(string id)
	{
		ExtraCampaignGameModeData extraCampaignGameModeData = Branevia.HorizonChase.Data.StaticData.GameModeData as ExtraCampaignGameModeData;
		if (extraCampaignGameModeData == null)
		{
			return false;
		}
		Branevia.HorizonChase.LiveTrials.LiveTrialsRace item = extraCampaignGameModeData.RaceList.Find((Branevia.HorizonChase.LiveTrials.LiveTrialsRace x) => x.RaceItemId == id);
		int num = extraCampaignGameModeData.RaceList.IndexOf(item);
		// The first race in the mode's list is unlocked at once and, as a side effect, is marked
		// as seen.
		if (num == 0)
		{
			GetRaceSave(id).SeenUnlock = true;
			return true;
		}
		// A later race unlocks from the race before it in list order. A best position of 3 there
		// unlocks this race; 4, or the 99 placeholder, does not.
		ExtraCampaignRaceSaveData raceSave = GetRaceSave(extraCampaignGameModeData.RaceList[num - 1].RaceItemId);
		return raceSave.BestPosition < 4;
	}

	public static bool DidFinishRace(string id)
	{
		ExtraCampaignRaceSaveData raceSave = GetRaceSave(id);
		// Both 0 and 99 mean there is no placed result, so only other positions count as finished.
		if (raceSave.BestPosition == 0)
		{
			return false;
		}
		if (raceSave.BestPosition == 99)
		{
			return false;
		}
		return true;
	}

	public static void SetRaceUnlockAsSeen(string id)
	{
		ExtraCampaignRaceSaveData raceSave = GetRaceSave(id);
		raceSave.SeenUnlock = true;
	}

	public ExtraCampaignRaceSaveData GetRaceData(string raceId)
	{
		ExtraCampaignRaceSaveData extraCampaignRaceSaveData = RaceDataList.Find((ExtraCampaignRaceSaveData x) => x.RaceId == raceId);
		if (extraCampaignRaceSaveData == null)
		{
			// A missing record is created on read with the 99 placeholder, so reading also grows
			// RaceDataList.
			return SetRaceData(raceId, 99, 0);
		}
		return extraCampaignRaceSaveData;
	}

	/// <summary>
	/// Overwrites both values of an existing record instead of keeping the better one, so callers
	/// pass the value to keep. Otherwise a new record is appended.
	/// </summary>
	public ExtraCampaignRaceSaveData SetRaceData(string raceId, int bestPosition, int coinsCollected)
	{
		ExtraCampaignRaceSaveData extraCampaignRaceSaveData = RaceDataList.Find((ExtraCampaignRaceSaveData x) => x.RaceId == raceId);
		if (extraCampaignRaceSaveData != null)
		{
			extraCampaignRaceSaveData.BestPosition = bestPosition;
			extraCampaignRaceSaveData.CoinsCollected = coinsCollected;
			return extraCampaignRaceSaveData;
		}
		ExtraCampaignRaceSaveData newRaceData = new ExtraCampaignRaceSaveData();
		newRaceData.RaceId = raceId;
		newRaceData.BestPosition = bestPosition;
		newRaceData.CoinsCollected = coinsCollected;
		RaceDataList.Add(newRaceData);
		return newRaceData;
	}
}
