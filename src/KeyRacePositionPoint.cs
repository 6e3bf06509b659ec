using System;

/// <summary>
/// The position (1 = first) the player is expected to hold at a fraction of the race; sorts by
/// that fraction.
/// </summary>
[Serializable]
public class KeyRacePositionPoint : IComparable<KeyRacePositionPoint>
{
    public float RacePercentage;
    public float ExpectedPosition;

    public int CompareTo(KeyRacePositionPoint p_other)
    {
        return p_other == null ? 1 : RacePercentage.CompareTo(p_other.RacePercentage);
    }
}
