/*
 * Holds one race's results: position, coin and fuel ratios, time, play count and upgrades.
 */
using UnityEngine;

public struct RaceResultsData
{
    public int PlayerPosition;
    public float CollectedCoinsRatio;
    public float RemainingFuelRatio;
    public float RaceTime;
    public int RaceTimesPlayed;
    public int UpgradesUsed;
}
