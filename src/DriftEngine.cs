/*
 * Engine that accelerates only while its owner's controller reports drifting, and only once a
 * delay from DriftFrictionData has passed since each drift started. It reports its speed negated.
 */
using UnityEngine;

public class DriftEngine : Engine
{
    private float m_debuffDelay;
    private float m_timer;
    private bool m_lastDriftingState;

    public DriftEngine(CarEngine p_owner)
    {
        Owner = p_owner;
    }
    public CarEngine Owner { get; private set; }

    public override float CurrentSpeed { get { return base.CurrentSpeed * (-1f); } }

    internal override void OverwriteEngine(FrictionDebuffData p_data)
    {
        base.OverwriteEngine(p_data);

        if (p_data is DriftFrictionData)
        {
            var data = p_data as DriftFrictionData;
            m_debuffDelay = data.DebuffDelay;
        }
    }

    public override void UpdateEngine()
    {
        // Only a change of drift state is handled, and only the start of a drift rearms the delay
        // timer.
        if (m_lastDriftingState != Owner.Controller.IsDrifting)
        {
            m_lastDriftingState = Owner.Controller.IsDrifting;
            OnStateChange(m_lastDriftingState);
        }

        m_timer = Mathf.Max(m_timer - TimeManager.deltaTime, 0f);

        // With DebuffDelay 0.5, acceleration begins 0.5 s into each drift and stops as soon as
        // drifting ends.
        IsAccelerating = m_lastDriftingState && (m_timer == 0f);

        base.UpdateEngine();
    }

    private void OnStateChange(bool p_newState)
    {
        if (p_newState)
        {
            m_timer = m_debuffDelay;
        }
    }
}
