using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset holding every extra campaign definition, loaded from Resources by ExtraCampaign.
/// </summary>
[CreateAssetMenu()]
public class ExtraCampaignAssetList : ScriptableObject
{
    public List<ExtraCampaignData> ExtraCampaigns = new List<ExtraCampaignData>();
}
