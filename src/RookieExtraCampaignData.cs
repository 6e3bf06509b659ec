using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.cup;

/// <summary>
/// The rookie campaign: world tour cups holding rookie cities of their own, one race per city. City i
/// races the season's race i, so RaceList and CampaignCities run in the same order.
/// </summary>
public class RookieExtraCampaignData : ExtraCampaignData
{
    public List<Cup> CampaignCups = new List<Cup>();

    public List<RookieCity> CampaignCities = new List<RookieCity>();

    /// <summary>
    /// The cup's cities in campaign order, each paired with its race.
    /// </summary>
    public List<RookieCity> GetCitiesForCup(string cupId)
    {
        for (int i = 0; i < CampaignCities.Count; i++)
        {
            CampaignCities[i].ExtraCampaignRace = Configuration.RaceList[i];
        }

        return CampaignCities.FindAll(x => x.CupId == cupId);
    }

    /// <summary>
    /// A race counts once it has a saved finish: 0 and 99 both mean not finished.
    /// </summary>
    public int GetCompletedRacesNumber()
    {
        return Configuration.RaceList.FindAll(race => IsRaceCompleted(race.RaceItemId)).Count;
    }

    public bool HasCompletedAllRacesInCup(string cupId)
    {
        return GetCitiesForCup(cupId).TrueForAll(city => IsRaceCompleted(city.ExtraCampaignRace.RaceItemId));
    }

    private static bool IsRaceCompleted(string raceId)
    {
        var saveData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaign.RookieModeCampaign);
        var raceData = saveData.RaceDataList.Find(x => x.RaceId == raceId);
        return raceData != null && raceData.BestPosition != 0 && raceData.BestPosition != 99;
    }
}
