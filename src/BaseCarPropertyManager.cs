using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// You can overwrite predefined methods to get custom values, just extend this class.
/// </summary>
public class BaseCarPropertyManager: ICarPropertyManager
{
    #region Private
    CarData m_baseCarData;
    NitroEngineData m_nitroData;
    SlopeEngineData m_slopeData;
    DriftFrictionData m_driftFrictionData;
    List<float> _currentBonuses;
    CarModel m_carModel;
    #endregion

    #region Public

    public BaseCarPropertyManager(){}

    public BaseCarPropertyManager(CarData p_baseCarData, NitroEngineData p_nitrodata)
    {
        BaseCarData = p_baseCarData;
        NitroData = p_nitrodata;
    }

    public CarData BaseCarData
    {
        get { return m_baseCarData; }
        // Stores a copy of the assigned asset so later overrides do not change the shared CarData.
        set { m_baseCarData = MonoBehaviour.Instantiate(value); }
    }

    public NitroEngineData NitroData
    {
        // Falls back to the application's base data on first access when none was set; slope and
        // drift data do the same.
        get{ return m_nitroData ?? (m_nitroData = RRApplication.Instance.Resources.BaseNitroData); }
        set
        {
            m_nitroData = value;
            // Assigning nitro data resets the remaining uses to the count including the current
            // NitroUses bonus.
            RemainingNitroUses = GetNitroUses();
        }
    }

    public int RemainingNitroUses { get; set; }

    public SlopeEngineData SlopeData
    {
        get { return m_slopeData ?? (m_slopeData = RRApplication.Instance.Resources.BaseSlopeEngineData); }
        set { m_slopeData = value; }
    }

    public DriftFrictionData DriftFrictionData
    {
        get{ return m_driftFrictionData ?? (m_driftFrictionData = RRApplication.Instance.Resources.DriftFrictionData); }
        set { m_driftFrictionData = value; }
    }

    /// <summary>
    /// Lazily fills the bonus list with one zero per UpgradeType value the first time it is read.
    /// </summary>
    private List<float> m_currentBonuses
    {
        get
        {
            if (_currentBonuses == null)
                Startup();

            return _currentBonuses;
        }
        set
        {
            _currentBonuses = value;
        }
    }

    public CarModel CarModel
    {
        get { return m_carModel; }
        set { m_carModel = value; }
    }


    // Method to set a carmodel
    public void SetCarModel(CarModel p_carModel)
    {
        m_carModel = p_carModel;

        // Writes the model values into the copied CarData; BaseCarData must be set first.
        OverrideCarModelValues(p_carModel);
    }

    // Method to override a car model values in this Car Data
    public void OverrideCarModelValues(CarModel p_model)
    {

        m_baseCarData.MaxSpeedInKPH = p_model.MaxSpeedInKPH;
        m_baseCarData.ZeroToMaxSpeedInSeconds = p_model.ZeroToMaxSpeedInSeconds;
        m_baseCarData.TurningStrength = p_model.TurningStrength;
        m_baseCarData.MaxFuel = p_model.TankCapacity;
    }

    void Startup()
    {
        // Capacity equals the number of enum values, and the loop then adds that many zeros so
        // every UpgradeType index is valid.
        _currentBonuses = new List<float>(System.Enum.GetValues(typeof(UpgradeType)).Length);

        for (int i = 0; i < _currentBonuses.Capacity; i++)
        {
            _currentBonuses.Add(0f);
        }
    }

    /// <summary>
    /// Stores the list as given; it must have an entry for every UpgradeType index used, or
    /// GetUpgradeValue throws.
    /// </summary>
    public void SetUpgradeValues(List<float> p_values)
    {
        _currentBonuses = p_values;
    }

    public float GetUpgradeValue(UpgradeType p_type)
    {
        // Indexes by the enum's integer value, so UpgradeType values must run from zero without
        // gaps.
        return m_currentBonuses[(int)p_type];
    }

	public virtual float GetCurrentSpeedKPHMasked(CarEngine p_engine)
	{
        return p_engine.CurrentSpeedKPH * RRApplication.Instance.Configuration.SpeedMaskingFactor;
	}

    public virtual float GetNormalizedSpeed(CarEngine p_engine)
    {
        // Divides by the engine max speed; a zero max speed gives infinity or NaN.
        return p_engine.CurrentSpeedKPH / p_engine.MaxSpeedInKPH;
    }

	public virtual float GetCurrentSpeed(CarEngine p_engine)
	{
		return p_engine.CurrentSpeed;
	}

	public virtual float GetCurrentSpeedKPH(CarEngine p_engine)
	{
		return p_engine.CurrentSpeedKPH;
	}

    public float GetMaxSpeedWithNitroKPH()
    {
        return NitroData.MaxSpeedWhileUsingBoost + GetUpgradeValue(UpgradeType.MaxSpeedWithNitro);
    }

    public float GetMaxTurningStrength()
    {
        return BaseCarData.TurningStrength + GetUpgradeValue(UpgradeType.Steering);
    }

    public float GetTurningStrength(CarEngine p_engine)
    {
        if (BaseCarData == null)
            return 0;

        // Below SpeedThreshold the curve is sampled at speed/threshold, at or above it at 1; e.g.
        // 60 KPH with a 120 threshold samples 0.5.
        float _speedPercentage = p_engine.CurrentSpeedKPH > BaseCarData.SpeedThreshold ? 1 : 
            p_engine.CurrentSpeedKPH / BaseCarData.SpeedThreshold;
        return (BaseCarData.TurningStrength + GetUpgradeValue(UpgradeType.Steering)) * BaseCarData.TurningCurve.Evaluate(_speedPercentage);
    }

    /// <summary>
    /// The acceleration amount we should get to full speed on.
    /// </summary>
    public float GetCarZeroToMax()
    {
        // The bonus is added to seconds, so a negative CarAcceleration bonus makes reaching max
        // speed faster.
        return BaseCarData.ZeroToMaxSpeedInSeconds + GetUpgradeValue(UpgradeType.CarAcceleration);
    }

    public float GetSteeringAccelFactor()
    {
        return BaseCarData.SteeringAccelFactor;
    }

    public float GetDriftingAccelFactor()
    {
        return BaseCarData.DriftingAccelFactor;
    }

    /// <summary>
    /// The desired max speed of the car in m/s.
    /// </summary>
    public float GetCarMaxSpeed()
    {
        // 1 km/h = 1000/3600 m/s; e.g. 180 KPH gives 50 m/s.
        return GetCarMaxSpeedKPH() * Engine.KPH_TO_UNITS_PER_SECOND;
    }

    /// <summary>
    /// The desired max speed of the car in Km/h.
    /// </summary>
    public float GetCarMaxSpeedKPH()
    {
        return BaseCarData.MaxSpeedInKPH + GetUpgradeValue(UpgradeType.MaxSpeed);
    }
    
    public float GetMaxFuel()
    {
        return m_baseCarData.MaxFuel + GetUpgradeValue(UpgradeType.MaxFuel);
    }

    /// <summary>
    /// Gets the gear curve, should a car need one we will always hold it on user level and send it to the engine
    /// </summary>
    public AnimationCurve GetGearCurve()
    {
        return BaseCarData.GearCurve;
    }


    /// <summary>
    /// This is the minimum speed, it will stop sliding the "brakes" once it is slow enough
    /// </summary>
    /// <returns>The minimum speed.</returns>
    public float GetBrakingSpeedThreshold()
    {
        return BaseCarData.BrakingSpeedThreshold;
    }

    /// <summary>
    /// Gets the braking force.
    /// </summary>
    /// <returns>The braking force.</returns>
    public float GetBrakingForce()
    {
        return BaseCarData.BrakingForce;
    }

    /// <summary>
    /// Gets the lesser braking force.
    /// </summary>
    /// <returns>The lesser braking force.</returns>
    public float GetLesserBrakingForce()
    {
        return BaseCarData.LesserBrakingForce;
    }


    /// <summary>
    /// This is the max speed that will start triggering the inertia decel
    /// </summary>
    public float GetInertiaDecelSpeedThreshold()
    {
        return BaseCarData.InertiaDecelSpeedThreshold;
    }

    /// <summary>
    /// This is the rate of the speed decelaration
    /// </summary>
    public float GetInertiaDecel()
    {
        return BaseCarData.InertiaDecel;
    }

    /// <summary>
    /// This is the rate of the speed decelaration
    /// </summary>
    public float GetLesserInertiaDecel()
    {
        return BaseCarData.LesserInertiaDecel;
    }

    /// <summary>
    /// This curve defines the acceleration
    /// </summary>

    public AnimationCurve GetAccelCurve()
    {
        return BaseCarData.AccelerationCurve;
    }

    /// <summary>
    /// This curve defines the braking acceleration
    /// </summary>

    public AnimationCurve GetBrakingCurve()
    {
        return BaseCarData.BrakingCurve;
    }

    /// <summary>
    /// This curve defines the turning
    /// </summary>
    public AnimationCurve GetTurningCurve()
    {
        return BaseCarData.TurningCurve;
    }

    /// <summary>
    /// This speed is the threshold of the TurningCurve
    /// </summary>
    public float GetSpeedThreshold()
    {
        return BaseCarData.SpeedThreshold;
    }

    public float GetRelativeCurveForce()
    {
        return BaseCarData.RelativeCurveForce;
    }

    public float GetMultiplierOnCollisionFromTheBack()
    {
        return BaseCarData.BoostMultiplierOnCollisionFromTheBack;
    }

    public float GetNitroMaxSpeedKPH()
    {
        return NitroData.MaxSpeedBuffInKPH + GetUpgradeValue(UpgradeType.NitroMaxSpeed);
    }

    public float GetNitroDuration()
    {
        return NitroData.NitroDuration + GetUpgradeValue(UpgradeType.NitroDuration);
    }

    public int GetNitroUses()
    {
        // Rounds down after the bonus; e.g. 2 uses plus 1.5 gives 3.
        return Mathf.FloorToInt(NitroData.NumberOfUses + GetUpgradeValue(UpgradeType.NitroUses));
    }

    /// <summary>
    /// This curve defines the acceleration
    /// </summary>
    public AnimationCurve GetNitroAccelerationCurve()
    {
        return NitroData.AccelerationCurve;
    }

    public float GetNitroZeroToMax()
    {
        return NitroData.ZeroToMaxBuffInSeconds;
    }

    public float GetNitroStabilizationSpeed()
    {
        return NitroData.StabilizationSpeed;
    }

    /// <summary>
    /// Speed factor for the prop collisions.
    /// If the speed is higher than this value, it will destroy the prop with
    /// zero damage.
    /// </summary>
    public float GetSpeedFactorMaxForPropCollision()
    {
        return BaseCarData.SpeedFactorMaxForPropCollision;
    }

    /// <summary>
    /// Speed factor for the prop collisions.
    /// If the speed is lower than this value, it will trigger the Crash related
    /// events (destroy car, end race, show UI, etc).
    /// </summary>
    public float GetSpeedFactorMinForPropCollision()
    {
        return BaseCarData.SpeedFactorMinForPropCollision;
    }

    /// <summary>
    /// Minimum threshold to performe any jump trick
    /// </summary>
    public float GetMinimumSpeedThreshold()
    {
        return BaseCarData.MinimumSpeedThreshold;
    }

    /// <summary>
    /// The theoretical longest Distance for a race
    /// </summary>
    public float GetMaximumRaceDistance()
    {
        return BaseCarData.MaximumRaceDistance;
    }

    public float GetMaxBonus()
    {
        return BaseCarData.MaxBonus;
    }

    public AnimationCurve GetDistanceFactor()
    {
        return BaseCarData.DistanceFactor;
    }

    public AnimationCurve GetRaceCompletionFactor()
    {
        return BaseCarData.RaceCompletionFactor;
    }

    // Method to Get Mask Speed Counter Setting
    public bool GetMaskSpeedCounter()
    {
        return BaseCarData.MaskSpeedCounter;
    }

    #endregion
}
