/*
 * Produces a smoothed tilt rotation for a turning car. TurnRotationData holds the angle, axis,
 * speed threshold and smoothness rates. The helper precomputes left and right limit rotations for
 * normal turns and for drifts, where the angle is scaled by DriftRotationFactor. Each
 * GetFrameRotation call picks a target from TurningDirection and the drift flag, then moves the
 * stored rotation toward it at a rate set by speed and state. Because that stored rotation
 * advances on every call, call it once per frame; it can also snap the result to fixed angle
 * steps.
 */
using UnityEngine;

[System.Serializable]
public class TurnRotationData
{
    public Vector3 Axis;
    
    //Angle is the rotation amount
    public float Angle = 15.0f;

    //SpeedThreshold is the speed to reach the maximum rotation on the axis
    public float SpeedThreshold = 56f;     //15 meters/sec = 56 KM/H approx.

    //SpeedSmoothness is the speed of the change on the axis
    public float ForwardSmoothness = 4.5f;
    public float ReturningSmoothness = 9f;
    public float DriftSmoothness = 2;

    //DriftRotationFactor is a factor of the rotation during the drift state
    public float DriftRotationFactor = 1f;
}

public class TurnRotationHelper
{
    class RotationLimits
    {
        public Quaternion LeftRotation;
        public Quaternion RightRotation;

        public RotationLimits(float p_angle, Vector3 p_axis)
        {
            LeftRotation = Quaternion.AngleAxis(-p_angle, p_axis);
            RightRotation = Quaternion.AngleAxis(p_angle, p_axis);
        }

        public Quaternion GetRotation(float p_direction)
        {
            // Maps direction -1 to the left limit, 1 to the right limit and 0 to halfway;
            // Quaternion.Lerp clamps, so values beyond ±1 give the limits.
            return Quaternion.Lerp(LeftRotation, RightRotation, (p_direction + 1) / 2f);
        }
    }

    private RotationLimits m_curveRotation;
    private RotationLimits m_driftRotation;
    private TurnRotationData m_rotationData;

    private Quaternion m_previousRotation;
    private float m_turningDirection;

    public TurnRotationHelper(TurnRotationData p_rotationData)
    {
        m_rotationData = p_rotationData;
        m_curveRotation = new RotationLimits(m_rotationData.Angle, m_rotationData.Axis);
        m_driftRotation = new RotationLimits(m_rotationData.Angle * m_rotationData.DriftRotationFactor, m_rotationData.Axis);        
        m_previousRotation = Quaternion.identity;
    }

    public float TurningDirection
    {
        get { return m_turningDirection; }
        set { m_turningDirection = value; }
    }
    
    public Quaternion GetFrameRotation(float p_currentSpeedKPH, bool p_isDrifting, bool p_roundQuaternion = false, float p_roundAngles = 4.5f)
    {
        // Uses TimeManager.deltaTime as the time step.
        return GetFrameRotation(p_currentSpeedKPH, p_isDrifting, TimeManager.deltaTime, p_roundQuaternion, p_roundAngles);
    }
    
    public Quaternion GetFrameRotation(float p_currentSpeedKPH, bool p_isDrifting, float deltaTime, bool p_roundQuaternion = false, float p_roundAngles = 4.5f)
    {
        // A zero threshold counts as full speed. Example: 28 km/h with threshold 56 gives 0.5.
        float l_normalizedSpeed = m_rotationData.SpeedThreshold == 0 ? 1.0f : Mathf.Clamp01(p_currentSpeedKPH / m_rotationData.SpeedThreshold);
        Quaternion l_finalRotation;
        if (m_turningDirection == 0)        //being 0 for the case he is currently releasing the moving key
        {
            l_finalRotation = Quaternion.identity;
            l_normalizedSpeed *= m_rotationData.ReturningSmoothness;
        }
        else if (p_isDrifting)              
        {
            l_finalRotation = m_driftRotation.GetRotation(m_turningDirection);
            l_normalizedSpeed *= m_rotationData.DriftSmoothness;
        }
        else                                
        {
            l_finalRotation = m_curveRotation.GetRotation(m_turningDirection);
            l_normalizedSpeed *= m_rotationData.ForwardSmoothness;
        }

        // Continuing the example: a normal turn gives 0.5 × 4.5 = 2.25, and with deltaTime 0.02
        // the rotation moves 4.5% of the way to its target this frame; at zero speed it does not
        // move at all.
        m_previousRotation = Quaternion.Lerp(m_previousRotation, l_finalRotation, deltaTime * l_normalizedSpeed);

        if(p_roundQuaternion){
            // Only the returned value is snapped; m_previousRotation keeps the unrounded rotation,
            // so smoothing is unaffected.
            return RoundQuaternion(m_previousRotation, p_roundAngles);
        }
        return m_previousRotation;
    }

    private Quaternion RoundQuaternion(Quaternion p_current, float p_snapSize)
    {
        float l_halfSnapSize = p_snapSize/2;
        // Adding half a step before truncating rounds each angle to the nearest multiple of the
        // step; eulerAngles lie in 0 to 360, so truncation acts as floor. Example with step 4.5: 7
        // becomes 9.25 / 4.5 = 2.05, truncated to 2, giving 9.
        Vector3 l_euler = p_current.eulerAngles + new Vector3(l_halfSnapSize,l_halfSnapSize,l_halfSnapSize);
        
        for (int i = 0; i < 3; i++){
            l_euler[i] = (int)(l_euler[i] / p_snapSize) * p_snapSize;
         }
        
        return Quaternion.Euler(l_euler);
    }
}
