using System;
using UnityEngine;

/// <summary> Particle and sound settings for a track surface. </summary>
[Serializable]
public class TrackParticle
{
    public GameObject Particle;
    public GameObject DriftParticle;

    public float SpeedTolerance;
    public float DriftCurveTimeTolerance = 0.4f;
    public float DriftStraightTimeTolerance = 0.8f;

    public string DefaultSound;
    public string DriftSound;

    /// <summary> Copy constructor. </summary>
    /// <param name="p_particle">  Particle. </param>
    public TrackParticle(TrackParticle p_particle)
    {
        this.Particle = p_particle.Particle;
        this.DriftParticle = p_particle.DriftParticle;
        this.SpeedTolerance = p_particle.SpeedTolerance;
        this.DriftCurveTimeTolerance = p_particle.DriftCurveTimeTolerance;
        this.DriftStraightTimeTolerance = p_particle.DriftStraightTimeTolerance;
        this.DefaultSound = p_particle.DefaultSound;
        this.DriftSound = p_particle.DriftSound;
    }
}

/// <summary> Information about the track texture info. </summary>
[Serializable]
public class TrackTextureInfo
{
    public int NumberOfLanes;
    public Texture TrackTexture;
    public TrackParticle InsideTrack;
    public bool isAssymetric;
    public TrackParticle OutsideTrackLeft;
    public TrackParticle OutsideTrackRight;
    public bool HasCurb;
    /// <summary>
    /// Only symmetric tracks have a single outside setting. Asymmetric tracks return null here, so
    /// callers must use the Left and Right settings.
    /// </summary>
    public TrackParticle OutsideTrack { get { return (isAssymetric) ? null : OutsideTrackLeft; } }
}

/// <summary> Holds the texture info of a track piece. </summary>
[ExecuteInEditMode]
public class TrackTextureInfoHolder : MonoBehaviour
{
    /// <summary> Information describing the track texture. </summary>
    [HideInInspector]
    public TrackTextureInfo Info;

    private TrackTextureLoader _loader;
    public TrackTextureLoader Loader
    {
        get
        {
            if (_loader == null)
            {
                _loader = GetComponentInParent<TrackTextureLoader>();
            }
            return _loader;
        }
    }


}
