/*
 * A startup coroutine loads the track icon of every race in every extra campaign one at a time,
 * waiting for each load to finish before caching its texture by race id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


public class PreloadExtraCampaignImages : MonoBehaviour
{
    private IEnumerator Start()
    {
        int cached = 0;

        Debug.Log(ExtraCampaign.GetAllCampaignData().Count);
        
        foreach (var extraCampaignData in ExtraCampaign.GetAllCampaignData())
        {
            foreach (var race in extraCampaignData.Configuration.RaceList)
            {
                var loadData = Branevia.HorizonChase.NewUI.ImageLoader.LoadTrackIcon(race.RaceItemId);
                yield return loadData;

                ExtraCampaignImageCache.AddToDict(race.RaceItemId, loadData.Texture);

                // Counts every load, including races whose id was already cached and was therefore
                // left unchanged.
                cached++;
            }
        }

        Debug.Log($"[PreloadExtraCampaignImages] Cached: {cached} Images");
    }
}
