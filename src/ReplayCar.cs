/*
 * Drives a replayed car along a track curve. Each Update first records curvature beyond the
 * configured tolerance, then derives speed and lateral rate from how far the curve distance and
 * the lateral offset moved since the last frame, both converted to km/h. Finally it passes a turn
 * direction to the view. The constructor stores the curve position, makes this car its reference
 * car and reads tolerances from configuration.
 */
using Branevia.HorizonChase.Replay;
using UnityEngine;

public class ReplayCar : GhostCar {
    private CurvePosition m_curvePosition;
    private float m_lateralOffset;
    private float m_curveTolerance;
    private float _previousDistance;
    private float _previousLateral;
    private float _rotationAccel ;
    private float DriftSpeedTolerance { get; set; }

    protected CarLateralController _lateralController;

    public float LastCurvature { get; set; }

    public bool AutoDriveEnabled { get; set; }

    public override float LateralOffset {
        get { return _lateralController.CurrentOffset; }
    }

    public override float CurrentSpeed {
        get { return m_currentSpeed; }
    }

    public bool IsActive { get { return m_isActive; } set { m_isActive = value; } }

    public ReplayPlayer ReplayPlayer { get; set; }

    public EnemyCarSplineController SplineController { get; set; }

    /// <summary>
    /// Dividing a per-second rate by this factor gives km/h, e.g. 10 units/s / 0.2777778 = 36.
    /// </summary>
    private float KPH_TO_UNITS_PER_SECOND = 0.2777778f;

    public ReplayCar(CurvePosition p_evaluator) {
        m_curvePosition = p_evaluator;
        Init();
    }

    /// <summary>
    /// When the curve position is null, no reference car is set on it.
    /// </summary>
    protected void Init() {
        AutoDriveEnabled = false;
        _lateralController = new CarLateralController(this);
        
        if (m_curvePosition != null) {
            m_curvePosition.ReferenceCar = this;
        }

        m_curveTolerance = RRApplication.Instance.Configuration.CurveTolerance;
        DriftSpeedTolerance = RRApplication.Instance.Configuration.DriftSpeedToleranceKPH;
    }

    public virtual void InitializeModel(GameObject p_modelPrefab) {
        View.InitializeModel(p_modelPrefab);
        SetBrakeLightOn(true);
    }

    public virtual void SetBrakeLightOn(bool brakeLightOn) {
        View.SetBrakeLightOn(brakeLightOn);
    }

    public override void ForceLateralOffset(float p_offset) {
        _lateralController.SetCurrentOffset(p_offset);
    }

    /// <summary>
    /// Curvatures within ±m_curveTolerance count as straight (0); larger ones are stored with their
    /// sign flipped.
    /// </summary>
    protected void HandleCurveForce() {
        float currentCurvature = m_curvePosition.GetCurrentCurvatureHorizontal();

        if (Mathf.Abs(currentCurvature) > m_curveTolerance) {
            LastCurvature = -currentCurvature;
        } else {
            LastCurvature = 0;
        }
    }

    public void Update() {
        // HandleCurveForce runs first so UpdateTurning reads this frame's LastCurvature.
        HandleCurveForce();
        UpdateCurrentSpeedKph();
        UpdateTurning();
    }

    /// <summary>
    /// Lateral rates strictly between -10 and 10 km/h mean no turn. Beyond that, while curving, the
    /// direction is -0.3 times the curvature clamped to ±1; on a straight the raw rate is passed.
    /// Example: rate 25 with LastCurvature 2 gives -0.3; with LastCurvature 0 it gives 25.
    /// </summary>
    private void UpdateTurning() {
        float turning = GetTurning();
        float turnDirection = turning;
        
        if (turning > -10f && turning < 10f) {
            turnDirection = 0;
        } else if (LastCurvature != 0) {
            turnDirection = Mathf.Clamp(LastCurvature, -1f, 1f) * -0.3f;
        }

        View.SetTurningDirection(turnDirection);
    }

    private float GetTurning()
    {
        // The first call measures from a previous lateral offset of 0.
        _rotationAccel = (LateralOffset - _previousLateral) / TimeManager.deltaTime / KPH_TO_UNITS_PER_SECOND;
        _previousLateral = LateralOffset;
        return _rotationAccel;
    }

    private void UpdateCurrentSpeedKph()
    {
        // Speed comes from the curve distance covered since the last call; the first call measures
        // from 0.
        m_currentSpeed = (m_curvePosition.CurrentDistance - _previousDistance) / Time.deltaTime / KPH_TO_UNITS_PER_SECOND;
        _previousDistance = m_curvePosition.CurrentDistance;
    }

    /// <summary>
    /// Samples the slope just ahead of and just behind the current percent; the result is positive
    /// when the slope rises moving forward. GhostCarTrackView uses it for pitch.
    /// </summary>
    public override float GetSlopeDifference()
    {
        float currentPercent = m_curvePosition.CurrentPercent;
        var zeroPercentSlope = m_curvePosition.GetSlopeAt(currentPercent + .00012f);
        var onePercentSlope = m_curvePosition.GetSlopeAt(currentPercent - .00012f);

        var slopeDifference = zeroPercentSlope - onePercentSlope;
        return slopeDifference;
    }
}
