using UnityEngine;

/// <summary>
/// Tire listener of the player's car that also knows the road under the car: TrackInfo is the
/// surface at the car, and a tire leaving the road throws up that surface's dirt particle.
/// </summary>
public class ParticleInstantiator : TireBoundsListener
{
    /// <summary>
    /// Null while the car is outside the track's drawn range.
    /// </summary>
    public TrackTextureInfo TrackInfo
    {
        get
        {
            SplineTextureInfo info;
            if (View == null || View.Track == null || View.Controller == null)
                return null;
            return View.Track.GetTextureInfoForPercentage(View.Controller.Evaluator.CurrentPercent, out info) ? info.TrackInfo : null;
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        onTireChanged -= SpawnDirt;
        onTireChanged += SpawnDirt;
    }

    private void SpawnDirt(bool p_atCurb, bool p_atDirt)
    {
        if (p_atDirt)
            View.Track.GetDirtParticle(View.CarTransform.position, View.Controller.LateralOffset);
    }
}
