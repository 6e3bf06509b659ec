/*
 * Models a car's speed in m/s. Start converts the km/h top speed and starts the engine. While the
 * engine runs below top speed, each Update reads the gear curve at the elapsed fraction of the
 * zero-to-max time and scales it by top speed.
 */
using UnityEngine;

public class Car : MonoBehaviour 
{
    public enum CarTireGrip
    {
        None, Low, Mid, High
    }

    public enum CarFuelConsumption
    {
        None, Low, Mid, High
    }

    [SerializeField] private float m_maxSpeedInKilometersPerHour;
    [SerializeField] private float m_ZeroToMaxSpeedInSeconds;
    [SerializeField] AnimationCurve m_gearCurve;
    [SerializeField] CarTireGrip m_tireGrip;
    [SerializeField] CarFuelConsumption m_fuelConsumption;

    bool m_hasEngineStarted;
    float m_currentSpeed;
    float m_maxSpeed;
    float m_currentAcceleration;

    float m_perfectAccelerationTimer;
    float m_perfectAccelerationNormalized;

    protected virtual void Start()
    {
        m_currentSpeed = 0;
        // For example, 180 km/h / 3.6 = 50 m/s.
        m_maxSpeed = m_maxSpeedInKilometersPerHour / 3.6f;
        StartEngine();
    }

    public float GetSpeed()
    {
        return m_currentSpeed;
    }

    internal void StartEngine()
    {
        // Starting is idempotent; later calls return without changes.
        if (m_hasEngineStarted)
            return;
        m_hasEngineStarted = true;
    }
    protected virtual void Update()
    {
        if (m_hasEngineStarted)
        {
            if (m_currentSpeed < m_maxSpeed)
            {
                // Speed is sampled before the timer advances, so each frame uses the previous
                // fraction. With 10 s to max, after 5 s this gives curve(0.5) × max.
                m_currentSpeed = m_gearCurve.Evaluate(m_perfectAccelerationNormalized) * m_maxSpeed;
                m_perfectAccelerationTimer += TimeManager.deltaTime;
                m_perfectAccelerationNormalized = m_perfectAccelerationTimer / m_ZeroToMaxSpeedInSeconds;
            }
        }
    }
}
