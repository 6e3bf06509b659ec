/*
 * Enemy engine whose reported speed adds auxiliary speeds and clamps the total between zero and
 * the car's max speed scaled by the rubber-banding MaxSpeedFactor from race data.
 */
using UnityEngine;


public class EnemyCarEngine : CarEngine
{
    private RubberBandingData m_rubberBandingData;


    public EnemyCarEngine(float p_maxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce, float p_inertiaDecel, AnimationCurve p_accelCurve, AnimationCurve p_brakingCurve) : base(p_maxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce, p_inertiaDecel, p_accelCurve, p_brakingCurve)
    {
        m_rubberBandingData = RRApplication.Instance.RaceDataManager.Data.RubberBanding;
    }

    /// <summary>
    /// A max speed of 50 with factor 1.2 caps the reported speed at 60.
    /// </summary>
    public override float CurrentSpeed { get { return Mathf.Clamp(m_currentSpeed + m_auxiliarySpeeds, 0f, m_controller.PropertyManager.GetCarMaxSpeed() * m_rubberBandingData.MaxSpeedFactor); } }
}
