using UnityEngine;

/// <summary>
/// Speed model of every car engine. While accelerating, a timer runs through the zero-to-max
/// seconds and the gear curve maps its fraction to the share of top speed that is reached; braking
/// and coasting take speed off at BrakingForce and InertiaDecel, both in km/h per second. Speeds
/// are kept in units (metres) per second; the constructors take km/h.
/// </summary>
public class Engine
{
    public const float KPH_TO_UNITS_PER_SECOND = 0.2777778f;

    protected BaseCar m_controller;
    protected float m_currentSpeed;
    protected bool m_isAccelerating;
    protected float m_maxSpeed;
    protected float m_zeroToMax;
    protected AnimationCurve m_gearCurve;
    protected float m_brakingForce;
    protected float m_inertiaDecel;
    protected AnimationCurve m_accelCurve;
    protected AnimationCurve m_brakeCurve;
    protected float m_inputAcceleration;
    protected float m_inputBrake;

    private float m_accelTimer;
    private float m_boost;
    private float m_boostDuration;
    private float m_boostTime;
    private AnimationCurve m_boostCurve;

    /// <summary>
    /// A blank engine; OverwriteEngine gives it its values.
    /// </summary>
    public Engine()
    {
        Initiate();
    }

    public Engine(float p_maxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce, float p_inertiaDecel, AnimationCurve p_accelCurve, AnimationCurve p_brakingCurve)
    {
        m_maxSpeed = p_maxSpeed * KPH_TO_UNITS_PER_SECOND;
        m_zeroToMax = p_zeroToMax;
        m_gearCurve = p_gearCurve;
        m_brakingForce = p_brakeForce;
        m_inertiaDecel = p_inertiaDecel;
        m_accelCurve = p_accelCurve;
        m_brakeCurve = p_brakingCurve;
        Initiate();
    }

    #region Properties
    public virtual float CurrentSpeed { get { return m_currentSpeed; } }
    public float CurrentSpeedKPH { get { return CurrentSpeed / KPH_TO_UNITS_PER_SECOND; } }
    public virtual float InternalMaxSpeed { get { return m_maxSpeed; } }
    public float MaxSpeedInKPH { get { return m_maxSpeed / KPH_TO_UNITS_PER_SECOND; } }
    public float NormalizedSpeed { get { return m_maxSpeed > 0f ? CurrentSpeed / m_maxSpeed : 0f; } }
    public virtual float BrakingForce { get { return m_brakingForce; } }
    public virtual float InertiaDecel { get { return m_inertiaDecel; } }
    /// <summary>
    /// Share of the acceleration and of the braking that is applied; full unless an analog input
    /// says otherwise.
    /// </summary>
    public virtual float AnalogAcceleration { get { return 1f; } }
    public virtual float AnalogBraking { get { return 1f; } }

    public virtual bool IsAccelerating
    {
        get { return m_isAccelerating; }
        set
        {
            if (!m_isAccelerating && value)
                OnStartAccelerating();
            m_isAccelerating = value;
        }
    }

    public bool IsBraking { get { return m_inputBrake > 0f; } }
    public bool OutOfFuel { get; set; }
    public BaseCar Controller { get { return m_controller; } }

    /// <summary>
    /// Pressing the accelerator at all makes the engine accelerate; how far it is pressed scales the
    /// acceleration through AnalogAcceleration.
    /// </summary>
    public float InputAcceleration
    {
        get { return m_inputAcceleration; }
        set { m_inputAcceleration = value; IsAccelerating = value > 0f; }
    }

    public float InputBrake { get { return m_inputBrake; } set { m_inputBrake = value; } }
    public bool IsSteering { get; set; }
    public bool IsDrifting { get; set; }
    /// <summary>
    /// Multiply the acceleration while steering or drifting; drifting wins when both hold.
    /// </summary>
    public float SteeringAccelFactor { get; set; }
    public float DriftingAccelFactor { get; set; }

    /// <summary>
    /// The start boost still in effect: the boost given to ApplyRPMBoost shaped by its curve over its
    /// duration, then 0. Negative for a failed start.
    /// </summary>
    public float StartBoost
    {
        get
        {
            if (m_boostTime >= m_boostDuration)
                return 0f;
            return m_boost * (m_boostCurve != null && m_boostCurve.length > 0 ? m_boostCurve.Evaluate(m_boostTime / m_boostDuration) : 1f);
        }
    }
    public bool IsBoosting { get { return StartBoost > 0f; } }
    public bool IsBoostingFail { get { return StartBoost < 0f; } }
    public float BoostingFailTime { get { return IsBoostingFail ? m_boostTime : 0f; } }
    #endregion

    public void SetController(BaseCar p_controller)
    {
        m_controller = p_controller;
    }

    protected virtual void Initiate()
    {
        m_currentSpeed = 0f;
        m_accelTimer = 0f;
        SteeringAccelFactor = DriftingAccelFactor = 1f;
    }

    public virtual void UpdateEngine()
    {
        if (m_boostTime < m_boostDuration)
            m_boostTime += TimeManager.deltaTime;
        CalculateSpeed();
    }

    /// <summary>
    /// Above the top speed, or off the throttle, the speed only falls; on the throttle it follows the
    /// gear curve up to the top speed, never dropping below the speed it already has.
    /// </summary>
    protected virtual void CalculateSpeed()
    {
        float deltaTime = TimeManager.deltaTime;
        float maxSpeed = InternalMaxSpeed;
        bool accelerating = IsAccelerating && !IsBraking;

        if (accelerating && m_currentSpeed <= maxSpeed)
        {
            float factor = IsDrifting ? DriftingAccelFactor : IsSteering ? SteeringAccelFactor : 1f;
            m_accelTimer = Mathf.Min(m_accelTimer + deltaTime * AnalogAcceleration * factor * (1f + StartBoost), m_zeroToMax);
            m_currentSpeed = Mathf.Max(m_currentSpeed, maxSpeed * GetGearFactor(m_accelTimer));
        }
        else
        {
            float decel = IsBraking ? BrakingForce * AnalogBraking : InertiaDecel;
            m_currentSpeed = Mathf.Max(m_currentSpeed - decel * KPH_TO_UNITS_PER_SECOND * deltaTime, accelerating ? maxSpeed : 0f);
            UpdateAccelTimer();
        }
    }

    /// <summary>
    /// Share of top speed reached after p_time seconds of acceleration; a straight line without a
    /// gear curve.
    /// </summary>
    private float GetGearFactor(float p_time)
    {
        float fraction = m_zeroToMax > 0f ? Mathf.Clamp01(p_time / m_zeroToMax) : 1f;
        return m_gearCurve != null && m_gearCurve.length > 0 ? Mathf.Clamp01(m_gearCurve.Evaluate(fraction)) : fraction;
    }

    /// <summary>
    /// Puts the acceleration timer where the gear curve gives the current speed, so acceleration
    /// goes on from this speed after it was changed from outside or the top speed moved.
    /// </summary>
    protected void UpdateAccelTimer()
    {
        float target = InternalMaxSpeed > 0f ? Mathf.Clamp01(m_currentSpeed / InternalMaxSpeed) : 0f;
        float low = 0f, high = 1f;
        for (int i = 0; i < 16; i++)
        {
            float middle = (low + high) * 0.5f;
            if (GetGearFactor(middle * m_zeroToMax) < target) low = middle;
            else high = middle;
        }
        m_accelTimer = high * m_zeroToMax;
    }

    protected virtual void OnStartAccelerating()
    {
        UpdateAccelTimer();
    }

    public void RefreshGears()
    {
        UpdateAccelTimer();
    }

    public void ApplySpeedBoost(float p_unitsPerSecond)
    {
        OverrideSpeed(m_currentSpeed + p_unitsPerSecond);
    }

    public virtual void ApplySpeedBostKPH(float p_boost)
    {
        ApplySpeedBoost(p_boost * KPH_TO_UNITS_PER_SECOND);
    }

    public void OverrideSpeed(float p_unitsPerSecond)
    {
        m_currentSpeed = Mathf.Max(p_unitsPerSecond, 0f);
        UpdateAccelTimer();
    }

    public void OverrideSpeedKPH(float p_speed)
    {
        OverrideSpeed(p_speed * KPH_TO_UNITS_PER_SECOND);
    }

    /// <summary>
    /// Scales the top speed, e.g. 0.8 caps the car at 80% once it has finished.
    /// </summary>
    public void ApplyMaxSpeedFactor(float p_factor)
    {
        m_maxSpeed *= p_factor;
        UpdateAccelTimer();
    }

    /// <summary>
    /// For the duration the acceleration timer runs 1 + boost times as fast, the boost shaped by the
    /// curve over the duration.
    /// </summary>
    internal virtual void ApplyRPMBoost(float zeroToMaxBoost, float duration, AnimationCurve accelerationCurve)
    {
        m_boost = zeroToMaxBoost;
        m_boostDuration = duration;
        m_boostTime = 0f;
        m_boostCurve = accelerationCurve;
    }

    /// <summary>
    /// Takes a surface's friction values; without data the engine keeps its own.
    /// </summary>
    internal virtual void OverwriteEngine(FrictionDebuffData p_data)
    {
        if (p_data != null)
            OverwriteEngine(p_data.MaxSpeedInKPH, p_data.TimeUntilMaxSpeed, p_data.AccelerationCurve, p_data.BrakeForce);
    }

    /// <summary>
    /// p_decel (km/h per second) is both how fast the speed settles once the engine stops
    /// accelerating and how hard it brakes.
    /// </summary>
    public void OverwriteEngine(float p_maxSpeedKPH, float p_zeroToMax, AnimationCurve p_gearCurve, float p_decel)
    {
        m_maxSpeed = p_maxSpeedKPH * KPH_TO_UNITS_PER_SECOND;
        m_zeroToMax = p_zeroToMax;
        m_gearCurve = p_gearCurve;
        m_brakingForce = m_inertiaDecel = p_decel;
        UpdateAccelTimer();
    }
}
