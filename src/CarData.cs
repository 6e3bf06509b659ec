/*
 * Holds the tuning values for one car as a ScriptableObject asset: top speed and acceleration
 * time, throttle and brake input curves, two-level braking and coasting deceleration, steering,
 * prop collision thresholds and player rubberbanding settings. It declares fields only, and the
 * initializers give a newly created asset its starting values.
 */
using UnityEngine;


public class CarData : ScriptableObject
{
    #region Fields 0.0.0
    /// <summary>
    /// With the default values the car reaches 500 km/h in 6 seconds, an average gain of about 83
    /// km/h per second.
    /// </summary>
    [Space(10)]
    public float MaxSpeedInKPH = 500;
    public float ZeroToMaxSpeedInSeconds = 6f;
    public float MaxFuel = 100f;

    /// <summary>
    /// The default Linear(0,0,1,1) curve passes input straight through, so half throttle (0.5)
    /// gives a factor of 0.5; reshaping the curve changes throttle response without any code
    /// change.
    /// </summary>
    [Tooltip("Factor to which the acceleration will be multiplied using analogic input")]
    public AnimationCurve AccelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Tooltip("Factor to which the acceleration will be multiplied when the car is drifting.")]
    public float DriftingAccelFactor;

    [Tooltip("Factor to which the acceleration will be multiplied when the car is steering.")]
    public float SteeringAccelFactor = 0.9f;

    [Space(10), Tooltip("Factor to which the brakes will be multiplied using analogic input.")]
    public AnimationCurve BrakingCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Tooltip("The car will brake using LesserBrakingForce when below this threshold, or BrakingForce otherwise.")]
    public float BrakingSpeedThreshold = 180f;

    [Tooltip("In km/h/s (see BrakingSpeedThreshold)")]
    public float BrakingForce = 150f;

    [Tooltip("In km/h/s (see BrakingSpeedThreshold)")]
    public float LesserBrakingForce = 30f;

    /// <summary>
    /// Uses the same 180 km/h default as BrakingSpeedThreshold; the default coasting rates differ
    /// almost sevenfold (100 against 15 km/h/s), while the braking rates differ fivefold (150
    /// against 30).
    /// </summary>
    [Space(10), Tooltip("The car will decelerate using LesserInertiaDecel when below this threshold, or InertiaDecel otherwise.")]
    public float InertiaDecelSpeedThreshold = 180f;

    [Tooltip("In km/h/s (see InertiaDecelSpeedThreshold)")]
    public float InertiaDecel = 100f;

    [Tooltip("In km/h/s (see InertiaDecelSpeedThreshold)")]
    public float LesserInertiaDecel = 15f;

    [Space(10)]
    public AnimationCurve GearCurve;
    [Space(10)]
    public AnimationCurve RPMCurve;

    [Tooltip("Speed up to which the TurningCurve has effect")]
    public float SpeedThreshold = 100f;

    [Tooltip("How much the car moves sideways when turning")]
    public float TurningStrength = 12f;
    [Space(10)]
    public AnimationCurve TurningCurve;

    [Space(10)]
    public float RelativeCurveForce = 76f;
    public float BoostMultiplierOnCollisionFromTheBack = 0.2f;

    /// <summary>
    /// Both prop collision factors scale MaxSpeedInKPH, so with the defaults the band runs from 125
    /// km/h (0.25 × 500) to 475 km/h (0.95 × 500).
    /// </summary>
    [Space(10),Tooltip("Speed minimum threshold based on max speed to decide which animation to run when hitting props.")]
    public float SpeedFactorMinForPropCollision = 0.25f;

    [Tooltip("Speed maximum threshold based on max speed to decide which animation to run when hitting props.")]
    public float SpeedFactorMaxForPropCollision = 0.95f;

    [Space(10), Header("Player Rubberbanding"), Tooltip("Minimum speed threshold in kilometers to start applying bonus.")]
    public float MinimumSpeedThreshold;
    /// <summary>
    /// These three stay public and serialized but are hidden in the Inspector, so they can be set
    /// only from code or in the asset file.
    /// </summary>
    [HideInInspector]
    public string GroupName;
    [HideInInspector]
    public int CarId;
    [HideInInspector]
    public Color GroupColor;
    [Tooltip("Maximum speed bonus in percentage of current speed.")]
    public float MaxBonus;
    [Tooltip("Maximum race distance (In race percent) to affect speed bonus.")]
    public float MaximumRaceDistance;
    [Tooltip("Factor applied to speed bonus based on distance to best player.")]
    public AnimationCurve DistanceFactor = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [Tooltip("Factor applied to speed bonus based on race completion percentage.")]
    public AnimationCurve RaceCompletionFactor = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [Tooltip("Change the HUD's speed counter so that it doesn't show the rubberbanding bonus.")]
    public bool MaskSpeedCounter = true;
    #endregion Fields
}
