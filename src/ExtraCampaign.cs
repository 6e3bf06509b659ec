/*
 * Names an extra campaign by Id and loads its data on demand from the ExtraCampaignList asset
 * under Resources, taking the entry whose Id matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExtraCampaign
{
    private const string path = "ExtraCampaigns";
    public static readonly ExtraCampaign SummerVibesCampaign = new ExtraCampaign("TestCampaign");
    public static readonly ExtraCampaign RookieModeCampaign = new ExtraCampaign("RookieCampaign");
    
    private bool _isInitialized;
    private ExtraCampaignData _data;

    public ExtraCampaign(string id)
    {
        Id = id;
    }

    /// <summary>
    /// The first read runs Initialize, so the asset is only loaded when the data is needed.
    /// </summary>
    public ExtraCampaignData Data
    {
        get
        {
            if (_data == null)
            {
                Initialize();
            }

            return _data;
        }
        private set { _data = value; }
    }

    public string Id { 
        get; 
        private set; 
    }

    public void Initialize()
    {
        // A repeat call only logs, then still reloads the asset and replaces Data.
        if (_isInitialized)
        {
            Debug.Log("Campaign already initialized - " + Id);
        }

        var assets = Resources.Load<ExtraCampaignAssetList>(path + "/ExtraCampaignList");
        Data = assets.ExtraCampaigns.Find(x => x.Id == Id);

        Debug.Log("Loaded Campaign: " + Data.Configuration.SeasonId);

        _isInitialized = true;
    }

    /// <summary>
    /// Reads the asset directly without touching any instance's state.
    /// </summary>
    public static List<ExtraCampaignData> GetAllCampaignData()
    {
        var assets = Resources.Load<ExtraCampaignAssetList>(path + "/ExtraCampaignList");
        return assets.ExtraCampaigns;
    }

}
