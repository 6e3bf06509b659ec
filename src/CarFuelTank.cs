/*
 * Tracks a car's fuel in a main tank plus a reserve sized at a tenth of capacity, draining it each
 * frame from the attached CarEngine's state and on collisions. UpdateFuel does nothing until
 * SetEngine supplies an engine. Each drain path runs DepleteFuel and then the low-fuel and
 * out-of-fuel checks. Those checks fire OnFuelLow and OnOutOfFuel once each, latched by flags that
 * RegainFuel clears. Rates and thresholds come from the application configuration.
 */
using System;
using UnityEngine;

[Serializable]
public class CarFuelTank
{
    private CarEngine m_engine;
    private GlobalConfiguration m_configRef;

    private float m_tankCapacity;
    private float m_reserveTankCapacity;
    private float m_currentFuelLevel;
    private float m_reserveFuelLevel;
    private float m_regainAmount;
    private bool m_lowFuelWarned;
    private bool m_outOfFuelWarned;

    public Action OnFuelLow;
    public Action OnOutOfFuel;
    public Action OnFuelRegain;

    public CarFuelTank(float p_tankCapacity)
    {
        // With capacity 100, the reserve capacity, the starting reserve level and the regain
        // amount are all 10.
        m_regainAmount = m_reserveTankCapacity = m_reserveFuelLevel = p_tankCapacity * 0.1f;
        m_tankCapacity = m_currentFuelLevel = p_tankCapacity;
        m_configRef = RRApplication.Instance.Configuration;
    }

    public float FuelLevel { get { return m_currentFuelLevel; } }
    public float ReserveLevel { get { return m_reserveFuelLevel; } }
    public float FuelLevelNormalized { get { return m_currentFuelLevel / m_tankCapacity; } }
    public float ReserveLevelNormalized { get { return m_reserveFuelLevel / m_reserveTankCapacity; } }

    public void SetEngine(CarEngine p_engine)
    {
        m_engine = p_engine;
    }

    public void UpdateFuel()
    {
        if (m_engine == null) { return; }

        if (m_engine.IsAccelerating)
        {
            float fuelFactor = m_configRef.FuelDepletionRate;
            // During nitro this factor replaces the base depletion rate rather than multiplying
            // it.
            if (m_engine.IsNitroOn) { fuelFactor = m_configRef.FuelNitroDepletionFactor; }

            DepleteFuel(fuelFactor * TimeManager.deltaTime);
        }
        else if (m_engine.CurrentSpeedKPH <= 0f)
        {
            DepleteFuel(m_configRef.FuelDepletionOnIdleFactor * TimeManager.deltaTime);
        }

        CheckLowFuel();
        CheckOutOfFuel();
    }

    private void DepleteFuel(float change)
    {
        float newLevel = m_currentFuelLevel - change;
        m_currentFuelLevel = Mathf.Max(newLevel, 0f);

        // Overflow spills into the reserve: level 2 with change 5 gives newLevel -3, so main
        // becomes 0 and reserve loses 3. Reaching exactly zero leaves the reserve untouched.
        if (m_currentFuelLevel <= 0f && newLevel < 0f)
        {
            float newReserveLevel = m_reserveFuelLevel + newLevel;
            m_reserveFuelLevel = Mathf.Max(newReserveLevel, 0f);
        }
    }

    public void LosePropCollisionFuel()
    {
        DepleteFuel(RRApplication.Instance.Configuration.PropCollisionFuelLoss);
        CheckLowFuel();
        CheckOutOfFuel();
    }

    public void LoseCarCollisionFuel()
    {
        DepleteFuel(RRApplication.Instance.Configuration.CarCollisionFuelLoss);
        CheckLowFuel();
        CheckOutOfFuel();
    }

    public void RegainFuel()
    {
        m_currentFuelLevel = Mathf.Min(m_currentFuelLevel + m_regainAmount, m_tankCapacity);
        // Since the reserve capacity equals the regain amount, this refills the reserve
        // completely.
        m_reserveFuelLevel = m_regainAmount;

        // Clearing both latches lets the low-fuel and out-of-fuel warnings fire again on a later
        // drain.
        if (m_outOfFuelWarned)
        {
            OnFuelRegain.SafeCall();
            m_outOfFuelWarned = false;
            m_lowFuelWarned = false;
        }

        if (FuelLevelNormalized > m_configRef.FuelLowThreshold)
        {
            OnFuelRegain.SafeCall();
            m_lowFuelWarned = false;
        }
    }

    public void TutorialLowFuel()
    {
        // Whether this warns depends on FuelLowThreshold being at least 0.2.
        m_currentFuelLevel = m_tankCapacity * 0.2f;
        CheckLowFuel();
    }

    private void CheckLowFuel()
    {
        if (!m_lowFuelWarned && FuelLevelNormalized <= m_configRef.FuelLowThreshold)
        {
            m_lowFuelWarned = true;
            OnFuelLow.SafeCall();
        }
    }

    private void CheckOutOfFuel()
    {
        // Out of fuel requires both the main tank and the reserve to be empty.
        if (!m_outOfFuelWarned && m_currentFuelLevel <= 0f && m_reserveFuelLevel <= 0f)
        {
            m_outOfFuelWarned = true;
            OnOutOfFuel.SafeCall();
        }
    }

    public void SetFuel(int value)
    {
        // Sets an absolute amount in capacity units, without clamping and without touching the
        // reserve.
        m_currentFuelLevel = value;
        CheckLowFuel();
        CheckOutOfFuel();
    }

    public void ForceNoFuel()
    {
        m_currentFuelLevel = 0;
        m_reserveFuelLevel = 0f;
        CheckLowFuel();
        CheckOutOfFuel();
    }
}
