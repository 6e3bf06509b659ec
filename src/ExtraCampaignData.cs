using System.Collections.Generic;
using Branevia.HorizonChase.LiveTrials;
using UnityEngine;

/// <summary>
/// One extra campaign (DLC), found by Id in the ExtraCampaignAssetList. Its races and prizes are a
/// live trials season, kept as season data in the format LiveTrialsService reads (with
/// isExtraCampaign set) and read once, on first use, into a season object that survives scene loads.
/// </summary>
public class ExtraCampaignData : ScriptableObject
{
    public string Id;

    public TextAsset SeasonData;

    [Tooltip("Track image of each race, in race order.")]
    public List<Texture2D> OverrideRaceImages = new List<Texture2D>();

    private LiveTrialsSeason _configuration;

    public LiveTrialsSeason Configuration
    {
        get
        {
            if (_configuration == null)
            {
                _configuration = LiveTrialsUtil.ReadSeasonFromJson(SeasonData.text);
                _configuration.tag = "Untagged"; // a campaign's own season, not the live trials one the loading screen looks for
            }

            return _configuration;
        }
    }

    /// <summary>
    /// The season as configured; the same object as Configuration, since it is read from data
    /// rather than instantiated from a prefab.
    /// </summary>
    public LiveTrialsSeason configPrefab
    {
        get { return Configuration; }
    }
}
