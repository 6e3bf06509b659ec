using UnityEngine;

/// <summary>
/// Speed gained downhill and lost uphill; speeds in km/h, times in seconds.
/// </summary>
public class SlopeEngineData : ScriptableObject
{
    public float MaxSpeedDownhillKPH = 30f;
    public float MaxSpeedUphillKPH = 30f;
    public float TimeUntilMaxSpeed = 3f;
    public AnimationCurve AccelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [Tooltip("In km/h/s: how fast the slope speed fades on flat road.")]
    public float BrakeForce = 30f;
}
