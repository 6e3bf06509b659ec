/*
 * Extends the base engine with four sub-engines for reverse traction, nitro, slope and drift.
 * Initiate builds them, and every UpdateEngine call runs them after the base update. The reverse
 * speed is subtracted from the stored speed, while the other three are summed into an auxiliary
 * speed that CurrentSpeed adds and clamps. When the car is out of fuel without nitro, the
 * effective maximum speed falls to zero over twelve seconds. After 1.5 seconds spent at zero
 * speed, OnOutOfFuel fires once.
 */
using Branevia.HorizonChase;
using UnityEngine;
using System;

public class CarEngine : Engine
{

    /// <summary>
    /// Recomputed on every UpdateEngine call from the nitro, slope and drift sub-engines. It is not
    /// accumulated across frames.
    /// </summary>
    protected float m_auxiliarySpeeds;

    private bool m_nitro;
    private float m_brakingSpeedThreshold;
    private float m_lesserBrakingForce;
    private float m_inertiaDecelSpeedThreshold;
    private float m_lesserInertiaDecel;
    private float m_outOfFuelTimer;
    private float m_outOfFuelDelay = 1.5f;
    private float m_outOfFuelStoppingTimer;
    private float m_outOfFuelStoppingDuration = 12f;
    /// <summary>
    /// Latches after OnOutOfFuel fires, so the event is not raised again on later frames.
    /// </summary>
    private bool m_engineDead;

    public Action<BaseCar> OnOutOfFuel;
    public Action<float, float> OnStartBoost;

    public override float CurrentSpeed
    {
        // A negative sum reads as 0. The upper bound is the larger of the car's maximum speed and
        // its nitro maximum speed, both converted from KPH.
        get { return Mathf.Clamp(m_currentSpeed + m_auxiliarySpeeds, 0f, Mathf.Max( m_controller.PropertyManager.GetCarMaxSpeedKPH() * KPH_TO_UNITS_PER_SECOND, m_controller.PropertyManager.GetMaxSpeedWithNitroKPH() * KPH_TO_UNITS_PER_SECOND)); }
    }

    public DriftEngine DriftTractionEngine { get; private set; }
    public TractionEngine ReverseEngine { get; private set; }
    public SlopeEngine SlopeController { get; private set; }
    public NitroEngine BoostEngine { get; private set; }
    /// <summary>
    /// Setting this also switches the nitro sub-engine on or off.
    /// </summary>
    public bool IsNitroOn { get { return m_nitro; } set { m_nitro = value; BoostEngine.Nitro(value); } }

    public override float InternalMaxSpeed
    {
        // The maximum scales down with the stopping timer. For example, 6 of 12 seconds gives half
        // of m_maxSpeed, and 0 gives the full value.
        get { return Mathf.Lerp(m_maxSpeed, 0f, m_outOfFuelStoppingTimer / m_outOfFuelStoppingDuration); }
    }

    public override bool IsAccelerating
    {
        get
        {
            return base.IsAccelerating;
        }
        set
        {
            // Only a false-to-true change triggers the start logic and the gear refresh. Setting
            // true again while already accelerating does nothing extra.
            bool t = m_isAccelerating;
            m_isAccelerating = value;
            //We started accelerating
            if (!t && value)
            {
                OnStartAccelerating();
                ReverseEngine.RefreshGears();
            }
        }
    }

    public override float BrakingForce
    {
        get
        {
            // A threshold of zero turns the split off. Otherwise the full force applies only above
            // the threshold: with a threshold of 50, a speed of 50 uses the lesser force.
            if (m_brakingSpeedThreshold == 0f)
                return base.BrakingForce;
            return CurrentSpeedKPH > m_brakingSpeedThreshold ? m_brakingForce : m_lesserBrakingForce;
        }
    }

    public override float InertiaDecel
    {
        get
        {
            // Running out of fuel without nitro forces the lesser deceleration, ahead of any speed
            // threshold.
            if (OutOfFuel && !Controller.IsNitroOn)
                return m_lesserInertiaDecel;
            if (m_inertiaDecelSpeedThreshold == 0f)
                return base.InertiaDecel;
            return CurrentSpeedKPH > m_inertiaDecelSpeedThreshold ? m_inertiaDecel : m_lesserInertiaDecel;
        }
    }

    public override float AnalogAcceleration
    {
        get
        {
            // Only the player's raw input is shaped by the curve. Other cars use the base value.
            if (m_controller.IsPlayer)
            {
                return m_accelCurve.Evaluate(m_inputAcceleration);
            }
            return base.AnalogAcceleration;
        }
    }

    public override float AnalogBraking
    {
        get
        {
            if (m_controller.IsPlayer)
            {
                return m_brakeCurve.Evaluate(m_inputBrake);
            }
            return base.AnalogBraking;
        }
    }

    public bool IsBrakeLightOn
    {
        // Brake lights also stay on before the game has started.
        get { return IsBraking || !RRApplication.Instance.Game.HasGameStarted; }
    }
    
    public CarEngine(float p_maxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce, float p_inertiaDecel, AnimationCurve p_accelCurve, AnimationCurve p_brakingCurve) : base(p_maxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce, p_inertiaDecel, p_accelCurve, p_brakingCurve) {}

    protected override void Initiate()
    {
        base.Initiate();
        ReverseEngine = new TractionEngine(this);
        BoostEngine = new NitroEngine(this);
        // The slope engine starts with fixed values and linear curves. UpdateSlopeData later
        // supplies the property manager's values through SetupSlope.
        SlopeController = new SlopeEngine(this, 50f, 50f, 3f, AnimationCurve.Linear(0f,0f,1f,1f), 500f, 30f, AnimationCurve.Linear(0f, 0f, 1f, 1f), AnimationCurve.Linear(0f, 0f, 1f, 1f));
        DriftTractionEngine = new DriftEngine(this);
        m_outOfFuelTimer = m_outOfFuelDelay;

        // This must come after ReverseEngine is created, because SetTerrainData forwards to it. It
        // also requires at least one track.
        SetTerrainData(RRApplication.Instance.Tracks[0].BaseTerrainFrictionData);
    }

    protected override void CalculateSpeed()
    {
        // The stored speed is floored at zero before the base calculation runs.
        m_currentSpeed = Mathf.Max(m_currentSpeed, 0f);
        base.CalculateSpeed();
        if (OutOfFuel && !Controller.IsNitroOn)
        {
            m_outOfFuelStoppingTimer = Mathf.Min(m_outOfFuelStoppingTimer + TimeManager.deltaTime, m_outOfFuelStoppingDuration);
            if (CurrentSpeed <= 0f)
            {
                // The delay counts down only while the car is stopped. Any movement resets it to
                // the full 1.5 seconds.
                m_outOfFuelTimer -= TimeManager.deltaTime;
                if (!m_engineDead && m_outOfFuelTimer <= 0f)
                {
                    OnOutOfFuel.SafeCall(Controller);
                    m_engineDead = true;
                }
            }
            else
            {
                m_outOfFuelTimer = m_outOfFuelDelay;
            }
        }
        else
        {
            // With fuel or nitro, the stopping timer resets. UpdateAccelTimer runs only on the
            // frame when the timer drops from nonzero, not on every frame.
            var prevValue = m_outOfFuelStoppingTimer;
            m_outOfFuelStoppingTimer = 0f;
            if (prevValue != 0)
            {
                UpdateAccelTimer();
            }
        }
    }

    public void SetLesserBrakingValues(float p_brakingSpeedThreshold, float p_lesserBrakingForce)
    {
        m_brakingSpeedThreshold = p_brakingSpeedThreshold;
        m_lesserBrakingForce = p_lesserBrakingForce;
    }

    public void SetLesserInertiaValues(float p_inertiaDecelSpeedThreshold, float p_lesserInertiaDecel)
    {
        m_inertiaDecelSpeedThreshold = p_inertiaDecelSpeedThreshold;
        m_lesserInertiaDecel = p_lesserInertiaDecel;
    }

    public void SetNitroData(NitroEngineData p_nitroEngineData)
    {
        m_controller.PropertyManager.NitroData = p_nitroEngineData;
        UpdateNitroData();
    }

    public void SetTerrainData(FrictionDebuffData p_data)
    {
        ReverseEngine.OverwriteEngine(p_data);
    }

    public void UpdateNitroData()
    {
        BoostEngine.OverwriteEngine(m_controller.PropertyManager.GetNitroMaxSpeedKPH(), m_controller.PropertyManager.GetNitroZeroToMax(), m_controller.PropertyManager.GetNitroAccelerationCurve(), m_controller.PropertyManager.GetNitroStabilizationSpeed());
    }

    public void UpdateDriftingData(FrictionDebuffData p_data)
    {
        DriftTractionEngine.OverwriteEngine(p_data);
    }

    public void UpdateSlopeData(bool hasFuel = true)
    {
        SlopeEngineData slopeData = m_controller.PropertyManager.SlopeData;

        // Without fuel, the downhill speed is zero, so slopes add no downhill gain.
        float downhillSpeed = hasFuel ? slopeData.MaxSpeedDownhillKPH : 0f;
        SlopeController.SetupSlope(slopeData.MaxSpeedUphillKPH, downhillSpeed, slopeData.TimeUntilMaxSpeed, slopeData.AccelerationCurve, slopeData.BrakeForce);
    }

    public override void UpdateEngine()
    {
        base.UpdateEngine();
        ReverseEngine.UpdateEngine();
        BoostEngine.UpdateEngine();
        SlopeController.UpdateEngine();
        DriftTractionEngine.UpdateEngine();
        // The reverse speed is subtracted from the stored speed, so its effect carries into the
        // next frame. The other sub-engines are added only when CurrentSpeed is read.
        m_currentSpeed -= ReverseEngine.CurrentSpeed;
        m_auxiliarySpeeds = BoostEngine.CurrentSpeed + SlopeController.CurrentSpeed + DriftTractionEngine.CurrentSpeed;
    }

    public override void ApplySpeedBostKPH(float p_boost)
    {
        // The boost is converted from KPH. If nitro is on, the nitro sub-engine's speed is
        // overridden to zero.
        ApplySpeedBoost(p_boost * KPH_TO_UNITS_PER_SECOND);
        if (m_controller.IsNitroOn)
        {
            BoostEngine.OverrideSpeed(0f);
        }
    }

    internal void BreakNitro()
    {
        if (m_controller.IsNitroOn)
        {
            BoostEngine.OverrideSpeed(0f);
        }
    }

    internal override void ApplyRPMBoost(float zeroToMaxBoost, float duration, AnimationCurve accelerationCurve)
    {
        // Boosts with a magnitude of 0.01 or less are ignored, so they raise no OnStartBoost
        // event.
        if(Mathf.Abs(zeroToMaxBoost)>0.01f)
        {
            base.ApplyRPMBoost(zeroToMaxBoost, duration, accelerationCurve);
            OnStartBoost.SafeCall(zeroToMaxBoost, duration);
        }
    }
}
