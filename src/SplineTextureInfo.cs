using System;

/// <summary>
/// The road surface that starts at SplinePosition (a fraction of the lap) and lasts until the next
/// one.
/// </summary>
[Serializable]
public class SplineTextureInfo
{
    public TrackTextureInfo TrackInfo;
    public float SplinePosition;

    /// <summary>
    /// Where the surface starts along the drawn range when it comes into view, from 0 to 1.
    /// </summary>
    public float TrackPosition { get; set; }
}
