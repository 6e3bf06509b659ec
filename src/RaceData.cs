using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gameplay data of a race's track: laps and start line, the road surfaces (lane counts) along the
/// lap, props (coins, fuel, nitro), enemies and their rubber banding, and how strongly curves and
/// hills push the car and bend the drawn road.
/// </summary>
[Serializable]
public class RaceData
{
    /// <summary>
    /// Road texture drawn where a surface of FromLanes lanes meets one of ToLanes lanes.
    /// </summary>
    [Serializable]
    public class TransitionTexture
    {
        public int FromLanes;
        public int ToLanes;
        public Texture Texture;
    }

    public int NumberOfLaps = 3;
    [Tooltip("Start and finish line, as a fraction of the lap.")]
    public float FinishLinePercentage;
    [Tooltip("Scales the sideways push of curves (GlobalConfiguration.BaseCurveForce).")]
    public float CurveForceFactor = 1f;
    [Tooltip("Scales how far curves (x) and hills (y) bend the drawn road.")]
    public Vector2 OffsetMultiplier = new Vector2(1f, 1f);
    [Tooltip("Top speed in km/h that enemy speeds are reckoned from, blended with the player's own.")]
    public float ReferencePlayerSpeed = 500f;
    public RubberBandingData RubberBanding = new RubberBandingData();
    [Tooltip("Road surfaces in lap order; at least one.")]
    public List<SplineTextureInfo> TextureInfos = new List<SplineTextureInfo>();
    public List<TransitionTexture> TransitionTextures = new List<TransitionTexture>();
    [Tooltip("Props in lap order; at least one, and not all within one drawn range.")]
    public List<PropData> PropData = new List<PropData>();
    public List<SplineEnemyInfo> EnemyInfos = new List<SplineEnemyInfo>();
    public Texture DayTexture;
    public Texture NightTexture;
    public Texture AlphaTexture;

    public Texture GetTransitionTexture(int p_fromLanes, int p_toLanes)
    {
        TransitionTexture transition = TransitionTextures.Find(t => t.FromLanes == p_fromLanes && t.ToLanes == p_toLanes);
        return transition != null ? transition.Texture : null;
    }
}
