using UnityEngine;

/// <summary>
/// The starting grid behind the start line: two cars a row, rows a fixed distance apart along the
/// track. Grid positions count from 1 at the front; the players line up side by side in the row
/// behind the last enemy. Percentages are fractions of the lap from the start line (negative,
/// behind it); lateral offsets are in lane offset units.
/// </summary>
public class GridPositioningCalulator
{
    /// <summary>
    /// Curve units from the start line to the front row, and between rows.
    /// </summary>
    private const float FIRST_ROW_DISTANCE = 0.5f;
    private const float ROW_DISTANCE = 1f;

    private float m_trackLength = 1f;

    /// <summary>
    /// Takes the length of the baked track; call once the spline is baked.
    /// </summary>
    public void Initialize()
    {
        m_trackLength = RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();
    }

    public float GetSplinePercentageForPosition(int p_position, float p_offset)
    {
        return GetRowPercentage((p_position - 1) / 2) + p_offset;
    }

    /// <summary>
    /// Odd positions take the left of their row, even ones the right.
    /// </summary>
    public float GetLateralOffsetForPosition(int p_position)
    {
        return (p_position % 2 == 1 ? -1f : 1f) * TrackManager.OFFSET_PER_LANE;
    }

    /// <summary>
    /// With p_totalCars grid slots (the enemies and one for the players), the players' row comes
    /// right after the enemies' last one.
    /// </summary>
    public float GetPlayerSplinePercentage(int p_totalCars, int p_sortIndex)
    {
        return GetRowPercentage(p_totalCars / 2);
    }

    /// <summary>
    /// The players of a row spread evenly about the road's centre, a lane apart.
    /// </summary>
    public float GetPlayerLateralOffset(int p_sortIndex, int p_playerCount)
    {
        return (p_sortIndex - (p_playerCount - 1) * 0.5f) * 2f * TrackManager.OFFSET_PER_LANE;
    }

    private float GetRowPercentage(int p_row)
    {
        return -(FIRST_ROW_DISTANCE + p_row * ROW_DISTANCE) / m_trackLength;
    }
}
