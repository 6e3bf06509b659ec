/*
 * Stores a season's best position and coins for each race, keyed by RaceId, in a serializable
 * list. SetRaceData overwrites an existing record or appends a new one. GetRaceData creates a
 * record with position 99 and no coins when the race is missing, so a read can also add an entry.
 * The copy constructor builds new race objects and copies only their id, position and coins.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SeasonData
{
	[Serializable]
	public class SeasonRaceData
	{
		public string RaceId;

		public int BestPosition;

		public int CoinsCollected;

		public List<SeasonRaceData> RaceDataList = new List<SeasonRaceData>();

		public SeasonRaceData()
		{
		}

		public SeasonRaceData(SeasonRaceData other)
		{
			RaceId = other.RaceId;
			BestPosition = other.BestPosition;
			CoinsCollected = other.CoinsCollected;
		}
	}

	public int Id;

	public List<SeasonRaceData> RaceDataList = new List<SeasonRaceData>();

	public SeasonData()
	{
	}

	public SeasonData(SeasonData other)
	{
		Id = other.Id;
		foreach (SeasonRaceData raceData in other.RaceDataList)
		{
			RaceDataList.Add(new SeasonRaceData(raceData));
		}
	}

	/// <summary>
	/// Replaces the values outright, with no comparison against the stored best.
	/// </summary>
	public SeasonRaceData SetRaceData(string raceId, int bestPosition, int coinsCollected)
	{
		SeasonRaceData seasonRaceData = RaceDataList.Find((SeasonRaceData x) => x.RaceId == raceId);
		if (seasonRaceData != null)
		{
			seasonRaceData.BestPosition = bestPosition;
			seasonRaceData.CoinsCollected = coinsCollected;
			return seasonRaceData;
		}
		SeasonRaceData newRaceData = new SeasonRaceData();
		newRaceData.RaceId = raceId;
		newRaceData.BestPosition = bestPosition;
		newRaceData.CoinsCollected = coinsCollected;
		RaceDataList.Add(newRaceData);
		return newRaceData;
	}

	public SeasonRaceData GetRaceData(string raceId)
	{
		SeasonRaceData seasonRaceData = RaceDataList.Find((SeasonRaceData x) => x.RaceId == raceId);
		if (seasonRaceData == null)
		{
			return SetRaceData(raceId, 99, 0);
		}
		return seasonRaceData;
	}
}
