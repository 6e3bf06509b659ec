using UnityEngine;

/// <summary>
/// Nitro tuning of a car; speeds in km/h, times in seconds.
/// </summary>
public class NitroEngineData : ScriptableObject
{
    [Tooltip("Speed the nitro adds on top of the car's own speed.")]
    public float MaxSpeedBuffInKPH = 60f;
    [Tooltip("Top speed of the car while the nitro is on.")]
    public float MaxSpeedWhileUsingBoost = 560f;
    public float ZeroToMaxBuffInSeconds = 1f;
    [Tooltip("Share of the added speed reached over the zero-to-max time.")]
    public AnimationCurve AccelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [Tooltip("In km/h/s: how fast the added speed falls once the nitro is over.")]
    public float StabilizationSpeed = 40f;
    public float NitroDuration = 3f;
    public int NumberOfUses = 3;
}
