/*
 * Models slope-driven speed with two engines: this one, capped by the downhill maximum, and an
 * internal reverse Engine capped by the uphill maximum. Each UpdateEngine call uses the track
 * slope angle to decide which of them accelerates, then updates the reverse engine and this one.
 * CurrentSpeed is this engine's speed minus the reverse engine's, so the result can be negative.
 */
using UnityEngine;

/// <summary>
/// Custom engine class for slope calculation
/// </summary>
public class SlopeEngine : Engine
{

    public SlopeEngine(CarEngine p_owner, float p_upMaxSpeed, float p_downMaxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce, float p_inertiaDecel, AnimationCurve p_accelCurve, AnimationCurve p_brakingCurve)
        : base(p_downMaxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce, p_inertiaDecel, p_accelCurve, p_brakingCurve)
    {
        Owner = p_owner;
        ReverseSlopeEngine = new Engine(p_upMaxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce, p_inertiaDecel, p_accelCurve, p_brakingCurve);
    }

    #region public properties
    public CarEngine Owner
    {
        get;
        private set;
    }

    /// <summary>
    /// Finds the total speed of all engines, taking into account the slopes engine
    /// </summary>
    public float CurrentSpeed
    {
        get
        {
            return m_currentSpeed - ReverseSlopeEngine.CurrentSpeed;
        }
    }
    #endregion

    #region implementation
    protected Engine ReverseSlopeEngine
    {
        get;
        private set;
    }

    public void SetupSlope(float p_upMaxSpeed, float p_downMaxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce)
    {
        OverwriteEngine(p_downMaxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce);
        // Abs keeps the reverse engine's cap positive even when the uphill value is passed as
        // negative.
        ReverseSlopeEngine.OverwriteEngine(Mathf.Abs(p_upMaxSpeed), p_zeroToMax, p_gearCurve, p_brakeForce);
    }

    public override void UpdateEngine()
    {
        CheckSlope();
        ReverseSlopeEngine.UpdateEngine();
        base.UpdateEngine();
    }

    private void CheckSlope()
    {
        //With the cheat slope engine no inertia both engines stop accelerating
        if (RRApplication.Instance.Configuration.CheatSlopeEngineNoInertia)
        {
            IsAccelerating = false;
            ReverseSlopeEngine.IsAccelerating = false;
            return;
        }
        float l_angle = Owner.Controller.GetTrackSlopeAngle();
        // Example: angle -8 accelerates this engine only. Angle 8 with controller speed 30 and
        // MaxSpeedInKPH 10 accelerates the reverse engine only, since 30 > 20. Angle 8 at speed
        // 15, or any angle from -5 to 5, accelerates neither.
        if (l_angle < -5)
        {
            IsAccelerating = true;
            ReverseSlopeEngine.IsAccelerating = false;
        }
        else if (l_angle > 5 && Owner.Controller.CurrentSpeed > MaxSpeedInKPH*2)
        {
            IsAccelerating = false;
            ReverseSlopeEngine.IsAccelerating = true;
        }
        else
        {
            IsAccelerating = false;
            ReverseSlopeEngine.IsAccelerating = false;
        }

    }
    #endregion
}
