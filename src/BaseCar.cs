/*
 * Runs one race car's gameplay: speed, lateral position, lap timing, nitro, drift state,
 * race-position swaps and car-to-car collision responses. The constructor stores the curve
 * position and may first install base data, then Init builds the lateral controller, lap counter
 * and property manager. Setting the car model, creating the engine, assigning the view and setting
 * IsActive to true follow, and the view must exist before activation because OnActivation reads
 * its tire listener. Each frame, Update drives the engine, nitro, drift timer and position checks,
 * and LateUpdate records the lateral offset. Collision entry, stay and exit calls share
 * _collisionMap and _collisionStayTimer, keyed by the other collidable.
 */
using Branevia.HorizonChase.Model.Game;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BaseCar : GhostCar, IComparable<BaseCar>
{
    /// <summary>
    /// Raised from HandleLapChange with this car and the new lap number, after CurrentLap and
    /// EstimatedTotalTime have been updated.
    /// </summary>
    public Action<BaseCar, int> OnLapChange;

    /// <summary>
    /// Collision type codes used as _collisionMap values and switch cases; the Left and Right codes
    /// are also cast to CollisionHitData.HitSide when a stay contact is re-resolved.
    /// </summary>
    public const int LeftCollision = 0;
    public const int RightCollision = 1;
    public const int FrontCollision = 2;
    public const int BackCollision = 3;
    public const int UnknownCollision = 4;

    /// <summary>
    /// One entry per car collidable in contact. The value is a type code, except for lateral hits,
    /// which store the hit side cast to int. A present key makes TreatCollision ignore further
    /// entry calls until TreatCollisionExit removes it.
    /// </summary>
    protected Dictionary<Collidable, int> _collisionMap = new Dictionary<Collidable, int>();
    /// <summary>
    /// Seconds of continuous contact per collidable, only for Left, Right, Front and Back hits;
    /// TreatCollisionStay re-resolves the contact once this reaches 0.2.
    /// </summary>
    protected Dictionary<Collidable, float> _collisionStayTimer = new Dictionary<Collidable, float>();

    /// <summary>
    /// Reset to 0 on each new front hit and grown by deltaTime on every debuff call; it is the
    /// exponent applied to CollisionDebuffFactor.
    /// </summary>
    protected float _frontalCollisionDuration;

    /// <summary>
    /// Live view over _collisionMap values, bound once in Init.
    /// </summary>
    protected Dictionary<Collidable, int>.ValueCollection _collisionValues;

    protected CarLateralController m_lateralController;
    protected LapTimeCounter m_lapTimeCounter;
    protected CurvePosition m_curvePosition;
    protected List<CarFeedback> m_carFeedbacks;
    protected CarEngine m_engine;
    protected CarData m_data;
    /// <summary>
    /// Seconds of nitro left; set from GetNitroDuration in DoNitro and counted down in UpdateNitro.
    /// </summary>
    protected float m_nitroTimer;
    protected bool m_lostControl = false;
    /// <summary>
    /// Sign (+1 or -1, or the caller's value) of the last lateral force passed to the lateral
    /// controller.
    /// </summary>
    protected float m_lastLateralImpactSign;

    /// <summary>
    /// Read once from the application configuration in Init.
    /// </summary>
    protected float m_curveTolerance;
    /// <summary>
    /// Accumulates deltaTime only while m_driftTimerRunning is true; Update resets both it and
    /// m_isDriftingFromTimer when the flag is false.
    /// </summary>
    protected float m_driftTimer;
    protected bool m_driftTimerRunning;

    // Reason it is drifting due to time
    protected bool m_isDriftingFromTimer;

    /// <summary>
    /// One of the four sources OR-ed together in IsDrifting.
    /// </summary>
    protected bool m_isDriftingFromHardTurn;

    protected ICarPropertyManager m_propertyManager;
    /// <summary>
    /// Set in Collided and cleared in CollidedExit; while false, Update keeps refreshing the
    /// pre-collision position and offset.
    /// </summary>
    protected bool m_isColliding;

    public Action<int> OnNitro;
    public Action<int> OnNitroEnd;
    public Action OnNitroFail;
    public Action OnOvertake;
    public Action<int> OnPlayerChangePosition;

    public BaseCarGameplayData GameplayData;

    /// <summary>
    /// Frame stamps and cached values so that CurrentSpeedKPH and CurrentSpeed query the property
    /// manager at most once per frame each.
    /// </summary>
    private int _lastSpeedKphCalculateFrame;
    private float _lastCalculatedSpeedKph;
    private int _lastSpeedCalculateFrame;
    private float _lastCalculatedSpeed;

    public BaseCar CarInFront;

    /// <summary>
    /// Classification of the latest TreatCollision before any override; for lateral hits it is then
    /// replaced by the side taken from the x direction.
    /// </summary>
    protected int LastCollisionType;

    public override SplineCollisionDetector SplineCollisionDetector { get; set; }


    /// <summary>
    /// Without data, Init creates a default property manager through the null-coalescing
    /// assignment.
    /// </summary>
    public BaseCar(CurvePosition p_evaluator)
    {
        this.m_curvePosition = p_evaluator;
        this.Init();
    }

    /// <summary>
    /// SetBaseData runs before Init so that Init's null-coalescing assignment keeps the manager
    /// that holds p_data.
    /// </summary>
    public BaseCar(CurvePosition p_evaluator, CarData p_data)
    {
        this.m_curvePosition = p_evaluator;
        SetBaseData(p_data);
        this.Init();
    }

    /// <summary>
    /// Set true by any prop collision; cleared only through StopOverrideToLateralCollision.
    /// </summary>
    public bool OverrideToLateralCollision { get; private set; }

    #region Get & Setters
    public CarLateralController LateralController
    {
        get { return m_lateralController; }
    }

    /// <summary>
    /// Get or Set the Race Position of the Car based on when it crosses the Finish Line.
    /// </summary>
    public int RacePosition { get; set; }

    /// <summary>
    /// Checks if a Car can be seen by the camera.
    /// </summary>
    public virtual bool IsInSight
    {
        get { return true; }
    }

    /// <summary>
    /// Since every Car has a different naturalDecay it is necessary to take this into account when detecting drifting
    /// Higher easier, Lower more difficult to not drift
    /// </summary>
    public float DriftSpeedTolerance { get; set; }

    /// <summary>
    /// Get or Set the addition to drift time tolerance when car is on curves.
    /// </summary>
    public float DriftTimeCurveTolerance { get; set; }

    /// <summary>
    /// Get or Set the addition to drift time tolerance when car is on straights.
    /// </summary>
    public float DriftTimeStraightTolerance { get; set; }

    /// <summary>
    /// This base version returns DriftTimeCurveTolerance on every track section; Update compares
    /// m_driftTimer against it.
    /// </summary>
    public virtual float DriftTimeTolerance
    {
        get { return DriftTimeCurveTolerance; }
    }

    /// <summary>
    /// True if the car is drifting.
    /// This happens when the turn strength is higher than a defined tolerance.
    /// </summary>
    public bool IsDrifting
    {
        // True if any of the four conditions holds. Because && binds tighter than ||, a boost
        // failure counts only while BoostingFailTime is under 2 seconds.
        get
        {
            return m_isDriftingFromTimer
                || m_isDriftingFromHardTurn
                || m_lostControl
                || m_engine.IsBoostingFail && m_engine.BoostingFailTime < 2f; //Para efeito de animacao e particula, vamos considerar o BOOST Fail como um drift por uns 2sseg
        }

    }

    public bool IsColliding { get { return m_isColliding; } }

    public bool LostControl
    {
        get { return m_lostControl; }
    }

    /// <summary>
    /// True if the accelerator is pressed
    /// </summary>
    public bool IsAccelerating
    {
        // Always false after HandleGameFinish clears m_accelOverride; otherwise the engine must be
        // accelerating and not braking.
        get { return m_accelOverride ? m_engine.IsAccelerating && !m_engine.IsBraking : false; }
    }

    public CurvePosition Evaluator
    {
        get { return m_curvePosition; }
    }

    public LapTimeCounter LapTimes
    {
        get { return this.m_lapTimeCounter; }
    }

    /// <summary>
    /// Returns the offset in Unit.
    /// 0 is in the center of the road, negative numbers are for the left and
    /// positive for the right.
    /// </summary>
    public override float LateralOffset
    {
        get { return this.m_lateralController.CurrentOffset; }
    }

    public float LateralOffsetDelta
    {
        get { return m_lateralController.CurrentOffsetDelta; }
    }

    /// <summary>
    /// Get the track positive progress from 0 (start) to 1 (finish)
    /// </summary>
    public virtual float CurrentTravelled
    {
        get { return this.m_curvePosition.TravelledPercentage; }
    }

    public CarEngine CarEngine
    {
        get { return this.m_engine; }
    }

    /// <summary>
    /// Get and Set if the Car is using Nitro.
    /// With SET: Turns On/Off the particles of the Nitro.
    /// </summary>
    public bool IsNitroOn
    {
        get { return m_engine.IsNitroOn; }
        // Writing this also toggles the view's nitro effect, so View must be assigned first.
        set
        {
            m_engine.IsNitroOn = value;
            View.SetNitroOn(value);
        }
    }

    public virtual bool IsPlayer
    {
        get { return false; }
    }

    /// <summary>
    /// Written only in HandleLapChange.
    /// </summary>
    public int CurrentLap { get; protected set; }

    /// <summary>
    /// For PlayerCar, this is the Car's actual Total Time. For AI, this value is Estimated by aproximation.
    /// </summary>
    public float EstimatedTotalTime { get; set; }

    public CarModel CarModel { get; private set; }

    /// <summary>
    /// Variable to control the last car lateral offset. This is useful in curves to avoid the car compensating
    /// too much when it is almost finishing the curve.
    /// </summary>
    public float LastLateralOffset { get; private set; }

    public Vector3 CollisionLastWorldPosition { get; private set; }
    public float CollisionLastLateralOffset { get; private set; }

    /// <summary>
    /// Current Speed in Kilometers per Hour.
    /// </summary>
    public virtual float CurrentSpeedKPH
    {
        get
        {
            // The first read in a frame queries the property manager and later reads in that frame
            // return the cache. With no manager or engine the value is 0. Because the stamp starts
            // at 0, a read during frame 0 returns the initial 0 without a query.
            if (_lastSpeedKphCalculateFrame == TimeManager.frameCount) return _lastCalculatedSpeedKph;
            _lastCalculatedSpeedKph = m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetCurrentSpeedKPH(this.m_engine);
            _lastSpeedKphCalculateFrame = TimeManager.frameCount;
            return _lastCalculatedSpeedKph;
        }
    }

    /// <summary>
    /// Get current speed in meters per second.
    /// </summary>
    public override float CurrentSpeed
    {
        get
        {
            if (_lastSpeedCalculateFrame == TimeManager.frameCount) return _lastCalculatedSpeed;
            _lastCalculatedSpeed = m_propertyManager == null || m_engine == null ?
                0 : m_propertyManager.GetCurrentSpeed(m_engine);
            _lastSpeedCalculateFrame = TimeManager.frameCount;
            return _lastCalculatedSpeed;
        }
    }

    /// <summary>
    /// Car's acceleration time from 0 KPH to Car's max speed KPH in seconds.
    /// </summary>
    public float ZeroToMaxInSeconds
    {
        // Reads the property manager directly, with none of the null checks the neighbouring
        // getters use.
        get { return m_propertyManager.GetCarZeroToMax(); }
    }

    /// <summary>
    /// Current Speed normalized from 0 <-> 1
    /// </summary>
    public float NormalizedSpeed
    {
        get
        {
            return m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetNormalizedSpeed(this.m_engine);
        }
    }

    /// <summary>
    /// Measure this Car's current speed in kilometers per hour, with underneath speeds masked as zero.
    /// </summary>
    public float CurrentSpeedKPHMasked
    {
        get
        {
            return m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetCurrentSpeedKPHMasked(this.m_engine);
        }
    }

    /// <summary>
    /// Returns this Car's top speed in kilometers per hour.
    /// </summary>
    public float MaxSpeedKPH
    {
        get
        {
            return m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetCarMaxSpeedKPH();
        }
    }

    public float MaxSpeed
    {
        get
        {
            return m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetCarMaxSpeed();
        }
    }

    /// <summary>
    /// Maximum turning strength that this car can have based on its cached properties.
    /// </summary>
    public float MaxTurningStrength
    {
        get
        {
            return m_propertyManager == null ||
                m_engine == null ? 0 : m_propertyManager.GetMaxTurningStrength();
        }
    }

    protected bool m_accelOverride = true;

    /// <summary>
    /// Created lazily if still null; Init and SetBaseData normally fill it.
    /// </summary>
    public ICarPropertyManager PropertyManager
    {
        get
        {
            if (m_propertyManager == null)
            {
                m_propertyManager = this.CreatePropertyManager();
            }
            return m_propertyManager;
        }
    }
    #endregion
    #region ITrackElement implementation

    /// <summary>
    /// Each assignment runs OnSetView, which rebuilds the feedback list and makes this car the
    /// view's controller.
    /// </summary>
    public override ICarTrackView View
    {
        get
        {
            return m_trackView;
        }
        set
        {
            m_trackView = value;
            this.OnSetView(m_trackView);
        }
    }

    /// <summary>
    /// Every assignment of true runs OnActivation again, which restarts the lap timer and adds the
    /// lap and tire handlers once more; false only clears the flag.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return m_isActive;
        }
        set
        {
            m_isActive = value;
            if (m_isActive)
            {
                this.OnActivation();
            }
        }
    }

    #endregion


    /// <summary>
    /// Creates the per-car helpers, links the curve position back to this car, reads the drift and
    /// curve tolerances from configuration and subscribes to game-result and scene-unload events.
    /// </summary>
    protected virtual void Init()
    {
        this.m_lateralController = new CarLateralController(this);
        this.m_lapTimeCounter = new LapTimeCounter();
        this.m_propertyManager = this.m_propertyManager ?? CreatePropertyManager();

        // Binds the values view once; the dictionary is never replaced, so the view stays valid.
        _collisionValues = _collisionMap.Values;
        if (this.m_curvePosition != null)
        {
            m_curvePosition.ReferenceCar = this;
        }
        m_curveTolerance = RRApplication.Instance.Configuration.CurveTolerance;

        DriftSpeedTolerance = RRApplication.Instance.Configuration.DriftSpeedToleranceKPH;

        // OnDestroy removes only the scene-unload listener.
        RRApplication.Instance.Game.onResultsShown += HandleGameFinish;

        LoadingManager.OnUnloadAllScenes.AddListener(HandleSceneUnload);
    }

    /// <summary>
    /// Called when results are shown: deactivates the car, makes IsAccelerating false, disables the
    /// view and the curve position.
    /// </summary>
    private void HandleGameFinish()
    {
        this.IsActive = false;
        this.m_accelOverride = false;
        this.View.DisableView();
        this.Evaluator.enabled = false;
    }

    /// <summary>
    /// The brake light is switched on right after the model is built.
    /// </summary>
    public virtual void InitializeModel(GameObject p_modelPrefab)
    {
        this.View.InitializeModel(p_modelPrefab);
        this.SetBrakeLightOn(true);
    }

    /// <summary>
    /// Collects CarFeedback components from a MonoBehaviour view's children, or from each non-null
    /// view of a multi-view; any other view type leaves the list empty. Update then writes the
    /// engine speed into every entry.
    /// </summary>
    protected virtual void OnSetView(ICarTrackView p_view)
    {
        m_carFeedbacks = new List<CarFeedback>();
        if (p_view is MonoBehaviour)
        {
            m_carFeedbacks.AddRange(((MonoBehaviour)p_view).GetComponentsInChildren<CarFeedback>());
        }
        else if (p_view is EnemyCarTrackMultiView)
        {
            m_carFeedbacks.AddRange(((EnemyCarTrackMultiView)p_view).Views
                .SelectMany(view => view != null ? view.GetComponentsInChildren<CarFeedback>() : Enumerable.Empty<CarFeedback>()));
        }
        p_view.Controller = this;
    }

    public void StopOverrideToLateralCollision()
    {
        OverrideToLateralCollision = false;
    }

    public void SetTutorialMaxOffset()
    {
        m_lateralController.ForceMinimumMaxOffset();
    }

    /// <summary>
    /// Replaces the property manager with a new one, so a car model set on the previous manager is
    /// lost; call this before SetCarModel.
    /// </summary>
    public virtual void SetBaseData(CarData p_data)
    {
        this.m_propertyManager = CreatePropertyManager();
        // p_data has properties related specifically to this Car, regardless of what Car Model it has assigned to it.
        this.m_propertyManager.BaseCarData = p_data;
    }

    /// <summary>
    /// Use p_carModel to set up the cached Car Model properties of this Car.
    /// </summary>
    /// <param name="p_carModel">The Car Model of this Car.</param>
    public virtual void SetCarModel(CarModel p_carModel)
    {
        // Caches model properties in the manager; the engine reads them only when InitializeEngine
        // builds it.
        this.CarModel = p_carModel;
        this.m_propertyManager.SetCarModel(p_carModel);
    }

    /// <summary>
    /// CreateEngine samples max speed, curves and forces once, so the data and car model must be
    /// set before this; later manager changes do not reach an existing engine.
    /// </summary>
    public virtual void InitializeEngine()
    {
        m_engine = CreateEngine();
        m_engine.SetController(this);
        this.m_engine.OnStartBoost += OnStartBoost;
    }

    void OnStartBoost(float boost, float duration)
    {
        // A positive boost plays the successful start-boost effect; zero or negative plays the
        // other case.
        View.PlayStartBoosting(boost > 0, duration);
    }

    /// <summary>
    /// The car id comes from the game, so the game must exist when this runs.
    /// </summary>
    public void InitializeSplineCollision()
    {
        SplineCollisionDetector = new SplineCollisionDetector();
        CarCollisionId = RRApplication.Instance.Game.GenerateCarId(this);
    }

    protected virtual CarEngine CreateEngine()
    {
        return new CarEngine(
            this.m_propertyManager.GetCarMaxSpeedKPH(),
            this.m_propertyManager.GetCarZeroToMax(),
            this.m_propertyManager.GetGearCurve(),
            this.m_propertyManager.GetBrakingForce(),
            this.m_propertyManager.GetInertiaDecel(),
            this.m_propertyManager.GetAccelCurve(),
            this.m_propertyManager.GetBrakingCurve()
        );
    }

    /// <summary>
    /// Starts lap timing and hooks the lap-change and tire events; the view must already be set
    /// because InitNotifierListeners reads View.TireListener.
    /// </summary>
    protected virtual void OnActivation()
    {
        this.m_lapTimeCounter.StartTimer();
        this.m_curvePosition.onLapChange += HandleLapChange;
        InitNotifierListeners();
    }

    public void InitNotifierListeners()
    {
        this.View.TireListener.onTireChanged += OnTireChanged;
    }

    /// <summary>
    /// A lap time is recorded only while p_newLap is at most TotalLaps. For example, with TotalLaps
    /// 3 a change to lap 4 records no lap time, but EstimatedTotalTime, CurrentLap and OnLapChange
    /// are still updated.
    /// </summary>
    protected virtual void HandleLapChange(int p_newLap)
    {
        if (p_newLap <= RRApplication.Instance.Game.TotalLaps)
            this.m_lapTimeCounter.LapTimer();
        this.EstimatedTotalTime = this.m_lapTimeCounter.TotalTime;
        this.CurrentLap = p_newLap;
        this.OnLapChange.SafeCall(this, p_newLap);
    }

    /// <summary>
    /// This should be called every time the car curve position changes
    /// </summary>
    protected virtual void OnTireChanged(bool p_insideCurb, bool p_insideDirt)
    {
        // Entering dirt turns the reverse engine on; leaving it turns it off and refreshes the
        // gears. p_insideCurb is not read here.
        if (p_insideDirt)
        {
            this.m_engine.ReverseEngine.IsAccelerating = true;
        }
        else
        {
            this.m_engine.ReverseEngine.IsAccelerating = false;
            this.m_engine.RefreshGears();
        }
    }

    public virtual void SetBrakeLightOn(bool brakeLightOn)
    {
        this.View.SetBrakeLightOn(brakeLightOn);
    }

    /// <summary>
    /// Order per frame: stop if scenes are unloading, count down nitro, age the last
    /// front-collision memory, update the engine, push speed to feedbacks, set the brake light,
    /// store pre-collision position, check race position, then run the drift timer.
    /// </summary>
    public virtual void Update()
    {
        if (_sceneUnloading) return;
        if (IsNitroOn)
        {
            UpdateNitro();
        }
        ResetLastFrontCollision();

        m_engine.UpdateEngine();
        if (m_carFeedbacks != null)
        {
            foreach (CarFeedback feedback in this.m_carFeedbacks)
            {
                feedback.Speed = m_engine.CurrentSpeed;
            }
        }

        this.SetBrakeLightOn(m_engine.IsBrakeLightOn);

        // if it is not colliding, we save the last value to smooth 
        // the way out when it stops colliding
        if (!m_isColliding)
        {
            CollisionLastWorldPosition = View.LastFramePosition;
            CollisionLastLateralOffset = m_lateralController.CurrentOffset;
        }
        VerifyTrackPosition();

        // Example: with DriftTimeTolerance 0.5 and a deltaTime of about 0.0167,
        // m_isDriftingFromTimer becomes true after roughly 30 frames of a running timer.
        if (RRApplication.Instance.Configuration.DriftOnTolerance)
        {
            if (m_driftTimerRunning)
            {
                m_driftTimer += TimeManager.deltaTime;
                if (m_driftTimer >= DriftTimeTolerance)
                {
                    m_isDriftingFromTimer = true;
                }
            }
            else
            {
                m_isDriftingFromTimer = false;
                m_driftTimer = 0;
            }
        }
    }
    public virtual void LateUpdate()
    {
        // The delta is zeroed and the offset recorded before the lateral controller's own
        // LateUpdate, so LastLateralOffset holds the value from before that step.
        if (m_lateralController != null)
        {
            m_lateralController.CurrentOffsetDelta = 0;
            LastLateralOffset = LateralOffset;
            m_lateralController.LateUpdate();
        }
    }

    /// <summary>
    /// Compares only with the car one place ahead and swaps if this car has travelled further, so a
    /// car climbs at most one place per call. Example: position 3 at 0.52 against position 2 at
    /// 0.50 swaps them. Position 0 or a race not yet started skips the check.
    /// </summary>
    protected virtual void VerifyTrackPosition()
    {
        if (!RRApplication.Instance.Game.HasGameStarted || RacePosition == 0)
        {
            return;
        }
        BaseCar carAbove = RRApplication.Instance.Game.GetCarAtPosition(RacePosition - 1);
        if (carAbove.RacePosition < RacePosition && CurrentTravelled > carAbove.CurrentTravelled)
        {
            RRApplication.Instance.Game.SwitchCarPosition(this, carAbove);
        }
    }

    /// <summary>
    /// Needs nitro uses left, a started game and no engine boost in progress.
    /// </summary>
    protected virtual bool CanUseNitro()
    {
        return m_propertyManager.RemainingNitroUses > 0 && RRApplication.Instance.Game.HasGameStarted && !m_engine.IsBoosting;
    }

    /// <summary>
    /// Ignored while nitro is already on. On success one use is consumed, OnNitro receives the
    /// remaining count and the timer starts; otherwise OnNitroFail fires.
    /// </summary>
    public virtual void DoNitro()
    {
        if (IsNitroOn) return;
        if (CanUseNitro())
        {
            this.IsNitroOn = true;
            m_propertyManager.RemainingNitroUses--;
            this.OnNitro.SafeCall(m_propertyManager.RemainingNitroUses);
            this.m_nitroTimer = m_propertyManager.GetNitroDuration();
        }
        else
        {
            this.OnNitroFail.SafeCall();
        }
    }

    /// <summary>
    /// Ends nitro once the timer reaches 0 or below, reporting the remaining uses.
    /// </summary>
    protected virtual void UpdateNitro()
    {
        m_nitroTimer -= TimeManager.deltaTime;
        if (m_nitroTimer <= 0)
        {
            this.IsNitroOn = false;
            this.OnNitroEnd.SafeCall(m_propertyManager.RemainingNitroUses);
        }
    }

    public override void ForceLateralOffset(float p_offset)
    {
        m_lateralController.SetCurrentOffset(p_offset);
    }

    /// <summary>
    /// Return the turning strength of this car.
    /// The target speed and the friction is altered by the currentTurnStrength.
    /// This means that the bigger this number is the slower it will be
    /// and also it will brake as if in a road with more friction.
    /// </summary>
    protected float GetCurrentTurningStrength()
    {
        if (m_propertyManager == null) return 0f;
        return m_propertyManager.GetTurningStrength(m_engine);
    }

    /// <summary>
    /// Base value 0; TreatCollisionStay subtracts it from the nudged offset of side contacts.
    /// </summary>
    protected virtual float GetCurrentCurveLateralForce()
    {
        return 0f;
    }

    /// <summary>
    /// If a contact is already active, the last position and offset are refreshed from the model
    /// collidable first, because Update stops refreshing them while colliding.
    /// </summary>
    public virtual void Collided(Collidable p_other, CollisionHitData.HitSide hitSide)
    {
        if (m_isColliding)
        {
            CollisionLastWorldPosition = View.ModelCollidable.LastFramePosition;
            CollisionLastLateralOffset = m_lateralController.CurrentOffset;
        }

        m_isColliding = true;

        TreatCollision(p_other, hitSide);
    }

    /// <summary>
    /// A null collidable is ignored; otherwise the other collidable is notified before this car
    /// handles the stay.
    /// </summary>
    public void CollidedStay(Collidable p_other)
    {
        if (p_other == null) return;

        p_other.Collided();

        TreatCollisionStay(p_other);
    }

    /// <summary>
    /// Clears m_isColliding on any exit, then drops the map and timer entries for that collidable.
    /// </summary>
    public void CollidedExit(Collidable p_other)
    {
        m_isColliding = false;

        TreatCollisionExit(p_other);
    }

    protected virtual void RegainControl()
    {
        m_lostControl = false;
    }

    public virtual void ApplySpeedBoost(float p_force, bool p_override = false)
    {
        if (p_override)
        {
            m_engine.OverrideSpeedKPH(p_force);
        }
        else
        {
            m_engine.ApplySpeedBostKPH(p_force);
        }
    }

    /// <summary>
    /// Apply a kick to car's lateral offset.
    /// </summary>
    /// <param name="p_force">Kick force</param>
    /// <param name="p_forceSign">Direction of kick, defaults to away from track center</param>
    public virtual void ApplyLateralImpact(float p_force, float p_forceSign = 0)
    {
        // With p_forceSign 0, the sign is Mathf.Sign of the negated offset. At offset 1.5 it is
        // -1, so the force moves the car toward negative offsets; at offset 0, Mathf.Sign gives 1.
        var sign = p_forceSign;
        if (sign == 0)
        {
            sign = Mathf.Sign(-m_lateralController.CurrentOffset);
        }

        m_lateralController.ApplyForce(p_force * sign);

        m_lastLateralImpactSign = sign;
    }

    public virtual float GetCarWidth()
    {
        return 2f;
    }

    /// <summary>
    /// Uses only the two arguments, not this car. Example: offsets 0.5 and 1.3 give a gap of 0.8,
    /// which is inside a target width of 1.2, so the result is true.
    /// </summary>
    public bool IsCarOnMyLane(BaseCar m_car, BaseCar targetCar)
    {
        var lateralCenterDiff = Mathf.Abs(m_car.LateralOffset - targetCar.LateralOffset);
        return lateralCenterDiff < targetCar.View.Width;
    }

    /// <summary>
    /// Classifies a hit from firstCar's side, using firstCar's collidable on the other car's track.
    /// It checks a lateral hit (only when the other collidable has LateralImpact), then front, then
    /// back, otherwise Unknown. It never returns LeftCollision.
    /// </summary>
    private int GetCollisionType(BaseCar firstCar, CarCollidable otherCollidable, bool canBeSideways = true)
    {
        var firstCollidableView = firstCar.TrackCollidables[otherCollidable.View.Track.PlayerId].View;
        var firstCollidablePosition = firstCollidableView.LastFramePosition;
        var otherCollidablePosition = otherCollidable.LastFramePosition;

        //Restricao para acertos LATERAIS das cameras dos outros jogadores
        var error = 0.25f; //Fator que estiquei
        // Side by side when the bound-centre z gap plus 0.25 is under half the summed lengths.
        // Example: lengths 4 and 4 give a limit of 4; a gap of 3.5 gives 3.75, so true.
        canBeSideways =
            Mathf.Abs(otherCollidable.LastFrameBoundsCenter.z - firstCollidableView.ModelCollidable.LastFrameBoundsCenter.z) + error //Validando que estao lado-a-lado para receber colisao lateral
            < firstCollidableView.Length * 0.5f + otherCollidable.View.Length * 0.5f
            ;

        // When both are player cars, the other car's position comes from its remote view on
        // firstCar's player track.
        if (otherCollidable.View.Controller is PlayerCar && firstCar is PlayerCar)
        {
            otherCollidablePosition = (otherCollidable.View.Controller as PlayerCar).RemoteViews
                .FirstOrDefault(view => view.Track.PlayerId == (firstCar as PlayerCar).PlayerId)
                .LastFramePosition;
        }


        var dir = otherCollidablePosition - firstCollidablePosition;

        var length = firstCollidableView.Length * RRApplication.Instance.Resources.CarModelList.CarLengthOffsetForBackCollision;
        var otherLength = otherCollidable.View.Length * RRApplication.Instance.Resources.CarModelList.CarLengthOffsetForBackCollision;
        var lengthSoma = length + otherLength;

        // Compares rear edges (z minus half the scaled length). Example: first at z 10 with scaled
        // length 4 has its rear at 8; other at z 12 has its rear at 10. Since 8 <= 10, it is
        // front. Equal edges make both true, and front wins by order.
        var front = (firstCollidablePosition.z - length * 0.5f) <= (otherCollidablePosition.z - otherLength * 0.5f);
        var back = (otherCollidablePosition.z - otherLength * 0.5f) <= (firstCollidablePosition.z - length * 0.5f);

        // Lateral when the z gap is within the sum of both scaled lengths and the cars are side by
        // side.
        var lateral = Mathf.Abs(dir.z) - lengthSoma * 1 <= 0 && canBeSideways;
        if (otherCollidable.LateralImpact && lateral)
        {
            return BaseCar.RightCollision;
        }

        if (front)
        {
            return BaseCar.FrontCollision;
        }
        if (back)
        {
            return BaseCar.BackCollision;
        }

        if (otherCollidable.LateralImpact && lateral)
        {
            return BaseCar.RightCollision;
        }

        return BaseCar.UnknownCollision;
    }

    /// <summary>
    /// Each car contact is handled once until exit. When side by side, the other car classifies the
    /// hit from its viewpoint and a Left or Right result is kept; otherwise this car classifies. An
    /// override then replaces the type, rollback values are set and the response runs.
    /// </summary>
    protected virtual void TreatCollision(Collidable p_collidable, CollisionHitData.HitSide hitSide, int? overrideCollisionType = null)
    {
        if (p_collidable is CarCollidable)
        {
            if (_collisionMap.ContainsKey(p_collidable)) return; //Ja esta recebendo colisao, entao nem faz de novo
            var otherCollidable = (CarCollidable)p_collidable;


            var firstCollidableView = TrackCollidables[otherCollidable.View.Track.PlayerId].View;
            var firstCollidable = firstCollidableView.ModelCollidable;

            //Restricao para acertos LATERAIS das cameras dos outros jogadores
            var error = 0.25f; //Fator que estiquei
            bool canBeSideways =
                Mathf.Abs(otherCollidable.LastFrameBoundsCenter.z - firstCollidableView.ModelCollidable.LastFrameBoundsCenter.z) + error //Validando que estao lado-a-lado para receber colisao lateral
                < firstCollidableView.Length * 0.5f + otherCollidable.View.Length * 0.5f
                ;

            var collisionType = -1;
            if (canBeSideways)
            {
                // Argument order is swapped on purpose: the other car's controller acts as
                // firstCar and this car's model collidable is the other.
                collisionType = GetCollisionType(otherCollidable.View.Controller, firstCollidable);
            }

            var t = 0;
            if (collisionType == LeftCollision || collisionType == RightCollision)
            {
                t = collisionType;
            }
            else
            {
                t = GetCollisionType(this, otherCollidable);
            }

            // Measured from this car's pre-collision position. Example: other at larger x gives a
            // positive x, so the push sign is -1 and LastCollisionType becomes Right.
            var direction = (p_collidable.LastFramePosition - CollisionLastWorldPosition);
            LastCollisionType = t;

            // The override is applied after LastCollisionType is recorded, so LastCollisionType
            // keeps the computed type.
            if (overrideCollisionType.HasValue)
            {
                t = overrideCollisionType.Value;
            }

            SplineCollisionDetector.SetPredictionRollbackValues(t);
            switch (t)
            {
                case LeftCollision:
                case RightCollision:
                    DoLateralCollision(otherCollidable, -Mathf.Sign(direction.x));
                    // Lateral entries store the hit side, not the type code; TreatCollisionStay
                    // switches on this value.
                    _collisionMap.Add(p_collidable, (int)hitSide);
                    _collisionStayTimer.Add(p_collidable, 0);
                    LastCollisionType = direction.x < 0 ? LeftCollision : RightCollision;
                    break;
                case FrontCollision:
                    DoFrontCollision(otherCollidable, Mathf.Abs(otherCollidable.GetCurrentSpeed() - CurrentSpeed));
                    _collisionMap.Add(p_collidable, BaseCar.FrontCollision);
                    _collisionStayTimer.Add(p_collidable, 0);
                    break;
                case BackCollision:
                    DoBackCollision(otherCollidable);
                    _collisionMap.Add(p_collidable, BaseCar.BackCollision);
                    _collisionStayTimer.Add(p_collidable, 0);
                    break;
                // Unknown contacts get no stay timer, so they are never re-resolved, but their map
                // entry still blocks re-entry until exit.
                default:
                    _collisionMap.Add(p_collidable, BaseCar.UnknownCollision);
                    break;
            }
        }
        else if (p_collidable is PropCollidable)
        {
            // Prop hits only set the override flag and spawn a particle 1.5 units to the side of
            // the car's offset, mirrored to -1.5 for negative offsets.
            OverrideToLateralCollision = true;

            var particlePosition = new Vector3(1.5f, 0, 0);
            if (LateralOffset < 0) particlePosition *= -1;

            View.StoreActionForLateUpdate(() =>
            {
                View.SpawnParticle(ResourceMapper.Instance.Particles.LateralCollisionParticle, particlePosition);
            });
        }
    }

    /// <summary>
    /// diff is this car's rear (min z) minus the other's front (max z). Example: 10 minus 11 gives
    /// -1, so the forced offset is (1.25 + extraOffset) × 0.108, which is 0.135 when extraOffset is
    /// 0.
    /// </summary>
    protected void OffsetCarFromCollision(CarCollidable otherCollidable, float extraOffset = 0)
    {
        var collider = this.TrackCollidables[otherCollidable.View.Track.PlayerId].View;
        var diff = collider.Bounds.min.z - otherCollidable.View.Bounds.max.z;
        this.Evaluator.ForceOffset((-diff * 1.25f + extraOffset) * 0.108f);
    }

    /// <summary>
    /// With no map entry, a side is assigned by x: other at smaller x gives Right. Front contacts
    /// repeat the debuff at 1.15× the speed gap, side contacts nudge non-player cars by 1 unit per
    /// second, and back contacts reapply the boost.
    /// </summary>
    protected virtual void TreatCollisionStay(Collidable p_collidable)
    {
        if (p_collidable is CarCollidable)
        {
            var otherCollidable = p_collidable as CarCollidable;

            if (!_collisionMap.ContainsKey(p_collidable))
            {
                var t = p_collidable.LastFramePosition.x < CollisionLastWorldPosition.x ? RightCollision : LeftCollision;
                _collisionMap[p_collidable] = t;
            }

            switch (_collisionMap[p_collidable])
            {
                case FrontCollision:
                    ApplyFrontCollisionDebuff(otherCollidable, Mathf.Abs(otherCollidable.GetCurrentSpeed() - CurrentSpeed) * 1.15f, true);
                    break;
                case LeftCollision:
                    // Player cars return here, skipping the stay timer, so their side contacts are
                    // never re-resolved by time.
                    if (IsPlayer)
                    {
                        return;
                    }
                    var calcCurrentOffset = m_lateralController.CurrentOffset - 1 * TimeManager.deltaTime;
                    var force = calcCurrentOffset - GetCurrentCurveLateralForce();

                    ForceLateralOffset(force);
                    break;
                case RightCollision:
                    if (IsPlayer)
                    {
                        return;
                    }
                    var calcCurrentOffset2 = m_lateralController.CurrentOffset + 1 * TimeManager.deltaTime;
                    var force2 = calcCurrentOffset2 - GetCurrentCurveLateralForce();

                    ForceLateralOffset(force2);
                    break;
                case BackCollision:
                    DoBackCollision(otherCollidable);
                    break;
            }

            // After 0.2 s of contact, both cars exit and re-enter the collision, so fresh
            // classification and responses run. The other car receives the opposite side, and any
            // non-Left type maps to Left for it.
            const float timeToTriggerCollisionStay = 0.2f;
            if (_collisionStayTimer.TryGetValue(p_collidable, out var stayTimer))
            {
                stayTimer += TimeManager.deltaTime;
                _collisionStayTimer[p_collidable] = stayTimer;
                if (stayTimer >= timeToTriggerCollisionStay)
                {
                    var collisionType = _collisionMap[p_collidable];
                    var otherCollisionType = _collisionMap[p_collidable] == LeftCollision ? RightCollision : LeftCollision;

                    TreatCollisionExit(p_collidable);

                    TreatCollision(p_collidable, (CollisionHitData.HitSide)collisionType);
                    otherCollidable.View.Controller.TreatCollisionExit(View.ModelCollidable);
                    otherCollidable.View.Controller.TreatCollision(View.ModelCollidable, (CollisionHitData.HitSide)otherCollisionType);
                }
            }
        }

    }

    /// <summary>
    /// Only car collidables have entries to remove.
    /// </summary>
    protected virtual void TreatCollisionExit(Collidable p_collidable)
    {
        if (p_collidable is CarCollidable)
        {
            _collisionMap.Remove(p_collidable);
            _collisionStayTimer.Remove(p_collidable);
        }
    }

    /// <summary>
    /// Animation and particle are deferred to LateUpdate. The particle sits halfway between the
    /// cars, relative to the other car. The duration reset makes the first debuff factor Pow(f, 0)
    /// = 1, and enemy views and drivers are told of the hit.
    /// </summary>
    protected virtual void DoFrontCollision(CarCollidable p_otherCollidable, float p_speedDiff)
    {
        //Animacao de Acidente Frontal
        View.StoreActionForLateUpdate(() =>
        {
            View.AnimController.OverridePlay(ECarAnimation.CollisionFront);
        });

        //Particula de Frente
        var particleWorldPosition = (p_otherCollidable.LastFramePosition + CollisionLastWorldPosition) / 2;
        var particleLocalPosition = particleWorldPosition - p_otherCollidable.LastFramePosition;
        View.StoreActionForLateUpdate(() =>
        {
            p_otherCollidable.SpawnParticle(ResourceMapper.Instance.Particles.FrontalCollisionParticle, particleLocalPosition);
        });


        _frontalCollisionDuration = 0;
        ApplyFrontCollisionDebuff(p_otherCollidable, p_speedDiff);

        var enemyView = View as IEnemyCarTrackView;
        if (enemyView != null)
        {
            enemyView.JustCollided();
            (enemyView.Controller as EnemyCar).Driver.JustCollided();
        }
    }

    /// <summary>
    /// Speed is first set to the other car's speed, then the loss is added. Example: base loss 10,
    /// speed gap 20, difference factor 0.5 and factor 1 give -20. A repeat entry hit on the same
    /// car while it is still remembered doubles the last loss, giving -40.
    /// </summary>
    protected void ApplyFrontCollisionDebuff(CarCollidable p_otherCollidable, float p_speedDiff, bool onCollisionStay = false)
    {
        // The factor decays with contact time when CollisionDebuffFactor is below 1; for example,
        // 0.5 after one second gives 0.5.
        var factor = Mathf.Pow(RRApplication.Instance.Configuration.CollisionDebuffFactor, _frontalCollisionDuration);
        _frontalCollisionDuration += TimeManager.deltaTime;

        m_engine.OverrideSpeed(p_otherCollidable.View.Controller.CurrentSpeed);

        var baseSpeedLoss = View.ModelCollidable.SpeedLoss;
        if (p_otherCollidable.View.Controller.IsPlayer)
        {
            baseSpeedLoss = View.ModelCollidable.SpeedLossHittingPlayer;
        }

        float speedLoss;
        // Stay calls never use or update the remembered loss, so doubling applies only to fresh
        // entry hits.
        if (!onCollisionStay && _lastFrontCollision != null && _lastFrontCollision == p_otherCollidable)
        {
            speedLoss = _lastFrontCollisionSpeedLoss * 2;
        }
        else
        {
            speedLoss = -(baseSpeedLoss + (p_speedDiff * View.ModelCollidable.SpeedDifferenceFactor)) * factor;
        }
        m_engine.ApplySpeedBostKPH(speedLoss);

        if (!onCollisionStay)
        {
            _lastFrontCollisionSpeedLoss = speedLoss;
            _lastFrontCollision = p_otherCollidable;
        }
    }

    private float _lastFrontCollisionSpeedLoss;

    CarCollidable _lastFrontCollision;
    /// <summary>
    /// Plays the back-hit animation and applies the model's speed boost, five times larger below 25
    /// KPH: a boost of 4 becomes 20.
    /// </summary>
    protected virtual void DoBackCollision(CarCollidable p_otherCollidable)
    {
        //Animacao de Acidente Tras
        View.StoreActionForLateUpdate(() =>
        {
            View.AnimController.OverridePlay(ECarAnimation.CollisionBack);
        });


        var l = View.ModelCollidable.SpeedBoost;
        if (m_engine.CurrentSpeedKPH < 25)
        {
            l = l * 5f;
        }
        m_engine.ApplySpeedBostKPH(l);
    }

    /// <summary>
    /// A non-negative sign plays CollisionLeft, a negative one CollisionRight. The car is then
    /// pushed by the model's lateral force and loses LateralSpeedLoss.
    /// </summary>
    public virtual void DoLateralCollision(CarCollidable p_otherCollidable, float p_forceSign)
    {
        //Animacao de Acidente Lateral
        var side = p_forceSign >= 0 ? ECarAnimation.CollisionLeft : ECarAnimation.CollisionRight;
        View.StoreActionForLateUpdate(() =>
        {
            View.AnimController.OverridePlay(side);
        });

        //Particula Lateral
        var particleWorldPosition = (p_otherCollidable.LastFramePosition + CollisionLastWorldPosition) / 2;
        var particleLocalPosition = particleWorldPosition - p_otherCollidable.LastFramePosition;
        View.StoreActionForLateUpdate(() =>
        {
            p_otherCollidable.SpawnParticle(ResourceMapper.Instance.Particles.LateralCollisionParticle, particleLocalPosition);
        });


        ApplyLateralImpact(View.ModelCollidable.LateralForce, p_forceSign);
        m_engine.ApplySpeedBostKPH(-View.ModelCollidable.LateralSpeedLoss);
    }

    /// <summary>
    /// Forgets the last front-hit car after 0.5 s of frames in which one is remembered, then rearms
    /// the countdown to 0.5.
    /// </summary>
    private void ResetLastFrontCollision()
    {
        if (_lastFrontCollision == null) return;

        if (_resetLastCollisionTime > 0)
        {
            _resetLastCollisionTime -= UnityEngine.Time.deltaTime;
            return;
        }
        _lastFrontCollision = null;
        _lastFrontCollisionSpeedLoss = 0f;
        _resetLastCollisionTime = 0.5f;
    }

    /// <summary>
    /// Indexed by a track's PlayerId to find this car's collidable on that track; four slots.
    /// </summary>
    public CarCollidable[] TrackCollidables = new CarCollidable[4];
    private float _resetLastCollisionTime = 0.5f;

    /// <summary>
    /// Car's ground slope angle.
    /// </summary>
    public virtual float GetTrackSlopeAngle()
    {
        return 0;
    }

    protected virtual ICarPropertyManager CreatePropertyManager()
    {
        return new BaseCarPropertyManager();
    }

    /// <summary>
    /// Sorts by ascending RacePosition; a null argument returns 1, so this car sorts after null.
    /// </summary>
    public int CompareTo(BaseCar other)
    {
        if (!(other is BaseCar baseCar))
        {
            return 1;
        }

        return RacePosition.CompareTo(baseCar.RacePosition);
    }

    #region SLOPE

    /// <summary>
    /// The slope difference is the slope sampled 0.00012 ahead minus 0.00012 behind the current
    /// percent, cached per frame and refreshed on a cycle.
    /// </summary>
    public override float GetSlopeDifference()
    {
        if (_lastSlopeCalculateFrame == TimeManager.frameCount)
        {
            return _lastCalculatedSlope;
        }

        // The counter belongs to each car: each call from this car advances it, and the car only
        // recomputes on calls where its counter wraps to 0. With a period of 3 and one call per
        // frame, each car recomputes every third frame.
        _slopeCalculationCounter = (_slopeCalculationCounter + 1) % _slopeCalculationPeriod;
        // The check on _lastSlopeCalculateFrame forces a first real calculation even when the
        // counter is not at 0, so a car never returns the initial slope of 0 only because of where
        // the counter stands.
        if (_slopeCalculationCounter > 0 && _lastSlopeCalculateFrame > 0)
        {
            return _lastCalculatedSlope;
        }

        var calculationPercent = m_curvePosition.CurrentPercent;
        _lastCalculatedSlope =
                m_curvePosition.GetSlopeAt(calculationPercent + 0.00012f) -
                m_curvePosition.GetSlopeAt(calculationPercent - 0.00012f);
        _lastSlopeCalculateFrame = TimeManager.frameCount;
        return _lastCalculatedSlope;
    }

    private int _slopeCalculationCounter = 0;
    private const int _slopeCalculationPeriod = 3;
    private int _lastSlopeCalculateFrame = 0;
    private float _lastCalculatedSlope = 0;

    #endregion

    public void OnDestroy()
    {
        LoadingManager.OnUnloadAllScenes.RemoveListener(HandleSceneUnload);
    }

    /// <summary>
    /// Once set, Update returns early; nothing in this class clears it.
    /// </summary>
    private void HandleSceneUnload()
    {
        _sceneUnloading = true;
    }

    private bool _sceneUnloading = false;
}
