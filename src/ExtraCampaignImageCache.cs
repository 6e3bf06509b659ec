/*
 * Holds one texture per race id in a static dictionary shared by the whole process; adding an id
 * already present keeps the first texture, and reading a missing id throws KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ExtraCampaignImageCache
{
    private static Dictionary<string, Texture2D> _imagesDictionary = new Dictionary<string, Texture2D>();
    
    public static Texture2D GetImage(string raceId)
    {
        return _imagesDictionary[raceId];
    }
    
    public static void AddToDict(string raceId, Texture2D texture)
    {
        if (_imagesDictionary.ContainsKey(raceId))
            return;
        
        _imagesDictionary.Add(raceId, texture);
    }
}
