using UnityEngine;

/// <summary>
/// Race tuning shared by every car, plus cheat and automation switches for testing. Made per race
/// by RRApplication; the values below are the defaults every race starts from.
/// </summary>
public class GlobalConfiguration : MonoBehaviour
{
    [Header("Speed")]
    public bool ActivateSpeedMasking = false;
    /// <summary>
    /// Example: a factor of 1.2 turns a real 100 km/h into 120.
    /// </summary>
    [Tooltip("Multiplies km/h before it is shown or compared; 1 shows the real speed.")]
    public float SpeedMaskingFactor = 1f;
    /// <summary>
    /// 1 leaves AI acceleration unchanged for that player count.
    /// </summary>
    [Tooltip("AI acceleration multiplier by number of local players.")]
    public float AccelerationMultiplier1P = 1f;
    public float AccelerationMultiplier2P = 1f;
    public float AccelerationMultiplier3P = 1f;
    public float AccelerationMultiplier4P = 1f;

    [Header("Curves and steering")]
    [Tooltip("Curvature in degrees below which a curve neither pushes nor turns a player car.")]
    public float CurveTolerance = 0.5f;
    public float EnemyCurveTolerance = 0.5f;
    public float BaseCurveForce = 1f;
    public float EnemyTurningSpeedFactor = 1f;
    [Tooltip("Steering axis (0..1) above which the car counts as steering.")]
    public float TiltSteeringThreshold = 0.1f;
    [Tooltip("Steering axis (0..1) from which a hard turn can start a drift.")]
    public float TiltDriftingThreshold = 0.9f;
    public float DriftSpeedToleranceKPH = 100f;
    public bool DriftOnTolerance = true;
    public bool DriftOnHardTurn = true;
    [Tooltip("Seconds of steering input averaged before it is applied.")]
    public float InputFilterWindowDuration = 0.1f;
    public float RainAdditionalCurveFactor = 0.2f;
    public float InputFilterRainAdditionalDuration = 0.05f;
    public float SnowAdditionalCurveFactor = 0.3f;
    public float InputFilterSnowAdditionalDuration = 0.1f;

    [Header("Fuel")]
    [Tooltip("Fuel units per second while accelerating.")]
    public float FuelDepletionRate = 1.5f;
    /// <summary>
    /// With the defaults nitro burns 3 units per second, twice the 1.5 of plain acceleration.
    /// </summary>
    [Tooltip("Fuel units per second while accelerating with nitro, instead of FuelDepletionRate.")]
    public float FuelNitroDepletionFactor = 3f;
    public float FuelDepletionOnIdleFactor = 0.5f;
    /// <summary>
    /// 0.25 by default: the warning fires at a quarter tank.
    /// </summary>
    [Tooltip("Normalized tank level at or below which the low fuel warning fires.")]
    public float FuelLowThreshold = 0.25f;
    public float PropCollisionFuelLoss = 2f;
    public float CarCollisionFuelLoss = 1f;

    [Header("Collisions and enemies")]
    [Tooltip("Base of the frontal collision debuff, raised to the seconds of contact.")]
    public float CollisionDebuffFactor = 0.5f;
    /// <summary>
    /// Between 0.5 and 1.5 seconds by default.
    /// </summary>
    [Tooltip("Random range, in seconds, before an enemy's collisions are active.")]
    public Vector2 EnemyActivationDelay = new Vector2(0.5f, 1.5f);
    public bool EnemiesTargetNextPlayer = false;
    [Tooltip("Player rank (1-4) every enemy chases; 0 keeps the normal rubber banding.")]
    public int OverrideTargetbyPosition = 0;

    [Header("Race start")]
    public float TimeBeforeRaceCountdownCampaign = 2f;
    public float TimeBeforeRaceCountdownTournament = 2f;
    public float TimeBeforeRaceCountdownEndurance = 2f;

    [Header("View")]
    public Vector3 CarModelOffset = Vector3.zero;
    /// <summary>
    /// 15 degrees gives 24 steps per full turn.
    /// </summary>
    [Tooltip("Retro mode snaps the car's yaw, roll and pitch to steps of these angles.")]
    public float RetroYawAngleSnap = 15f;
    public float RetroRollAngleSnap = 15f;
    public float RetroPitchAngleSnap = 15f;

    [Header("Cheats and automation")]
    public bool NoEnemyCars = false;
    public bool CheatJustOneDisplay = false;
    public bool CheatInfinityLaps = false;
    public bool CheatInfinityNitro = false;
    public bool CheatDisableCurves = false;
    public bool CheatDisableTurnForces = false;
    public bool CheatDisableSkyRotation = false;
    public bool CheatSlopeEngineNoInertia = false;
    public bool ShowEnemyDebug = false;
    /// <summary>
    /// Example: 5 (binary 101) automates players 0 and 2; 0 automates nobody.
    /// </summary>
    [Tooltip("Bit i set: player i drives itself.")]
    public int AutomatedPlayers = 0;
    public PlayerAutomatedMethod AutomatedPlayerMethod = PlayerAutomatedMethod.STRAIGHT;
}
