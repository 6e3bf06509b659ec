using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How an enemy drives. Distances are along the track between the enemy and the car it watches;
/// Vector2 values are (min, max) ranges. EnemyCarManager copies one per enemy and overwrites the
/// balance and manners fields from the race's SplineEnemyInfo.
/// </summary>
public class EnemyDriverData : ScriptableObject
{
    /// <summary>
    /// Chance (cumulative, ascending through a list) that a prop hit plays the "weak", "medium" or
    /// "strong" animation.
    /// </summary>
    [Serializable]
    public class CollisionChanceData
    {
        public float Chance;
        public string AnimType;
    }

    [Header("Hovering")]
    public bool HoverOverTrack = true;
    public float FactorWhenHovering = 1f;
    public float HoverSpeed = 0.1f;
    [Tooltip("Place across the road (0 left edge, 1 right edge) over the hover timer.")]
    public AnimationCurve HoverCurve = AnimationCurve.EaseInOut(0f, 0.3f, 1f, 0.7f);

    [Header("Passing")]
    public bool AvoidCollisionWhenPassing = true;
    public float FactorWhenPassing = 1f;
    public Vector2 DistanceOffsetToTryAndPass = new Vector2(0f, 30f);
    public float PlayerMaxSpeedFactorToAlwaysPass = 0.5f;
    public float detectPlayerFrontMaxRange = 20f;
    public float detectFrontMaxRange = 15f;
    public float detectBehindMaxRange = 10f;

    [Header("Blocking")]
    public bool TryToBlockPlayer;
    public float FactorWhenBlocking = 1f;
    public Vector2 BlockWithinDistance = new Vector2(5f, 20f);
    public int NumberOfLaneBlocks;
    public float TimeBetweenLaneBlocks = 5f;
    public float LaneBlockFactor = 1f;
    public Vector2 DistanceToBlockLane = new Vector2(-20f, -5f);

    [Header("Slowing down near the player")]
    public bool DeaccelerateWhenNearPlayer;
    public Vector2 PlayerOffsetToDeaccelerate = new Vector2(-5f, 5f);
    public float DeaccelerationFactor = 0.9f;

    [Header("Nitro")]
    public int NumberOfNitros;
    public float TimeBeforeFirstNitro = 10f;
    public Vector2 DistanceToNitro = new Vector2(10f, 40f);

    [Header("Balance")]
    public bool ActivateTrackBalance;
    public float TrackBalanceBuffFactor;
    public float TrackBalanceDistance;
    public bool ActivateLapBalance;
    public int BalancedLapCount;
    public float LapBalanceBuffFactor;

    [Header("Prop hits"), Tooltip("Below LowerSpeedFactor of the fastest player's top speed the lower list is used, from UpperSpeedFactor the upper one.")]
    public float LowerSpeedFactor = 0.4f;
    public float UpperSpeedFactor = 0.8f;
    public List<CollisionChanceData> LowerChanceList = new List<CollisionChanceData>();
    public List<CollisionChanceData> MiddleChanceList = new List<CollisionChanceData>();
    public List<CollisionChanceData> UpperChanceList = new List<CollisionChanceData>();

    public List<CollisionChanceData> GetLowerChanceList()
    {
        return LowerChanceList;
    }

    public List<CollisionChanceData> GetMiddleChanceList()
    {
        return MiddleChanceList;
    }

    public List<CollisionChanceData> GetUpperChanceList()
    {
        return UpperChanceList;
    }
}
