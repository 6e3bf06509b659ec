using System;
using System.Collections.Generic;

/// <summary>
/// How a race's enemies speed up or slow down with the player's progress: by the player's place
/// against the expected place at key points of the race, and by the player's average speed.
/// </summary>
[Serializable]
public class RubberBandingData
{
    public List<KeyRacePositionPoint> RubberBandPositions = new List<KeyRacePositionPoint>();

    public bool ActivatePositionRubberBand = true;
    /// <summary>
    /// Share of an enemy's top speed added or taken per place the player is off the expected place.
    /// </summary>
    public float BuffFactorByPosition = 0.02f;
    public float MinSpeedFactor = 0.8f;
    public float MaxSpeedFactor = 1.1f;

    public bool ActivateAverageSpeedRubberBand;
    public float MinEnemySpeedFactor = 0.8f;
    public float MinPlayerSpeedFactor = 0.5f;

    /// <summary>
    /// Enemy top speeds blend the race's reference player speed and the actual player's top speed.
    /// </summary>
    public float ReferenceSpeedFactor = 0.5f;
    public float ActualSpeedFactor = 0.5f;
}
