/*
 * Serializable record of unlocked skins and a player id; the copy constructor builds a new
 * UnlockableSkin from each of the source's skins. A static flag, set by LoadFromCloud and shared
 * by all instances, makes SaveToCloud log a warning and return until a load has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BraneviaCloudData
{
    [NonSerialized]
    private static bool HasLoadedFromCloud;

    [SerializeField]
    public List<UnlockableSkin> UnlockedSkins = new List<UnlockableSkin>();

    public String PlayerId;

    public BraneviaCloudData()
    {

    }

    public BraneviaCloudData(BraneviaCloudData other)
    {
        foreach (UnlockableSkin skin in other.UnlockedSkins)
        {
            UnlockedSkins.Add(new UnlockableSkin(skin));
        }
        PlayerId = other.PlayerId;
    }

    public static void LoadFromCloud()
    {
        Log("Attempting to Load from Cloud");

        HasLoadedFromCloud = true;
    }

    public static void SaveToCloud()
    {
        if (!HasLoadedFromCloud)
        {
            Log("You can't save to cloud without loading first, avoid data loss");
            return;
        }
    }

    private static void Log(string message)
    {
        UnityEngine.Debug.Log("[BraneviaCloudData] " + message);
    }
}
