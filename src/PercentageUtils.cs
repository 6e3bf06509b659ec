using UnityEngine;

/// <summary>
/// Helpers for ratios along a closed track, where 1 wraps back to 0.
/// </summary>
public static class PercentageUtils
{
    /// <summary>
    /// Wraps any ratio into [0, 1): 1.25 gives 0.25 and -0.2 gives 0.8.
    /// </summary>
    public static float NormalizeRatio(float ratio)
    {
        return Mathf.Repeat(ratio, 1f);
    }

    /// <summary>
    /// Whether value lies in [start, end]; when start is greater than end the range crosses the
    /// 1-to-0 seam, so 0.95 and 0.05 are both inside 0.9..0.1.
    /// </summary>
    public static bool IsInBetween(this float value, float start, float end)
    {
        return start <= end ? value >= start && value <= end : value >= start || value <= end;
    }

    /// <summary>
    /// How far value is along the range from start to end, across the seam if needed: 0 at start,
    /// 1 at end.
    /// </summary>
    public static float GetRelativePercentage(float value, float start, float end)
    {
        float length = NormalizeRatio(end - start);
        return length > 0f ? NormalizeRatio(value - start) / length : 0f;
    }
}
