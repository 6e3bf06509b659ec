using UnityEngine;

/// <summary>
/// You can overwrite predefined methods to get custom values, just extend this class.
/// </summary>
public class EnemyCarPropertyManager: BaseCarPropertyManager
{
    // Attributes
    private float m_currentRubberBandBonus;
    private EnemyDriver m_driver;

    // Properties
    public EnemyDriver Driver
    {
        get { return m_driver; }
        set { m_driver = value; }
    }

    public float CurrentRubberBandBonus
    {
        get{ return m_currentRubberBandBonus; }
    }

    // Values override
	public override float GetCurrentSpeed(CarEngine p_engine)
	{
        // Without a driver the base speed is used and the stored bonus is not updated.
        if (m_driver == null)
            return base.GetCurrentSpeed(p_engine);

        // Get Rubber Band Value for this frame
        float _frameBand = m_driver.RubberBanding.GetRubberBandBonus(p_engine.Controller as EnemyCar);

        // Lerp the rubber band bonus towards this frame's value
        m_currentRubberBandBonus = Mathf.Lerp(m_currentRubberBandBonus, _frameBand, TimeManager.deltaTime * 0.5f);

		// Clamped at zero so a negative rubber band cannot make the car go backwards.
		return Mathf.Clamp(base.GetCurrentSpeed(p_engine) * m_driver.GetSpeedMultiplier() + m_currentRubberBandBonus, 0f, float.PositiveInfinity);
	}

    public override float GetCurrentSpeedKPH(CarEngine p_engine)
    {
        // Converts the m/s bonus to KPH using the last smoothed value; e.g. 5 m/s adds 18 KPH.
        return base.GetCurrentSpeedKPH(p_engine) + m_currentRubberBandBonus / Engine.KPH_TO_UNITS_PER_SECOND;
    }
}
