/*
 * Holds the tournament settings as a singleton asset. Each cup entry lists its cars and races and
 * the difficulty flags it applies to; upgrade lists are kept per difficulty, along with a score
 * per position. The lookups return the first matching entry in list order, or null if none
 * matches.
 */
using System;
using System.Collections.Generic;
using Branevia.Attributes;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
/// <summary>
/// Class <c>TournamentConfigData</c> Tournaments configurations.
/// </summary>
[CreateAssetMenu]
public class TournamentConfigData : SingletonResourceScriptableObject<TournamentConfigData> {
    public List<TournamentDataItem> CupsData;
    public List<DifficultyDataItem> UpgradesData;
    public List<int> ScoreByPosition;

    public TournamentDataItem GetCupData(string cupId, UserProfile.ETournamentMode difficulty) {
        for (int i = 0; i < CupsData.Count; i++) {
            TournamentDataItem cupData = CupsData[i];
            // The bitwise AND matches when the cup's flags share any bit with the requested
            // difficulty.
            if (cupData.CampaignCupId == cupId && (cupData.Difficulties & difficulty) != 0) {
                return cupData;
            }
        }
        return null;
    }

    public TournamentDataItem GetCupDataByTournamentName(string tournamentId, UserProfile.ETournamentMode difficulty) {
        for (int i = 0; i < CupsData.Count; i++) {
            TournamentDataItem cupData = CupsData[i];
            // Matches when tournamentId contains the cup id as a substring, so a shorter cup id
            // earlier in the list can match first.
            if (tournamentId.Contains(cupData.CampaignCupId) && (cupData.Difficulties & difficulty) != 0) {
                return cupData;
            }
        }
        return null;
    }

    public List<string> GetUpgradesToInstall(UserProfile.ETournamentMode difficulty) {
        for (int i = 0; i < UpgradesData.Count; i++) {
            DifficultyDataItem upgradesData = UpgradesData[i];
            // Matches on exact equality, unlike the flag test used for cups.
            if (upgradesData.Difficulty == difficulty) {
                return upgradesData.UpgradesInstalled;
            }
        }
        return null;
    }

    [Serializable]
    public class TournamentDataItem {
        public string ItemId;
        public string CampaignCupId;
        public List<string> CarModels;
        public List<string> Races;
        public string UnlockLocalizationKey;

        [EnumFlags]
        public UserProfile.ETournamentMode Difficulties;
    }

    [Serializable]
    public class DifficultyDataItem {
        public UserProfile.ETournamentMode Difficulty;
        public List<string> UpgradesInstalled;
    }
    
    void OnValidate() {
        for (int i = 0; i < CupsData.Count; i++) {
            // Rebuilds every ItemId from the cup id and the difficulty flags, both lowercased.
            // Example: cup Cup1 with difficulty Hard gives cup1_tournament_hard.
            CupsData[i].ItemId = $"{CupsData[i].CampaignCupId.ToLower()}_tournament_{CupsData[i].Difficulties.ToString().ToLower()}";
        }
    }
}
}
