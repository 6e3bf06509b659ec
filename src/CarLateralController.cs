/*
 * Moves a car sideways by a lateral offset that steering changes directly and impulses push over
 * time. ApplyForce starts an impulse that Update integrates until its speed crosses zero, then
 * fires OnImpulseFinish. Update also snaps the offset to a lateral sweep hit from the owner's
 * collision detector and clamps it to MaxOffset. LateUpdate records the frame's change as
 * CurrentSpeed, so it belongs after Update each frame.
 */
using System;
using UnityEngine;

public class CarLateralController
{
    public System.Action OnImpulseFinish;

    private float m_offset;
    private float m_maxOffset;
    private float m_lateralSpeed;
    private float m_lateralAccel;
    private float m_baseLateralAccel;
    private float _totalSpeed;
    private float _previousOffset;

    private GhostCar _owner;

    public CarLateralController(GhostCar owner)
    {
        m_baseLateralAccel = 20f;
        _owner = owner;
    }

    public float CurrentOffsetDelta { get; set; }
    public float CurrentOffset { get { return m_offset; } }
    public float CurrentSpeed { get { return _totalSpeed; } }

    private float MaxOffset
    {
        get
        {
            // The limit is computed once from the largest lane count plus 3 lane widths and then
            // cached; a value of 0 triggers recomputation, so ForceMaxOffset(0) restores this
            // default.
            if (m_maxOffset == 0f)
            {
                m_maxOffset = (RRApplication.Instance.RaceDataManager.GetMaxNumberOfLanes() + 3) * TrackManager.OFFSET_PER_LANE;
            }
            return m_maxOffset;
        }
    }

    public void ForceMinimumMaxOffset()
    {
        m_maxOffset = RRApplication.Instance.RaceDataManager.GetMinNumberOfLanes() * TrackManager.OFFSET_PER_LANE * 0.95f;
    }

    public void ForceMaxOffset(float p_offset)
    {
        m_maxOffset = p_offset; ;
    }

    public void SetCurrentOffset(float p_offset)
    {
        // SetCurrentOffset resets the accumulated delta, while IncrementOffset adds to it.
        CurrentOffsetDelta = 0f;
        m_offset = p_offset;

        if (float.IsInfinity(m_offset) || float.IsNaN(m_offset))
        {
            m_offset = 0f;
        }
    }

    public void IncrementOffset(float p_offset)
    {
        CurrentOffsetDelta += p_offset;
        m_offset += p_offset;
    }

    public void ApplyForce(float p_force)
    {
        // The impulse decelerates at twice its start speed: force 4 gives speed 4 and accel -8,
        // stopping after 0.5 s having moved 4² / (2 × 8) = 1 unit.
        m_lateralSpeed = p_force;
        m_baseLateralAccel = p_force * 2f;
        m_lateralAccel = -m_baseLateralAccel;
    }

    public void Update()
    {
        if (m_lateralSpeed != 0f)
        {
            m_offset += m_lateralSpeed * TimeManager.deltaTime;
            m_lateralSpeed += m_lateralAccel * TimeManager.deltaTime;

            // Speed sharing the sign of the opposing acceleration means it has passed zero, so the
            // impulse ends here.
            if ((m_lateralSpeed < 0f && m_lateralAccel < 0f) || (m_lateralSpeed > 0f && m_lateralAccel > 0f))
            {
                m_lateralSpeed = m_lateralAccel = 0f;
                OnImpulseFinish.SafeCall();
            }
        }

        // Correct any forced lateral offset
        if (_owner.SplineCollisionDetector.SweepHitLateral)
        {
            // A lateral sweep hit overrides any steering or impulse movement made this frame.
            m_offset = _owner.SplineCollisionDetector.LateralHitDistance;
        }

        m_offset = Mathf.Clamp(m_offset, -MaxOffset, MaxOffset);

        if (float.IsInfinity(m_offset) || float.IsNaN(m_offset))
        {
            m_offset = 0f;
        }
    }

    public void LateUpdate()
    {
        // This is the offset change per frame, not per second.
        _totalSpeed = m_offset - _previousOffset;
        _previousOffset = m_offset;
    }

    private float GetMaxOffset()
    {
        return (_owner.Track.GetNumberOfLanes() + 2) * TrackManager.OFFSET_PER_LANE;
    }
}
