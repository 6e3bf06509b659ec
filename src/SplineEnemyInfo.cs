using System;
using UnityEngine;

/// <summary>
/// One enemy of a race: its speed and acceleration, driving manners and looks. EnemyCarManager
/// copies these into the car's CarData and EnemyDriverData.
/// </summary>
[Serializable]
public class SplineEnemyInfo
{
    /// <summary>
    /// Example: 0.9 of a 200 km/h blended top speed is 180 km/h.
    /// </summary>
    [Tooltip("Share of the blended player top speed (see RubberBandingData) this enemy reaches.")]
    public float Speed = 0.9f;
    /// <summary>
    /// 18 means eighteen seconds from standstill to top speed.
    /// </summary>
    [Tooltip("Seconds from zero to top speed, before the player-count multiplier.")]
    public float Acceleration = 18f;

    [Header("Driving")]
    [Tooltip("0 keeps the car in its lane; otherwise how fast it weaves across the road.")]
    public float HoverFactor;
    [Tooltip("0 never blocks the player; otherwise how fast it moves into the player's lane.")]
    public float ObstructPassage;
    public bool AvoidFrontalCollision = true;
    public int NumberOfLaneOccupations;
    public int NumberOfNitros;

    [Header("Balance")]
    public bool ActivateTrackBalance;
    public float TrackBalanceBuffFactor;
    public float TrackBalanceDistance;
    public bool ActivateLapBalance;
    public int BalancedLapCount;
    public float LapBalanceBuffFactor;

    [Header("Looks")]
    public string GroupName;
    public Color GroupColor;
    public int CarId;
    public string CustomModelName;
    public bool OnlyAllowOneOfThisCar;
    public int CarColorIndex;
    public bool RandomizeColor;
}
