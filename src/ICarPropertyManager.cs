/*
 * Gathers a car's tuning for the engine code. It has settable data blocks for drift, slope, nitro,
 * base car data and car model, plus the nitro uses left. It also has getters for speeds, curves,
 * braking, inertia, turning, nitro, collisions and fuel. The speed getters read from the CarEngine
 * they are passed, and the KPH variants report kilometres per hour.
 */
using System.Collections.Generic;

using UnityEngine;

public interface ICarPropertyManager
{
    DriftFrictionData DriftFrictionData
    {
        get;
        set;
    }

    SlopeEngineData SlopeData
    {
        get;
        set;
    }

    NitroEngineData NitroData
    {
        get;
        set;
    }

    CarData BaseCarData
    {
        get;
        set;
    }

    CarModel CarModel
    {
        get;
        set;
    }

    /// <summary>
    /// RemainingNitroUses can be set, while GetNitroUses only returns a count.
    /// </summary>
    int RemainingNitroUses
    {
        get;
        set;
    }

    /// <summary>
    /// OverrideCarModelValues and SetCarModel both take a CarModel, next to the settable CarModel
    /// property.
    /// </summary>
    void OverrideCarModelValues(CarModel p_model);
    float GetUpgradeValue(UpgradeType p_type);
    void SetUpgradeValues(List<float> p_values);
    float GetCurrentSpeed(CarEngine p_engine);
    float GetCurrentSpeedKPH(CarEngine p_engine);
    float GetNormalizedSpeed(CarEngine p_engine);
    float GetCurrentSpeedKPHMasked(CarEngine p_engine);
    float GetCarMaxSpeed();
    float GetCarMaxSpeedKPH();
    float GetCarZeroToMax();
    float GetSteeringAccelFactor();
    float GetDriftingAccelFactor();
    AnimationCurve GetGearCurve();
    AnimationCurve GetAccelCurve();
    AnimationCurve GetBrakingCurve();
    /// <summary>
    /// Braking and inertia each come as a speed threshold, a force and a lesser force.
    /// </summary>
    float GetBrakingSpeedThreshold();
    float GetBrakingForce();
    float GetLesserBrakingForce();
    float GetInertiaDecelSpeedThreshold();
    float GetInertiaDecel();
    float GetLesserInertiaDecel();
    AnimationCurve GetTurningCurve();
    float GetSpeedThreshold();
    float GetTurningStrength(CarEngine p_engine);
    float GetMaxTurningStrength();
    float GetRelativeCurveForce();
    float GetMultiplierOnCollisionFromTheBack();
    AnimationCurve GetNitroAccelerationCurve();
    float GetMaxSpeedWithNitroKPH();
    float GetNitroMaxSpeedKPH();
    float GetNitroZeroToMax();
    float GetNitroStabilizationSpeed();
    float GetNitroDuration();
    int GetNitroUses();
    float GetSpeedFactorMaxForPropCollision();
    float GetSpeedFactorMinForPropCollision();
    float GetMinimumSpeedThreshold();
    float GetMaxBonus();
    float GetMaximumRaceDistance();
    AnimationCurve GetDistanceFactor();
    AnimationCurve GetRaceCompletionFactor();
    bool GetMaskSpeedCounter();
    float GetMaxFuel();

    void SetCarModel(CarModel p_carModel);
}
