/*
 * An Engine whose acceleration and speed also depend on the owning CarEngine. It counts as
 * accelerating only while both the owner and its own flag are set, and its speed is scaled by the
 * owner's normalized speed. Setting the flag to false calls OverrideSpeed(0).
 */
using UnityEngine;

/// <summary>
/// Custom engine class for traction
/// </summary>
public class TractionEngine : Engine
{

    public TractionEngine(CarEngine p_owner)
    {
        Owner = p_owner;
    }

    public TractionEngine(CarEngine p_owner, float p_maxSpeed, float p_zeroToMax, AnimationCurve p_gearCurve, float p_brakeForce, float p_inertiaDecel, AnimationCurve p_accelCurve, AnimationCurve p_brakingCurve) : base(p_maxSpeed, p_zeroToMax, p_gearCurve, p_brakeForce, p_inertiaDecel, p_accelCurve, p_brakingCurve)
    {
        Owner = p_owner;
    }

    #region public properties
    public CarEngine Owner { get; private set; }

    public bool IsAccelerating
    {
        get
        {
            return Owner.IsAccelerating && m_isAccelerating;
        }
        set
        {
            var l_oldValue = m_isAccelerating;
            m_isAccelerating = value;

            //if it has stopped accelerating the engine must slow down
            if (!value)
            {
                // Runs on every false assignment, including when the flag was already false.
                OverrideSpeed(0);
            }
            // Gears are refreshed only on a change from false to true; setting true again does
            // nothing more.
            if(!l_oldValue && value)
            {
                Owner.RefreshGears();
            }
        }
    }

    public float CurrentSpeed
    {
        get
        {
            // Example: internal speed 20 with owner NormalizedSpeed 0.5 gives 10; the result is 0
            // whenever IsAccelerating is false.
            return IsAccelerating ? m_currentSpeed*Owner.NormalizedSpeed : 0;
            
        }
    }
    #endregion

	private bool m_waitingToAccelerate;

}
