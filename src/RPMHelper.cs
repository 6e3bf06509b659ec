using UnityEngine;

/// <summary>
/// The car's revs smoothed for display, so gear shifts sweep the needle instead of jumping it.
/// </summary>
public class RPMHelper
{
    private const float SMOOTHING = 8f;

    private readonly PlayerCar m_car;
    private float m_rpm;

    public RPMHelper(PlayerCar p_car)
    {
        m_car = p_car;
    }

    public float GetRPM()
    {
        if (m_car.GearBox != null)
            m_rpm = Mathf.Lerp(m_rpm, m_car.NormalizedRPM, SMOOTHING * TimeManager.deltaTime);
        return m_rpm;
    }
}
