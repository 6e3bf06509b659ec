/*
 * AI opponent car built on BaseCar. Each frame it steers its lateral offset toward a desired
 * offset set by the driver logic, updates its turning look from track curvature, runs the base
 * update and times out a recent player-collision flag. An impact takes control away until the
 * lateral impulse ends, after which RegainControl asks the driver to recompute its hover timer.
 * Prop collisions choose a hit animation by a random roll weighted against the fastest player's
 * speed. Lap changes close out the race past the last lap, and EstimateTotalTime projects
 * finishing times kept in race order.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyCar : BaseCar
{
    private float m_desiredOffset;
    private float m_lastSteeringFactor;

    /// <summary>
    /// Set by CollidedWithPlayer and cleared more than 2 s later by VerifyPlayerCollisionTimer.
    /// </summary>
    private bool m_justCollidedWithPlayer;
    private float m_lastPlayerCollisionTime;

    public EnemyCarSplineController SplineController { get; set; }
    public EnemyDriverData DriverData { get; set; }
    public override bool IsInSight { get { return EnemyView.IsInSight; } }
    public bool ShouldSteer { get; set; }
    public float DesiredOffset { get { return m_desiredOffset; } }
    public float LastSteeringFactor { get { return m_lastSteeringFactor; } }
    public bool IsTurning { get; private set; }
    /// <summary>
    /// Converts the property manager's rubber-band bonus from units per second back to KPH.
    /// </summary>
    public float CurrentRubberBandBonusKPH { get { return (m_propertyManager as EnemyCarPropertyManager).CurrentRubberBandBonus / Engine.KPH_TO_UNITS_PER_SECOND; } }
    public int DebugId { get; set; }
    public RubberBandingModel RubberBandingModel { get; set; }
    public EnemyDriver Driver { get { return EnemyView.Driver; } }
    public IEnemyCarTrackView EnemyView { get { return View as IEnemyCarTrackView; } }

    /// <summary>
    /// Latched on passing the final lap, so later lap changes are ignored.
    /// </summary>
    private bool _hasEndedRace;

    public EnemyCar(CurvePosition p_evaluator) : base(p_evaluator) { }
    public EnemyCar(CurvePosition p_evaluator, CarData p_data) : base(p_evaluator, p_data) { }

    protected override void OnActivation()
    {
        base.OnActivation();
        // An impact sets m_lostControl, and control returns here when the lateral impulse
        // finishes.
        m_lateralController.OnImpulseFinish += RegainControl;
        // InitializeEngine leaves the engine idle; acceleration starts here on activation.
        m_engine.IsAccelerating = true;
        EnemyView.ActivateCollisionsAfterDelay();
    }

    protected override void Init()
    {
        base.Init();
        RubberBandingModel = new RubberBandingModel();
        m_curveTolerance = RRApplication.Instance.Configuration.EnemyCurveTolerance;
    }

    public override void InitializeEngine()
    {
        base.InitializeEngine();

        if (RRApplication.Instance.Resources.BaseNitroData != null)
        {
            m_engine.SetController(this);
            m_engine.SetNitroData(RRApplication.Instance.Resources.EnemyNitroData);
            // Nitro uses per race come from the driver data.
            m_propertyManager.RemainingNitroUses = DriverData.NumberOfNitros;
        }

        m_engine.IsAccelerating = false;
    }

    protected override CarEngine CreateEngine()
    {
        return new EnemyCarEngine(m_propertyManager.GetCarMaxSpeedKPH(), m_propertyManager.GetCarZeroToMax(), m_propertyManager.GetGearCurve(), m_propertyManager.GetBrakingForce(), m_propertyManager.GetInertiaDecel(), m_propertyManager.GetAccelCurve(), m_propertyManager.GetBrakingCurve());
    }

    protected override void OnSetView(ICarTrackView p_view)
    {
        base.OnSetView(p_view);
        // The steering factor starts at the driver's hovering factor until SetDesiredOffset,
        // SetSteeringFactor or an impact changes it.
        m_lastSteeringFactor = DriverData.FactorWhenHovering;
    }

    public void CollidedWithPlayer()
    {
        m_justCollidedWithPlayer = true;
        m_lastPlayerCollisionTime = 0f;
    }

    protected override void OnTireChanged(bool p_insideCurb, bool p_insideDirt)
    {
    }

    public void SetIsAccelerating(bool p_accel)
    {
        m_engine.IsAccelerating = p_accel;
    }

    public override void Update()
    {
        // Steering and turning run before base.Update, so the offset change is in place for that
        // update.
        Steer(m_lastSteeringFactor);
        HandleTurning();

        base.Update();

        VerifyPlayerCollisionTimer();
    }

    private void VerifyPlayerCollisionTimer()
    {
        if (!m_justCollidedWithPlayer) { return; }

        m_lastPlayerCollisionTime += TimeManager.deltaTime;
        if (m_lastPlayerCollisionTime > 2f)
        {
            m_justCollidedWithPlayer = false;
        }
    }

    private void HandleTurning()
    {
        float turnIntensity = m_curvePosition.GetCurrentCurvatureHorizontal();
        // Curvature within EnemyCurveTolerance counts as straight and resets the view's turning
        // direction to 0.
        if (Mathf.Abs(turnIntensity) > m_curveTolerance)
        {
            View.SetTurningDirection(turnIntensity);
            IsTurning = true;
        }
        else
        {
            View.SetTurningDirection(0.0f);
            IsTurning = false;
        }

    }

    public override void ApplyLateralImpact(float p_force, float p_forceSign = 0f)
    {
        // Losing control stops Steer; factor 1 is what steering will use once control returns.
        m_lostControl = true;
        m_lastSteeringFactor = 1f;
        base.ApplyLateralImpact(p_force, p_forceSign);
    }

    public override void ForceLateralOffset(float p_offset)
    {
        base.ForceLateralOffset(p_offset);
        m_desiredOffset = p_offset;
    }

    protected override void RegainControl()
    {
        base.RegainControl();
        EnemyView.Driver.RecalculateHoverTimer();
    }


    private void Steer(float p_factor)
    {
        if (!ShouldSteer || m_lostControl) { return; }

        float currentOffset;
        // The out value is the remaining gap: desired 2 and current 1.5 give 0.5, which is over
        // the 0.1 tolerance, so steering continues.
        if (!HasArrivedAtDesiredOffset(out currentOffset))
        {
            float horAxis = GetAxisFromState(currentOffset);
            // With a gap of 3, turning strength 2, dt 0.02 and factor 1, hovering moves 1 × 2 ×
            // 0.02 = 0.04, while overtaking moves 3 × 2 × 0.02 = 0.12.
            float amount = horAxis * GetCurrentTurningStrength() * TimeManager.deltaTime * p_factor;
            m_lateralController.IncrementOffset(amount);
        }
    }

    private float GetAxisFromState(float horizontalAxis)
    {
        // The argument is the offset gap. Hovering caps it at ±1 and overtaking at ±5; other
        // states pass it unclamped, so large gaps close proportionally faster.
        if (Driver.CurrentState == EnemyDriver.EDriverState.Hovering)
        {
            return Mathf.Clamp(horizontalAxis, -1f, 1f);
        }
        else if (Driver.CurrentState == EnemyDriver.EDriverState.Overtaking)
        {
            return Mathf.Clamp(horizontalAxis, -5f, 5f);
        }

        return horizontalAxis;
    }

    public void SetSteeringFactor(float p_steeringFactor)
    {
        m_lastSteeringFactor = p_steeringFactor;
    }

    public void SetDesiredOffset(float p_desired, float p_steeringFactor = 1f)
    {
        this.m_desiredOffset = p_desired;
        this.m_lastSteeringFactor = p_steeringFactor;

        // A factor of 0 makes each steering step 0, so the car never moves toward the new offset.
        if (p_steeringFactor == 0f)
        {
            Debug.LogWarning("[EnemyCar::SetDesiredOffset] Sterring factor should probably not be 0!");
        }
    }

    public bool HasArrivedAtDesiredOffset(out float p_horizontalAxis)
    {
        p_horizontalAxis = m_desiredOffset - m_lateralController.CurrentOffset;
        return Mathf.Abs(p_horizontalAxis) <= 0.1f;
    }

    protected override void TreatCollision(Collidable collidable, CollisionHitData.HitSide hitSide, int? overrideCollisionType = null)
    {
        if (collidable is PropCollidable)
        {
            // The offset is captured now because the action runs later; a non-negative offset
            // selects the right-side animations.
            float offset = LateralOffset;
            View.StoreActionForLateUpdate(() =>
            {
                ECarAnimation anim = GetPropCollisionAnimation(offset >= 0);
                View.AnimController.OverridePlay(anim);
            });
            base.TreatCollision(collidable, hitSide, overrideCollisionType);

            if (collidable.OverrideSpeed)
            {
                // An overriding prop cuts speed to 90% of the current speed; otherwise its
                // SpeedBoost is added.
                m_engine.OverrideSpeedKPH(m_engine.CurrentSpeedKPH * 0.9f);
            }
            else
            {
                m_engine.ApplySpeedBostKPH(collidable.SpeedBoost);
            }

            if (collidable.LateralImpact)
            {
                ApplyLateralImpact(collidable.LateralForce);
            }
        }
        else if (collidable is CarCollidable)
        {
            // Car hits go through the base handling without the override type; collidables of
            // other types are ignored.
            base.TreatCollision(collidable, hitSide);
        }
    }

    private ECarAnimation GetPropCollisionAnimation(bool animRight)
    {
        float highestSpeed = RRApplication.Instance.Game.HighestSpeedFromPlayers;

        float upperSpeedLimit = highestSpeed * DriverData.UpperSpeedFactor;
        float lowerSpeedLimit = highestSpeed * DriverData.LowerSpeedFactor;

        List<EnemyDriverData.CollisionChanceData> chanceList;
        // With the highest speed 100, LowerSpeedFactor 0.8 and UpperSpeedFactor 1.2, speeds below
        // 80 use the lower list, 120 and above use the upper list, and anything between uses the
        // middle list.
        if (CurrentSpeed < lowerSpeedLimit)
        {
            chanceList = DriverData.GetLowerChanceList();
        }
        else if (CurrentSpeed >= upperSpeedLimit)
        {
            chanceList = DriverData.GetUpperChanceList();
        }
        else
        {
            chanceList = DriverData.GetMiddleChanceList();
        }

        // The first entry whose Chance is at least the roll wins, so Chance values act as
        // cumulative thresholds in list order. A matched entry with an unknown AnimType is passed
        // over, and if no entry matches, the result is PropMediumRight.
        float dice = UnityEngine.Random.Range(0f, 1f);
        foreach (var data in chanceList)
        {
            if (dice <= data.Chance)
            {
                if (data.AnimType == "strong")
                {
                    return animRight ? ECarAnimation.PropStrongRight : ECarAnimation.PropStrongLeft;
                }

                if (data.AnimType == "medium")
                {
                    return animRight ? ECarAnimation.PropMediumRight : ECarAnimation.PropMediumLeft;
                }

                if (data.AnimType == "weak")
                {
                    return animRight ? ECarAnimation.PropWeakRight : ECarAnimation.PropWeakLeft;
                }
            }
        }

        return ECarAnimation.PropMediumRight;
    }

    protected override void TreatCollisionStay(Collidable p_collidable)
    {
        base.TreatCollisionStay(p_collidable);
    }

    protected override void DoBackCollision(CarCollidable p_otherCollidable)
    {
        base.DoBackCollision(p_otherCollidable);
    }

    public override float GetCarWidth()
    {
        return View.Width;
    }

    protected override ICarPropertyManager CreatePropertyManager()
    {
        return new EnemyCarPropertyManager();
    }

    protected override void HandleLapChange(int p_newLap)
    {
        // Lap changes are ignored once this car has ended its race or the whole game has finished.
        if (_hasEndedRace || RRApplication.Instance.Game.HasGameFinished) { return; }

        // Passing the final lap freezes the estimate at the actual total time, so
        // EstimateTotalTime stops changing it.
        if (p_newLap > RRApplication.Instance.Game.TotalLaps)
        {
            _hasEndedRace = true;
            LapTimes.StopTimer();
            EstimatedTotalTime = LapTimes.TotalTime;
        }
        else
        {
            m_lapTimeCounter.LapTimer();
        }

        // CurrentLap is updated before listeners are notified, so they see the new lap.
        CurrentLap = p_newLap;
        OnLapChange.SafeCall(this, p_newLap);
    }

    public void EstimateTotalTime()
    {
        // Estimates are produced only while the car is still racing.
        if (CurrentLap <= RRApplication.Instance.Game.TotalLaps)
        {
            if (RacePosition > 0)
            {
                // A car behind is kept no faster and at most 9 to 12 seconds slower than the car
                // ahead, so positions and times stay ordered.
                float timeDifferenceBetweenCars = UnityEngine.Random.Range(9f, 12f);
                float carAheadTotalTime = RRApplication.Instance.Game.GetNextCar(RacePosition).EstimatedTotalTime;
                float nextCarTotalTime = carAheadTotalTime + timeDifferenceBetweenCars;
                // Elapsed time is scaled by TravelledNormalized and the lap count: 30 s at 0.5
                // with 3 laps projects 30 / 0.5 × 3 = 180 s.
                float estimatedTotal = LapTimes.TotalTime / Evaluator.TravelledNormalized * RRApplication.Instance.Game.TotalLaps;
                // If the car ahead is estimated at 180 s and the roll is 10, the result is kept
                // between 180 and 190.
                EstimatedTotalTime = Mathf.Clamp(estimatedTotal, carAheadTotalTime, nextCarTotalTime);
            }
            else
            {
                // Position 0 has no car ahead, so its raw projection is used without clamping.
                EstimatedTotalTime = LapTimes.TotalTime / Evaluator.TravelledNormalized * RRApplication.Instance.Game.TotalLaps;
            }
        }
    }
}
