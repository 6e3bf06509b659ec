/*
 * Moves an object along the shared baked curve by the distance a followed car covers. Initialize
 * must run first: it measures the curve length, sets the starting distance and registers the
 * worker and late updates. Each worker update turns the car's speed into a step, advances the
 * travelled distance, derives the wrapped percent, and samples position, tangent and curvature.
 * The late update then applies these to the transform, checks laps and clears LastFrameDistance.
 */
using UnityEngine;
using Branevia.HorizonChase.Jobs;
using System;
using Branevia.HorizonChase.Manager;

public class CurvePosition : MonoBehaviour, ICurveEvaluator, IUpdateable
{
    [SerializeField]
    private Transform m_objectToMove;
    public Vector3 ObjectToMovePosition { get; private set; }
    public Vector3 ObjectToMoveForward { get; private set; }

    public float StartingOffset { get; private set; }

    private GhostCar m_carToFollow = null;
    public float m_distanceTravelled;

    private float m_currentPercent;
    private float m_currentDistance;
    private float m_travelledPercentage;
    private float m_travelledNormalized;
    private float m_forcedOffset = 0;

    private int m_currentLap;
    private float m_nextLapPercentage;

    public float m_aproxLen;
    private float m_halfAproxLen;
    private bool m_initialized = false;
    private bool m_doneFirstUpdate = false;

    private const float EnemyPercentTravelledOffset = 0.0035f;
    private const float PlayerPercentTravelledOffset = 0.00257f;

    private float _currentCurvatureHorizontal;
    private float _currentFilteredCurvatureHorizontal;
    private float _currentSpeed;

    /// <summary>
    /// Read from RRApplication on every access, so a re-bake swaps the curve used here, while
    /// m_aproxLen keeps the length measured in Initialize.
    /// </summary>
    private BakedCurve m_baked
    {
        get
        {
            return RRApplication.Instance.Spline.LastBakedCurve;
        }
    }

    public Action<int> onLapChange;

    public bool SkipNextUpdate;

    public GhostCar ReferenceCar
    {
        get { return m_carToFollow; }
        set { m_carToFollow = value; }
    }

    public float CurrentPercent
    {
        get { return m_currentPercent; }
    }

    public float CurrentDistance
    {
        get { return m_currentDistance; }
    }

    public float TravelledPercentage
    {
        get { return m_travelledPercentage; }
    }

    public float TravelledNormalized
    {
        get { return m_travelledNormalized; }
    }

    public float TravelledDistance
    {
        get { return m_distanceTravelled; }
    }

    public float LastFrameDistance { get; private set; }

    public float LastFramePercent
    {
        get { return PercentForDistance(LastFrameDistance, m_aproxLen); }
    }

    public CollisionDetector CollisionDetector { get; private set; }

    public int CurrentLap
    {
        get { return m_currentLap; }
    }

    private ICurveEvaluator _curveEvaluatorImplementation;

    public bool IsInitialized
    {
        get
        {
            return m_initialized && m_doneFirstUpdate;
        }
    }

    public Vector3 GetPointAtCurvePercentOffset(float p_offset)
    {
        if(!m_initialized)
        {
            return Vector3.zero;
        }
        // FixLoop wraps by one loop: 0.98 plus 0.05 becomes 0.03.
        float offsetedPercent = FixLoop(CurrentPercent + p_offset);
        return m_baked.GetPositionAt(offsetedPercent);
    }

    public float GetCurrentSlope()
    {
        return m_baked.GetSlopeAt(CurrentPercent);
    }

    public float GetSlopeAt(float p_percent)
    {
        return m_baked.GetSlopeAt(p_percent);
    }

    public float GetCurrentCurvatureHorizontal()
    {
        return _currentCurvatureHorizontal;
    }

    public float GetCurrentFilteredCurvatureHorizontal()
    {
        return _currentFilteredCurvatureHorizontal;
    }

    /// <summary>
    /// Adds or subtracts a single 1, so only inputs in [-1, 2] come back inside [0, 1]; 1.0 itself
    /// is kept.
    /// </summary>
    public static float FixLoop(float p_percent)
    {
        if (p_percent > 1.0f)
        {
            p_percent--;
        }

        if (p_percent < 0.0f)
        {
            p_percent++;
        }
        return p_percent;
    }

    public static float LoopDistance(float p1, float p2)
    {
        // Forward distance from p1 to p2 around the loop: p1 0.9 and p2 0.1 give 0.2.
        return Mathf.Repeat(p2 - p1 + 1, 1);
    }

    public Vector3 GetTangentAtCurvePercentOffset(float p_offset)
    {
        float offsetedPercent = FixLoop(CurrentPercent + p_offset);
        return m_baked.GetTangentAt(offsetedPercent);
    }

    public void Initialize(float p_startingOffset)
    {
        if (m_objectToMove == null) {
            m_objectToMove = this.transform;
        }

        StartingOffset = p_startingOffset;

        m_aproxLen = m_baked.CalculateLinearLength();
        m_halfAproxLen = m_aproxLen * 0.5f;

        // The race start percent plus this object's offset, both fractions of the curve, scaled to
        // a distance.
        m_distanceTravelled = m_aproxLen * (RRApplication.Instance.RaceDataManager.RaceStartingPosition + StartingOffset);
        m_nextLapPercentage = 1.0f;
        m_currentLap = 1;

        if (m_carToFollow == null)
        {
            m_carToFollow = RRApplication.Instance.Game.PlayerCars[0];
        }

        JobsManager.Register(this, EUpdateOrder.CurvePosition, 0);
        UpdateableManager.Register(this, EUpdateMode.MainLateUpdate, default(EUpdateOrder), 0);

        m_initialized = true;
    }

    public void ForceOffset(float p_offset)
    {
        m_forcedOffset = p_offset;
    }

    public void ForceDistanceTraveled(float dist)
    {
        m_distanceTravelled = dist;
    }

    private void HandleOffsetChange(float deltaTime, float offset)
    {
        if (!m_initialized)
            return;

        // Without a front sweep hit the step is the given offset; with one, the car's HitDistance
        // replaces it.
        float forwardHit = offset;
        ReplayCar rCar = m_carToFollow as ReplayCar;
        if (!(rCar != null))
        {
            SplineCollisionDetector splineCollisionDetector = m_carToFollow.SplineCollisionDetector;
            if (splineCollisionDetector != null && splineCollisionDetector.SweepHitFront)
            {
                forwardHit = m_carToFollow.SplineCollisionDetector.HitDistance;
            }
        }
        // Only non-replay cars advance m_distanceTravelled here; a forced offset is added once and
        // then cleared.
        if (rCar == null)
        {
            m_distanceTravelled += forwardHit + m_forcedOffset;
            m_forcedOffset = 0f;
        }
        // Sums steps over worker updates until MainLateUpdate resets it.
        LastFrameDistance += forwardHit;

        // With length 1000 and 2350 travelled, current distance is 350, current percent is 0.35
        // and travelled percentage is 2.35.
        m_currentPercent = PercentageUtils.NormalizeRatio(PercentForDistance(Mathf.Repeat(m_distanceTravelled, m_aproxLen), m_aproxLen));
        m_currentDistance = Mathf.Repeat(m_distanceTravelled, m_aproxLen);
        m_travelledPercentage = PercentForDistance(m_distanceTravelled, m_aproxLen);

        _currentCurvatureHorizontal = m_baked.GetCurvatureAt(CurrentPercent);

        PlayerCar pCar = m_carToFollow as PlayerCar;
        if (pCar != null)
        {
            // A stronger curvature is taken at once, and a weaker one is approached at 1.2 per
            // second, so the filtered value holds peaks.
            _currentFilteredCurvatureHorizontal = (Mathf.Abs(_currentCurvatureHorizontal) > Mathf.Abs(_currentFilteredCurvatureHorizontal)) ? _currentCurvatureHorizontal : Mathf.MoveTowards(_currentFilteredCurvatureHorizontal, _currentCurvatureHorizontal, 1.2f * deltaTime);
            pCar.UpdateRemoteViews();
        }

        ObjectToMovePosition = m_baked.GetPositionAt(CurrentPercent);
        ObjectToMoveForward = m_baked.GetTangentAt(CurrentPercent);

        // Together with m_initialized, this makes IsInitialized true.
        m_doneFirstUpdate = true;
    }

    public void MainUpdate()
    {
    }

    public void WorkerUpdate(float deltaTime)
    {
        _currentSpeed = m_carToFollow.CurrentSpeed;
        if(m_carToFollow != null && !SkipNextUpdate)
        {
            // The step is speed times TimeManager.deltaTime times 0.108; the deltaTime argument
            // only drives the curvature filter. SkipNextUpdate skips a single update and is then
            // cleared.
            HandleOffsetChange(deltaTime, _currentSpeed * TimeManager.deltaTime * 0.108f);
        }
        SkipNextUpdate = false;
    }

    public void MainLateUpdate()
    {
        m_objectToMove.position = ObjectToMovePosition;

        // Forward is assigned only for a non-zero tangent, so a degenerate sample keeps the
        // previous facing.
        if(ObjectToMoveForward.sqrMagnitude > Mathf.Epsilon)
        {
            m_objectToMove.forward = ObjectToMoveForward;
        }

        CheckLap();

        var playerTrackView = m_carToFollow.View as IPlayerCarTrackView;
        if(playerTrackView != null)
        {
            playerTrackView.Track.UpdateOffset();
        }
        

        // Cleared after the late update, so the next frame's worker updates start a fresh sum.
        LastFrameDistance = 0;
    }

    public void MainFixedUpdate()
    {
    }
    
    public static float PercentForDistance(float p_distance, float p_length)
    {
        return p_distance / p_length;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public float GetCurrentPercent()
    {
        return CurrentPercent;
    }

    public float GetDistanceToCar(CurvePosition target)
    {
        float myDistance = CurrentDistance;
        float targetDistance = target.CurrentDistance;

        // Shifts both positions so this car sits at half the length; the target's shifted distance
        // minus half is then its signed gap, positive when ahead, within half a lap. With length
        // 1000, this at 950 and the target at 50 give Repeat(-400, 1000) = 600, so 100 ahead,
        // returned as 1000.
        float dist = m_halfAproxLen - myDistance;
        float targetPercent = m_halfAproxLen;

        float targetDistanceToThis = Mathf.Repeat(targetDistance + dist, m_aproxLen);

        return (targetDistanceToThis - targetPercent) * 10f;
    }

    void CheckLap()
    {
        // Progress since the race start percent. A lap counts each time it reaches the next whole
        // number, with the threshold rising by at most one per call. With CheatInfinityLaps the
        // lap number stays put, but listeners are still notified.
        m_travelledNormalized = TravelledPercentage - RRApplication.Instance.RaceDataManager.RaceStartingPosition;
        
        if(m_travelledNormalized >= m_nextLapPercentage)
        {
            if(!RRApplication.Instance.Configuration.CheatInfinityLaps)
            {
                m_currentLap++;
            }

            m_nextLapPercentage++;

            onLapChange.SafeCall(m_currentLap);
        }
    }

    public float DistanceInMeters(float p_percent)
    {
        // Equals percent times length times 10, the same factor GetDistanceToCar applies.
        return p_percent * m_aproxLen / 0.1f;
    }

    public float GetCurrentDistanceTravelled() {
        return m_distanceTravelled;
    }
}
