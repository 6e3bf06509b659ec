using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gears and engine revs from the car's speed. The RPM curve maps normalized speed to normalized
/// revs; every drop of the curve is a shift, so a curve that falls twice has three gears.
/// </summary>
public class GearBox
{
    private readonly AnimationCurve m_rpmCurve;
    private readonly PlayerCar m_car;
    private readonly List<float> m_shiftSpeeds = new List<float>();

    public Action<int> OnGearChange;

    public int CurrentGear { get; private set; }
    public float NormalizedRPM { get; private set; }

    public GearBox(AnimationCurve p_rpmCurve, PlayerCar p_car)
    {
        m_rpmCurve = p_rpmCurve != null && p_rpmCurve.length > 0 ? p_rpmCurve : null;
        m_car = p_car;
        CurrentGear = 1;
        if (m_rpmCurve == null)
            return;
        Keyframe[] keys = m_rpmCurve.keys;
        for (int i = 1; i < keys.Length; i++)
        {
            if (keys[i].value < keys[i - 1].value)
                m_shiftSpeeds.Add(keys[i].time);
        }
    }

    public void Update()
    {
        float speed = Mathf.Clamp01(m_car.NormalizedSpeed);
        NormalizedRPM = m_rpmCurve != null ? m_rpmCurve.Evaluate(speed) : speed;

        int gear = 1;
        for (int i = 0; i < m_shiftSpeeds.Count && m_shiftSpeeds[i] <= speed; i++)
            gear++;

        if (gear != CurrentGear)
        {
            CurrentGear = gear;
            OnGearChange.SafeCall(gear);
        }
    }
}
