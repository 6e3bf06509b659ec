using UnityEngine;

/// <summary>
/// Speed a surface takes from a car: the loss builds up to MaxSpeedInKPH over TimeUntilMaxSpeed
/// seconds and fades at BrakeForce km/h per second once the car is back on the road.
/// </summary>
public class FrictionDebuffData : ScriptableObject
{
    public float MaxSpeedInKPH = 2f;
    public float TimeUntilMaxSpeed = 0.5f;
    public AnimationCurve AccelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float BrakeForce = 100f;
}
