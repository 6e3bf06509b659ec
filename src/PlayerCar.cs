/*
 * Drives the local player's car each frame and turns its input, collisions and pickups into
 * engine, view, haptic and profile updates. Update reads steering, throttle and brake, smooths the
 * steering over a short time window, applies the track's curve push, burns fuel, tracks drifting
 * and runs the gear box, shake animations and haptics before calling the base update. LateUpdate
 * then eases a rubber-band bonus that CurrentSpeed adds to the base speed. SetCarModel must run
 * before InitializeEngine and Update, because it creates the GearBox and fuel tank they use. Once
 * HandleRaceFinish sets HasFinishedRace, an inactive car is steered by HandleAutoDrive instead of
 * by input.
 */
using System;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.extras;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;
using DG.Tweening;

public class PlayerCar : BaseCar
{
	/// <summary>
	/// Created in SetCarModel from the car's RPM curve and ticked once per Update, so it stays null
	/// until a model has been set.
	/// </summary>
	public GearBox GearBox;
	/// <summary>
	/// Set in OnActivation as the race's curve factor times the configured base force;
	/// GetCurrentCurveForce scales it further by speed and weather.
	/// </summary>
	private float m_curveForce;
    /// <summary>
    /// Steering axis from the last HandleInputs call, after the mirror flip but before smoothing.
    /// It feeds the drift timer, the hard-turn drift check and the side of the drift-start
    /// animation, and is zeroed while control is lost.
    /// </summary>
    private float m_lastPlayerInput;
	/// <summary>
	/// Mirror-mode flag read by RefreshConfigurations; when set, HandleInputs negates the steering
	/// axis before any other use.
	/// </summary>
	private bool _targetCameraIsFlipped;
    /// <summary>
    /// Unsmoothed steering force (raw axis times turning strength times frame time), compared with
    /// the curve force to detect drifting on a hard turn.
    /// </summary>
    private float m_maxInputForce;
    /// <summary>
    /// Drift state from the previous Update, so drift animations start and stop only when the state
    /// changes.
    /// </summary>
    private bool m_lastDriftState;
    /// <summary>
    /// Set while the weak shake is playing for speeds of 150 KPH or more, so Play and Stop are
    /// called only on crossings.
    /// </summary>
    private bool m_hasHighSpeed;
    private bool m_isOnDirt;
    private bool m_isOnCurb;
    /// <summary>
    /// Curve force applied by the last HandleCurveForce that ran; zero on straights, and left
    /// unchanged when that method returns early.
    /// </summary>
    private float m_lastCurveLateralForce;
    private CarFuelTank m_fuelTank;
    private List<AudioClip> m_motorSounds;
    private float m_minMotorPitch;
    private float m_maxMotorPitch;
    private RPMHelper m_rpmHelper;
    /// <summary>
    /// Index into InputHandler's players, bit position in the automated-players mask and target for
    /// haptics; rookie-campaign statistics are recorded only for player 0.
    /// </summary>
    public readonly int PlayerId;

    /// <summary>
    /// The constructor subscribes a counter, so every invocation increments CollisionCount;
    /// TreatCollision invokes it from the view's late-update queue.
    /// </summary>
    public Action OnCarCollision;
    public Action<PlayerCar> OnCoinCollect;
    public Action OnFuelCollect;
    public Action OnNitroCollect;
    public Action OnBoostCollect;
    public Action<PlayerCar> OnGoldenCoinCollect;
    public Action<float> onCollision;
    public Action OnRollOver;
    public Action<PlayerCar> OnAllCoinsCollected;
    public Action<PlayerCar> OnAllBoostCoinsCollected;
    public Action<PlayerCar> OnAfterGameEnd;
    public Action<PlayerCar> OnAllGoldenCoinsCollected;
    public Action OnBoostStart;
    public Action OnBoostAnimationEnd;

    /// <summary>
    /// UpdateRemoteViews pushes this car's current curve percent to each view in this list.
    /// </summary>
    public readonly List<AnotherPlayerCarTrackView> RemoteViews = new List<AnotherPlayerCarTrackView>();
    public List<AnotherPlayerCarTrackView> OtherPlayersAnotherPlayer = new List<AnotherPlayerCarTrackView>();
    /// <summary>
    /// Raised by InvokeOnReachedHighSpeedAfterTime while the car is active. The frame that finds
    /// the timer at or past the limit resets it without adding time, so at 60 FPS (about 0.0167 s a
    /// frame) the event fires on roughly every 61st frame.
    /// </summary>
    public Action<PlayerCar> OnEverySecond;
    private float _everyFewSecondsCurrentTime;
    private float _everyFewSecondsMaxTime = 1.0f;
    private CurveSampler _curveSampler;
    /// <summary>
    /// Only incremented, by BoostCoinCollect, and compared with the race's coin count there.
    /// </summary>
    private int _boostCoinsCollected;

    public int CollisionCount { get; private set; }
    public int RolloverCount { get; private set; }
    public int FuelCount { get; private set; }
    public int NitrosUsed { get; private set; }

    /// <summary>
    /// Resolved through InputHandler on every read rather than cached.
    /// </summary>
    public IUserId UserId
    {
        get { return InputHandler.Instance.Players[PlayerId].User.Id; }
    }

    public IInputUser InputUser
    {
        get { return InputHandler.Instance.Players[PlayerId].User; }
    }

    public bool CollidedThisRace { get; private set; }
    public bool RanOutOfFuelDuringRace { get; private set; }

    public PlayerGameplayData PlayerGameplayData
    {
        get { return GameplayData as PlayerGameplayData; }
    }

    public float NormalizedRPM
    {
        get { return GearBox.NormalizedRPM; }
    }

    public float FilteredRPM {
        get {
            return m_rpmHelper.GetRPM();
        }
    }
    
    /// <summary>
    /// Eased toward _bonusTarget in LateUpdate and added by CurrentSpeed, so code reading
    /// CurrentSpeed sees the bonus and code reading CurrentSpeedNoRubberBanding does not.
    /// </summary>
    private float _currentRubberBonus;
    private float _bonusTarget;
    private bool _isBraking;
    private bool _isSpecialShaderSetup;
    private CarShaderEffects _shaderSpecialEffect;

    public override float CurrentSpeed
    {
        get { return base.CurrentSpeed + _currentRubberBonus; }
    }

    public float CurrentSpeedNoRubberBanding
    {
        get { return base.CurrentSpeed; }
    }

    public List<AudioClip> MotorSounds
    {
        get { return m_motorSounds; }
    }

    public float MinMotorPitch
    {
        get { return m_minMotorPitch; }
    }

    public float MaxMotorPitch
    {
        get { return m_maxMotorPitch; }
    }

    public UnityEngine.Audio.AudioMixerGroup EngineAudioMixerGroup { get; private set; }

    public CurveSampler Sampler
    {
        // Lazily fetched in case the constructor's lookup returned null.
        get { return _curveSampler ?? (_curveSampler = Evaluator.GetComponent<CurveSampler>()); }
    }

    public float LastCurvature { get; set; }

    public bool HasFinishedRace { get; private set; }

    public IPlayerCarTrackView PlayerView
    {
        get { return View as IPlayerCarTrackView; }
    }

    public CarFuelTank FuelTank
    {
        get { return m_fuelTank; }
    }

    public override bool IsPlayer
    {
        get { return true; }
    }

    public Camera Camera { get; set; }

    public override float DriftTimeTolerance
    {
        // LastCurvature is zero whenever the last curve was within tolerance, so the straight
        // tolerance applies there and the curve tolerance otherwise.
        get { return LastCurvature != 0 ? DriftTimeCurveTolerance : DriftTimeStraightTolerance; }
    }

    public bool IsAboveDriftSpeedTolerance
    {
        // Requires both throttle and speed above the drift threshold; it gates steering, the drift
        // timer, the engine drift flag and hard-turn drifting.
        get { return m_engine.IsAccelerating && m_engine.CurrentSpeedKPH > DriftSpeedTolerance; }
    }

    public override float CurrentTravelled
    {
        get { return m_curvePosition.TravelledPercentage; }
    }

    public float NormalizedPercentTravelled
    {
        get { return m_curvePosition.TravelledNormalized; }
    }

    /// <summary>
    /// The counter lambdas are added with +=, which works on the still-null delegates, so later
    /// subscribers are added alongside them rather than replacing them.
    /// </summary>
    public PlayerCar(CurvePosition p_evaluator, int playerId) : base(p_evaluator)
    {
        PlayerId = playerId;
        _curveSampler = Evaluator.GetComponent<CurveSampler>();
        m_rpmHelper = new RPMHelper(this);
        RefreshConfigurations();
        FuelCount = 0;
        CollisionCount = 0;
        NitrosUsed = 0;
        RolloverCount = 0;
        OnCarCollision += () => { CollisionCount++; };
        OnRollOver += () => { RolloverCount++; };
    }

    /// <summary>
    /// Copies drift, braking, inertia and steering data from the property manager into the engine.
    /// It also seeds m_lastVerticalCurvature, so the first slope difference in HandleJumpForce is
    /// measured from the slope at activation.
    /// </summary>
    protected override void OnActivation()
    {
        base.OnActivation();
        SetSlopeData(PropertyManager.SlopeData);
        m_engine.UpdateDriftingData(PropertyManager.DriftFrictionData);
        m_engine.SetLesserBrakingValues(PropertyManager.GetBrakingSpeedThreshold(), PropertyManager.GetLesserBrakingForce());
        m_engine.SetLesserInertiaValues(PropertyManager.GetInertiaDecelSpeedThreshold(), PropertyManager.GetLesserInertiaDecel());
        // For example, a race factor of 1.2 and a base force of 10 give 12.
        m_curveForce = RRApplication.Instance.RaceDataManager.Data.CurveForceFactor * RRApplication.Instance.Configuration.BaseCurveForce;
        m_lastVerticalCurvature = m_curvePosition.GetCurrentSlope();
		m_lateralController.OnImpulseFinish += RegainControl;
		m_engine.SteeringAccelFactor = PropertyManager.GetSteeringAccelFactor();
		m_engine.DriftingAccelFactor = PropertyManager.GetDriftingAccelFactor();
    }

    public override void SetBaseData(CarData p_data)
    {
        base.SetBaseData(p_data);
        // Upgrade values are looked up per PlayerId after the base data is in place.
        m_propertyManager.SetUpgradeValues(RRApplication.Instance.Upgrades.GetUpgradeValues(PlayerId));
    }

    /// <summary>
    /// Dirt starts the strong shake straight away; CheckStrongShakeAnimation also stops it every
    /// frame below 25 KPH and restarts it on dirt.
    /// </summary>
    protected override void OnTireChanged(bool p_insideCurb, bool p_insideDirt)
    {
        base.OnTireChanged(p_insideCurb, p_insideDirt);
        m_isOnCurb = p_insideCurb;
        m_isOnDirt = p_insideDirt;

        if (p_insideDirt) {
            View.AnimController.Play(ECarAnimation.ShakeStrong);
        }
        else
        {
            View.AnimController.Stop(ECarAnimation.ShakeStrong);
        }
    }

    public void DisableColliders()
    {
        PlayerView.DisableColliders(); 
    }
    
    public void RefreshConfigurations()
    {
        _targetCameraIsFlipped = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode);
    }

    private void CheckStrongShakeAnimation()
    {
        if (CurrentSpeedKPH < 25)
        {
            View.AnimController.Stop(ECarAnimation.ShakeStrong);
        } 
        else if (m_isOnDirt && !View.AnimController.IsPlaying(ECarAnimation.ShakeStrong)) 
        {
            View.AnimController.Play(ECarAnimation.ShakeStrong);
        }
    }

    /// <summary>
    /// Records profile statistics once the race ends, then marks the car finished and caps its
    /// engine at 0.8 of its maximum speed.
    /// </summary>
    public void HandleRaceFinish()
    {
        UpdateConsecutiveFirst();
        // The lap progress divided by the lap count is clamped to 0..1 by Mathf.Lerp. For example,
        // with a RaceDistance of 12000 and 3 laps, TravelledPercentage 1.5 gives t 0.5, so 6000 ×
        // 0.001 = 6.
        float distanceKm = Mathf.Lerp(0, StaticData.Race.RaceDistance, Evaluator.TravelledPercentage / StaticData.Race.NumberOfLaps) * .001f;
        UserProfilePersistence.Instance.AddKmDriven(PlayerGameplayData.User, distanceKm);
        UserProfilePersistence.Instance.AddCarDriven(PlayerGameplayData.User, View.CarModelId);
        HasFinishedRace = true;
        CarEngine.ApplyMaxSpeedFactor(.8f);
    }

    private void UpdateConsecutiveFirst()
    {
        // Position 0 counts as first place; any other position resets the streak.
        if (RacePosition == 0)
        {
            UserProfilePersistence.Instance.AddConsecutiveFirstPlace(PlayerGameplayData.User, 1);
        }
        else
        {
            UserProfilePersistence.Instance.ResetConsecutiveFirstPlace(PlayerGameplayData.User);
        }
    }

    private void InvokeOnReachedHighSpeedAfterTime()
    {
        if (_everyFewSecondsCurrentTime < _everyFewSecondsMaxTime)
        {
            _everyFewSecondsCurrentTime += TimeManager.deltaTime;
        }
        else
        {
            _everyFewSecondsCurrentTime = 0;
            OnEverySecond.SafeCall(this);
        }
    }

    /// <summary>
    /// After the finish, keeps the car moving at full throttle and steers it sideways: toward a
    /// passing offset when a visible car is within 30 units along z, otherwise back toward offset
    /// 0.
    /// </summary>
    private void HandleAutoDrive()
    {
        m_engine.OutOfFuel = false;
        m_engine.IsAccelerating = true;
        float targetOffset = 0.0f;
        // This default keeps the under-5 brake check false when there is no car in front.
        float distanceToCar = 1000;

        if (CarInFront != null)
        {
            distanceToCar = Mathf.Abs(CarInFront.View.CarTransform.position.z - View.CarTransform.position.z);
            if (CarInFront.IsInSight && distanceToCar < 30)
            {
                targetOffset = EnemyDriver.GetOffsetForPassing(LateralOffset, CarInFront, 0.5f);
            }
        }

        if (Mathf.Abs(LateralOffset - targetOffset) > 0.1f)
        {
            // Lateral speed is capped at 1.6 per second. For example, going from offset 1.0 to 0
            // with a frame time of 0.02 moves to 0.968, so the increment is -0.032.
            float step = Mathf.MoveTowards(LateralOffset, targetOffset, 1.6f * TimeManager.deltaTime);
            m_lateralController.IncrementOffset(step - LateralOffset);

            // Throttle is released only while still shifting sideways, when very close, and after
            // more than 3 seconds of race time.
            if (distanceToCar < 5 && LapTimes.TotalTime > 3)
            {
                m_engine.IsAccelerating = false;
            }
        }

        float curve = m_curvePosition.GetCurrentCurvatureHorizontal();
        View.SetTurningDirection(Mathf.Abs(curve) > m_curveTolerance ? curve : 0);
    }

    private void ApplySpeedToSpecialShaders()
    {
    }

    public void SetupSpecialShader(CarShaderEffects effect)
    {
        _shaderSpecialEffect = effect;
    }

    /// <summary>
    /// The shader speed includes the rubber-band bonus. Input, curve force, fuel and the one-second
    /// timer run only while the car is active; a finished car auto-drives, and any other inactive
    /// car coasts without turning.
    /// </summary>
    public override void Update()
    {
        if (_shaderSpecialEffect != null)
        {
            _shaderSpecialEffect.Speed = CurrentSpeed;
        }
        
        if (IsActive)
        {
            HandleInputs();
            HandleCurveForce();
            m_fuelTank.UpdateFuel();
            InvokeOnReachedHighSpeedAfterTime();

        }
        else if (HasFinishedRace)
        {
            HandleAutoDrive();
        }
        else
        {
            m_engine.IsAccelerating = false;
            PlayerView.SetTurningDirection(0.0f);
        }

        // Computed on every frame, active or not, from the last recorded steering input.
        m_driftTimerRunning = IsAboveDriftSpeedTolerance && Mathf.Abs(m_lastPlayerInput) >= RRApplication.Instance.Configuration.TiltDriftingThreshold;
        m_engine.IsDrifting = IsAboveDriftSpeedTolerance && IsDrifting;

        // The drift-start animation side follows the sign of the last input (negative is left);
        // leaving the drift stops only the medium shake.
        if (m_lastDriftState != IsDrifting)
        {
            m_lastDriftState = IsDrifting;

            if (m_lastDriftState)
            {
                ECarAnimation anim = m_lastPlayerInput < 0 ? ECarAnimation.DriftStartLeft : ECarAnimation.DriftStartRight;
                View.AnimController.OverridePlay(anim);
                View.AnimController.Play(ECarAnimation.ShakeMedium);
            }
            else
            {
                View.AnimController.Stop(ECarAnimation.ShakeMedium);
            }
        }

		GearBox.Update();

        // 150 KPH is both the entry and the exit speed, and the flag limits Play and Stop calls to
        // the frames where it is crossed.
        if (!m_hasHighSpeed && m_engine.CurrentSpeedKPH >= 150)
        {
            m_hasHighSpeed = true;
            View.AnimController.Play(ECarAnimation.ShakeWeak);
        }

        if (m_hasHighSpeed && m_engine.CurrentSpeedKPH < 150)
        {
            m_hasHighSpeed = false;
            View.AnimController.Stop(ECarAnimation.ShakeWeak);
        }

        CheckStrongShakeAnimation();

        // An offset of exactly zero counts as the left side. Dirt takes priority: the curb effect
        // is stopped while outside the track.
        if (CurrentSpeed > 1 && !HasFinishedRace)
        {
            EHapticFeedbackSide side = LateralOffset > 0 ? EHapticFeedbackSide.Right : EHapticFeedbackSide.Left;

            if (m_isOnDirt)
            {
                Branevia.HorizonChase.Input.HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.OutsideTrack, side);
                Branevia.HorizonChase.Input.HapticFeedback.Stop(PlayerId, EHapticFeedbackType.OnCurb);
            }
            else
            {
                Branevia.HorizonChase.Input.HapticFeedback.Stop(PlayerId, EHapticFeedbackType.OutsideTrack);

                if (m_isOnCurb)
                {
                    Branevia.HorizonChase.Input.HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.OnCurb, side);
                }
                else
                {
                    Branevia.HorizonChase.Input.HapticFeedback.Stop(PlayerId, EHapticFeedbackType.OnCurb);
                }
            }
        }

        // Metrics update before the base update, on every frame.
        PlayerGameplayData.GameplayMetrics.Update();
		base.Update();
    }

    public void UpdateRemoteViews()
    {
        for (int i = 0; i < RemoteViews.Count; i++) {
            RemoteViews[i].SetPositionInfo(Evaluator.CurrentPercent);
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        UpdateRubberbanding();
    }

    /// <summary>
    /// Exponential-style approach with t = 0.5 × deltaTime. For example, at a frame time of 0.02, t
    /// is 0.01, so going from 0 toward a target of 10 adds 0.1 on that frame.
    /// </summary>
    private void UpdateRubberbanding()
    {
        _bonusTarget = RubberBandingManager.GetPlayerRubberBandBonus(this);
        _currentRubberBonus = Mathf.Lerp(_currentRubberBonus, _bonusTarget, 0.5f * TimeManager.deltaTime);
    }

    /// <summary>
    /// Ignored while nitro is already running on the car or the view, before the game starts, or
    /// after the race ends. With uses left, it spends one, reports the remaining count and starts
    /// the timer; with none left, it plays the empty feedback and smoke and raises OnNitroFail.
    /// </summary>
    public override void DoNitro()
    {
        if (IsNitroOn == false && PlayerView.GetNitroOn() == false && RRApplication.Instance.Game.HasGameStarted && !PlayerGameplayData.HasRaceEnded)
        {
            if (m_propertyManager.RemainingNitroUses > 0)
            {
                IsNitroOn = true;
                m_propertyManager.RemainingNitroUses--;
                OnNitro.SafeCall(m_propertyManager.RemainingNitroUses);

                if (RRApplication.Instance.Configuration.CheatInfinityNitro)
                {
                    // float.MaxValue keeps the nitro timer running for the rest of the race while
                    // this configuration flag is set.
                    m_nitroTimer = float.MaxValue;
                }
                else
                {
                    m_nitroTimer = m_propertyManager.GetNitroDuration();
                }

                if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                {
                    if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                    {
                        if (PlayerId == 0)
                        {
                            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModeNitroCount(1);
                        }
                    }
                }

                HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.NitroUsed, EHapticFeedbackSide.Center);
                NitrosUsed++;
            }
            else
            {
                HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.NitroEmpty, EHapticFeedbackSide.Center);
                View.PlayNitroSmoke();
                OnNitroFail.SafeCall();
            }
        }
    }

    /// <summary>
    /// Starts nitro without checking or spending a use and without the game-state guards in
    /// DoNitro; BoostCoinCollect uses it.
    /// </summary>
    public void DoForcedNitro(float duration)
    {
        m_nitroTimer = duration;
        IsNitroOn = true;
    }

    /// <summary>
    /// Refills the tank and reverses HandleOutOfFuel by clearing the engine's out-of-fuel flag and
    /// calling UpdateSlopeData(true).
    /// </summary>
    public void GetFuelPickup()
    {
        FuelCount++;

        HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.FuelPickup, EHapticFeedbackSide.Center);

        m_fuelTank.RegainFuel();
        m_engine.OutOfFuel = false;
        m_engine.UpdateSlopeData(true);
    }

    public void GetNitroPickup() {
        HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.NitroPickup, EHapticFeedbackSide.Center);

        // Stock has no upper bound here.
        m_propertyManager.RemainingNitroUses++;
    }

    public void TutorialSetLowFuel()
    {
        m_fuelTank.TutorialLowFuel();
    }

    /// <summary>
    /// A null value keeps the nitro data already set.
    /// </summary>
    public void SetNitroData(NitroEngineData p_data)
    {
        if (p_data == null)
            return;

        m_propertyManager.NitroData = p_data;
    }

    /// <summary>
    /// m_fuelTank must already exist, so SetCarModel has to be called first.
    /// </summary>
    public override void InitializeEngine()
    {
        base.InitializeEngine();
        m_engine.UpdateNitroData();
        m_fuelTank.SetEngine(m_engine);
    }

    public void SetSlopeData(SlopeEngineData p_data)
    {
        m_propertyManager.SlopeData = p_data;
        m_engine.UpdateSlopeData(true);
    }

    /// <summary>
    /// Builds the gear box from the base data's RPM curve and a new fuel tank sized by GetMaxFuel,
    /// subscribes to its out-of-fuel event, and then applies the model's nitro data.
    /// </summary>
    public override void SetCarModel(CarModel p_carModel)
    {
        base.SetCarModel(p_carModel);

		GearBox = new GearBox(m_propertyManager.BaseCarData.RPMCurve, this);

        float fuelAmount = m_propertyManager.GetMaxFuel();
        m_fuelTank = new CarFuelTank(fuelAmount);
        m_fuelTank.OnOutOfFuel += HandleOutOfFuel;

        SetNitroData(p_carModel.NitroData);
    }

    /// <summary>
    /// RanOutOfFuelDuringRace is only ever set to true in this class, so it stays set after a
    /// refuel.
    /// </summary>
    private void HandleOutOfFuel()
    {
        m_engine.OutOfFuel = RanOutOfFuelDuringRace = true;
        m_engine.UpdateSlopeData(false);
    }

    /// <summary>
    /// While control is lost, zeros are still pushed through ProcessAxisInput, so the smoothing
    /// window already holds neutral samples when control returns.
    /// </summary>
    protected void HandleInputs()
    {
        if (m_lostControl) {
            ProcessAxisInput(0f);
			m_engine.IsAccelerating = true;
			m_lastPlayerInput = 0f;
			m_maxInputForce = 0.0f;

            PlayerView.SetTurningDirection(0.0f);
            return;
        }

        float axis = 0f;
        // Bit PlayerId of the AutomatedPlayers mask selects automation; for example, a mask of 5
        // (binary 101) automates players 0 and 2. COSINE mode weaves with amplitude 0.1 and a
        // period of about 12.6 s, each player a quarter cycle apart; otherwise the axis stays 0.
        if ((RRApplication.Instance.Configuration.AutomatedPlayers & (1 << PlayerId)) != 0) {
            m_engine.IsAccelerating = true;
            m_engine.InputAcceleration = 1f;

            if (RRApplication.Instance.Configuration.AutomatedPlayerMethod == PlayerAutomatedMethod.COSINE) {
                axis = 0.1f * Mathf.Cos((PlayerId * Mathf.PI / 2) + Time.time * 0.5f);
            }
        } else {
            axis = InputHandler.Instance.GetSteeringAxis(PlayerId);
            m_engine.InputAcceleration = InputHandler.Instance.GetAcceleration(PlayerId);
        }

		// The flip happens before smoothing, so the filtered force, the raw force, drift and the
		// visuals all use the mirrored direction.
		if (_targetCameraIsFlipped)
		{
		    axis = -axis;
		}

		// Lateral movement uses the smoothed axis, while m_maxInputForce and IsSteering below use
		// the raw axis.
		float processedAxis = ProcessAxisInput(axis);
		float stepForce = processedAxis * GetCurrentTurningStrength() * TimeManager.deltaTime;
		float braking = InputHandler.Instance.GetBraking(PlayerId);
		m_engine.InputBrake = braking;
		m_engine.SlopeController.InputBrake = braking;
        m_engine.IsSteering = IsAboveDriftSpeedTolerance && Mathf.Abs(axis) > RRApplication.Instance.Configuration.TiltSteeringThreshold;

		// A brake press is reported once when braking rises above 0.1 and is re-armed only after
		// it falls to 0.1 or below.
		if (!_isBraking && braking > 0.1f) {
			_isBraking = true;
			PlayerGameplayData.GameplayMetrics.TriggerEvent(EGameplayEvent.BrakeUsed);

			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign) {
				if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign) {
					if (PlayerId == 0) {
						UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModeBrakeCount(1);
					}
				}
			}
		} else if (braking <= 0.1f) {
			_isBraking = false;
		}

		m_lastPlayerInput = axis;
		m_maxInputForce = axis * GetCurrentTurningStrength() * TimeManager.deltaTime;

		// Off-throttle steering moves 6% more; for example, a step of 0.05 becomes 0.053.
		float applyForce = (!m_engine.IsAccelerating) ? stepForce * 1.06f : stepForce;
        m_lateralController.IncrementOffset(applyForce);

		// With no steering, the wheels lean by 0.3 of the curvature, clamped to ±1 before scaling;
		// for example, a LastCurvature of 2 clamps to 1 and gives -0.3.
		float visualAxis = axis;
		if (axis == 0) {
			visualAxis = Mathf.Clamp(LastCurvature, -1f, 1f) * -.3f;
		}

		PlayerView.SetTurningDirection(visualAxis);
    }

    private List<float> m_inputCache = new List<float>();
    private List<float> m_deltaTimeCache = new List<float>();
    /// <summary>
    /// Moving average of the steering over a sliding time window of InputFilterWindowDuration plus
    /// the weather filter. The oldest samples are dropped while their frame times add up to more
    /// than the window. For example, with a 0.1 s window and 0.02 s frames about five samples stay,
    /// and inputs 1,1,1,0,0 average 0.6. While paused, nothing is added and the previous average is
    /// returned.
    /// </summary>
    private float ProcessAxisInput(float p_frameInput)
    {
        if (!TimeManager.isPaused) {
			m_inputCache.Add(p_frameInput);
			m_deltaTimeCache.Add(TimeManager.deltaTime);
			float sum = Sum(m_deltaTimeCache);

			while (sum > RRApplication.Instance.Configuration.InputFilterWindowDuration + Track.Environment.WeatherInputFilter) {
				m_inputCache.RemoveAt(0);
				m_deltaTimeCache.RemoveAt(0);
				sum = Sum(m_deltaTimeCache);
			}
		}

		return Sum(m_inputCache) / m_inputCache.Count;
    }

	private float Sum(IList<float> p_list)
	{
		float sum = 0.0f;

		for (int i = 0; i < p_list.Count; i++) {
			sum += p_list[i];
		}

		return sum;
	}

    /// <summary>
    /// Setting m_lostControl makes HandleInputs feed neutral steering and HandleCurveForce return
    /// early.
    /// </summary>
    public override void ApplyLateralImpact(float p_force, float p_forceSign = 0)
    {
        base.ApplyLateralImpact(p_force, p_forceSign);
        m_lostControl = true;
    }

    public override void ForceLateralOffset(float p_offset)
    {
        base.ForceLateralOffset(p_offset);
    }

    /// <summary>
    /// Returns early when turn forces are disabled in the configuration or control is lost, which
    /// leaves LastCurvature and the last curve force unchanged.
    /// </summary>
    protected void HandleCurveForce()
    {
		if (RRApplication.Instance.Configuration.CheatDisableTurnForces || m_lostControl) {
            return;
        }

        float curve = m_curvePosition.GetCurrentCurvatureHorizontal();

        float lateralForce = 0.0f;
        if (Mathf.Abs(curve) > m_curveTolerance)
        {
            float radCurve = Mathf.Sin(curve * Mathf.Deg2Rad);
            // For example, a 10° curve (sine about 0.1736) at a frame time of 0.02 with a curve
            // force of 18 gives about 0.0625, applied as -0.0625.
            lateralForce = radCurve * TimeManager.deltaTime * GetCurrentCurveForce() * -1f;
            m_lateralController.IncrementOffset(lateralForce);
            LastCurvature = -curve;
        }
        else
        {
            LastCurvature = 0;
        }

        m_lastCurveLateralForce = lateralForce;

        float driftThresh = RRApplication.Instance.Configuration.TiltDriftingThreshold;
        // Hard-turn drift requires the option to be on, a raw input past the drift threshold, a
        // curve force larger than the steering force and of opposite sign, and drift speed. For
        // example, a curve force of -0.06 against a steering force of 0.04 qualifies.
        m_isDriftingFromHardTurn = RRApplication.Instance.Configuration.DriftOnHardTurn && Mathf.Abs(m_lastPlayerInput) >= driftThresh && Mathf.Abs(lateralForce) > Mathf.Abs(m_maxInputForce) && ((lateralForce >= 0) == m_maxInputForce < 0) && IsAboveDriftSpeedTolerance;
    }

    protected float GetCurrentCurveForce()
    {
        // For example, 150 KPH gives a factor of 1.5.
        float speedFactor = m_engine.CurrentSpeedKPH / 100.0f;
        float weatherFactor = Track.Environment.WeatherCurveFactor;
        return m_curveForce * speedFactor * weatherFactor;
    }

    protected override float GetCurrentCurveLateralForce()
    {
        return m_lastCurveLateralForce;
    }

    /// <summary>
    /// Only car contacts are handled while touching. Non-remote cars are pinned to their last
    /// collision offset, and nitro is broken on every frame of contact.
    /// </summary>
    protected override void TreatCollisionStay(Collidable p_collidable)
    {
        if (p_collidable is CarCollidable) {
            ICarTrackView view = ((CarCollidable)p_collidable).View;

            if (!(view is AnotherPlayerCarTrackView)) {
                view.Controller.ForceLateralOffset(((CarCollidable)p_collidable).View.Controller.CollisionLastLateralOffset);
            }

            m_engine.BreakNitro();

            base.TreatCollisionStay(p_collidable);
        }
    }

    /// <summary>
    /// Props: collectibles are handed to CollidedCollectible and return before any fuel loss or
    /// collision report. Other props cost fuel, pick a side and strength animation, alter speed and
    /// may push the car sideways. Cars cost fuel and raise collision events. Every path except a
    /// strong prop hit and a collectible queues onCollision with the speed difference.
    /// </summary>
    protected override void TreatCollision(Collidable collidable, CollisionHitData.HitSide hitSide, int? overrideCollisionType = null)
    {
        float speedDiff;
        bool roll = false;

        if (collidable is PropCollidable)
        {
            if (collidable.IsCollectible)
            {
                CollidedCollectible(collidable.RaceCollectible);
                return;
            }

            m_fuelTank.LosePropCollisionFuel();
            float yOffest = LateralOffset;
            // For a prop, the difference is simply the car's own masked speed.
            speedDiff = CurrentSpeedKPHMasked;
            ECarAnimation anim = GetPropCollisionAnimation(yOffest >= 0);
            View.StoreActionForLateUpdate(() =>
            {
                View.AnimController.OverridePlay(anim);    
            });

            base.TreatCollision(collidable, hitSide, overrideCollisionType);

            // In override mode, the speed is lowered to SpeedBoost only when the car is at or
            // above it; otherwise SpeedBoost is added.
            if (collidable.OverrideSpeed)
            {
                if (CurrentSpeedKPH >= collidable.SpeedBoost)
                {
                    m_engine.OverrideSpeedKPH(collidable.SpeedBoost);
                }
            }
            else
            {
                m_engine.ApplySpeedBostKPH(collidable.SpeedBoost);
            }

            if (collidable.LateralImpact)
            {
                ApplyLateralImpact(collidable.LateralForce, 0);
            }

            // Zero offset counts as right here, matching the >= 0 test used to choose the
            // animation.
            EHapticFeedbackSide side = yOffest < 0 ? EHapticFeedbackSide.Left : EHapticFeedbackSide.Right;
            Branevia.HorizonChase.Input.HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.CollisionProp, side);
            CollidedThisRace = true;

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
            {
                if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                {
                    if (PlayerId == 0)
                    {
                        UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModePropCollisionCount(1);
                    }
                }
            }

            // A strong prop hit counts as a rollover: OnRollOver is queued for late update and
            // roll suppresses the general onCollision report.
            if (anim == ECarAnimation.PropStrongLeft || anim == ECarAnimation.PropStrongRight)
            {
                if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                {
                    if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                    {
                        if (PlayerId == 0)
                        {
                            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModeRolloverCount(1);
                        }
                    }
                }

                ((PlayerCarTrackMultiView)View).MainView.StoreActionForLateUpdate(() => { OnRollOver.SafeCall(); });
                roll = true;
            }

        }
        else if (collidable is CarCollidable)
        {
            CarCollidable collidableCar = (CarCollidable) collidable;
            m_fuelTank.LoseCarCollisionFuel();
            // For example, another car at 200 KPH with a masking factor of 0.9 gives 180; against
            // a masked speed of 150, the difference is 30.
            speedDiff = Mathf.Abs(collidableCar.GetCurrentSpeedInKPH() * RRApplication.Instance.Configuration.SpeedMaskingFactor - CurrentSpeedKPHMasked);

            if (collidableCar.View.Controller.OverrideToLateralCollision) {
                // Type 1 is the value mapped below to a lateral hit on the right side.
                base.TreatCollision(collidable, hitSide, 0x1);
            } else {
                base.TreatCollision(collidable, hitSide, overrideCollisionType);
            }

            CollidedThisRace = true;

			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign) {
				if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign) {
					if (PlayerId == 0) {
						UserProfilePersistence.Instance.UserProfile.RookieModeUserData.AddRookieModeCarCollisionCount(1);
					}
				}
			}

            ((PlayerCarTrackMultiView) View).MainView.StoreActionForLateUpdate(OnCarCollision);

            // Collision types other than 0 to 3 leave the event as None, and it is still passed to
            // TriggerEvent.
            EGameplayEvent gameEvent = EGameplayEvent.None;

            if (LastCollisionType == 2)
            {
                gameEvent = EGameplayEvent.CarFrontCollision;
                HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.CollisionCarFront, EHapticFeedbackSide.Center);
            }
            else if (LastCollisionType == 3)
            {
                gameEvent = EGameplayEvent.CarBackCollision;
                HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.CollisionCarBack, EHapticFeedbackSide.Center);
            }
            else if (LastCollisionType == 0 || LastCollisionType == 1)
            {
                gameEvent = EGameplayEvent.CarLateralCollision;
                EHapticFeedbackSide side = LastCollisionType == 0
                    ? EHapticFeedbackSide.Left
                    : EHapticFeedbackSide.Right;
                HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.CollisionCarLateral, side);
            }

            PlayerGameplayData.GameplayMetrics.TriggerEvent(gameEvent);
        }
        else
        {
            // Unknown collidables still report a collision, with a difference of zero.
            speedDiff = 0;
        }

        // The lambda captures speedDiff, so the deferred call reports this hit's value.
        if (!roll)
        {
            ((PlayerCarTrackMultiView) View).MainView.StoreActionForLateUpdate(() => { onCollision.SafeCall(speedDiff); });
        }
    }

    public void SetNitroAmount(int amount)
    {
        m_propertyManager.RemainingNitroUses = amount;
    }

    /// <summary>
    /// Chooses strength from CurrentSpeed, rubber-band bonus included. For example, with a MaxSpeed
    /// of 200 and factors 0.8 and 0.4, speeds of 160 and up are strong, 80 and below are weak, and
    /// speeds in between are medium.
    /// </summary>
    private ECarAnimation GetPropCollisionAnimation(bool animRight)
    {
        if (CurrentSpeed >= MaxSpeed * m_propertyManager.GetSpeedFactorMaxForPropCollision())
        {
            return animRight ? ECarAnimation.PropStrongRight : ECarAnimation.PropStrongLeft;
        }
        else if (CurrentSpeed <= MaxSpeed * m_propertyManager.GetSpeedFactorMinForPropCollision())
        {
            return animRight ? ECarAnimation.PropWeakRight : ECarAnimation.PropWeakLeft;
        }
        else
        {
            return animRight ? ECarAnimation.PropMediumRight : ECarAnimation.PropMediumLeft;
        }
    }
    
    /// <summary>
    /// Leaving a car whose recorded collision type is 2, the type mapped above to a front
    /// collision, sets m_accelOverride; DoFrontCollision clears it again.
    /// </summary>
    protected override void TreatCollisionExit(Collidable p_collidable)
    {
        if (p_collidable is CarCollidable && _collisionMap.ContainsKey(p_collidable) && _collisionMap[p_collidable] == 2)
        {
            m_accelOverride = true;
        }

        base.TreatCollisionExit(p_collidable);
    }

    protected override void DoFrontCollision(CarCollidable p_otherCollidable, float p_speedDiff)
    {
        m_accelOverride = false;

        base.DoFrontCollision(p_otherCollidable, p_speedDiff);
    }

    /// <summary>
    /// After the base handling, an AI opponent is told about the side contact; other controllers
    /// are left alone.
    /// </summary>
    public override void DoLateralCollision(CarCollidable p_otherCollidable, float p_forceSign)
    {
        base.DoLateralCollision(p_otherCollidable, p_forceSign);

        EnemyCar other = p_otherCollidable.View.Controller as EnemyCar;

        if (other != null) {
            other.CollidedWithPlayer();
        }
    }

    public override float GetCarWidth()
    {
        return PlayerView.Width;
    }

    public override float GetTrackSlopeAngle()
    {
        return m_curvePosition.GetCurrentSlope();
    }

    /// <summary>
    /// Once the count reaches the race's NumberOfCoins, a forced nitro of normal duration starts
    /// and the all-collected event fires, and every later call also passes this check. The coin
    /// sound depends on the gameplay data's CollectedCoins, not on this counter.
    /// </summary>
    public void BoostCoinCollect(int index, int groupSize, int groupId)
    {
         _boostCoinsCollected++;
        //if the player dosnt have the full cluster he just goes normally
        if (_boostCoinsCollected >= StaticData.Race.NumberOfCoins)
        {
            HapticFeedback.Trigger(PlayerId, EHapticFeedbackType.NitroCoinBoost, EHapticFeedbackSide.Center);
            DoForcedNitro(m_propertyManager.GetNitroDuration());
            OnAllBoostCoinsCollected.SafeCall(this);
        }

        if (PlayerGameplayData.CollectedCoins <= StaticData.Race.NumberOfCoins) {
            AudioManager.PlaySoundOnController("sfx_ui_getcoin", UserId);
        }
    }

    /// <summary>
    /// Collection is ignored once the car is inactive or finished, and Collect is run through
    /// EventProxy on the main thread.
    /// </summary>
    public void CollidedCollectible(RaceCollectible collectible)
    {
        if (collectible != null && IsActive && !HasFinishedRace) {
            EventProxy.InvokeInMainThread(collectible.Collect);
        }
    }

    /// <summary>
    /// Stores the given clip list itself, not a copy, along with the pitch range and mixer group.
    /// </summary>
    internal void SetMotorData(List<AudioClip> p_list, float p_minMotorPitch, float p_maxMotorPitch, UnityEngine.Audio.AudioMixerGroup p_mixerGroup)
    {
        m_motorSounds = p_list;
        m_minMotorPitch = p_minMotorPitch;
        m_maxMotorPitch = p_maxMotorPitch;
        EngineAudioMixerGroup = p_mixerGroup;
    }

    public override void SetBrakeLightOn(bool brakeLightOn)
    {
        View.SetBrakeLightOn(brakeLightOn);
    }

    public void OnBoostCoinCollect(int index, int groupSize)
    {
        Debug.LogFormat("Collect boost coin {0} of {1}", index, groupSize);
    }

    /// <summary>
    /// Jump state used only by HandleJumpForce.
    /// </summary>
    private bool m_isJumping;
    private float m_verticalOffset;
    private float m_verticalSpeed;
    /// <summary>
    /// A jump starts when the slope rises by more than 1.46 between calls; for example, going from
    /// 0 to 2 gives a difference of -2.
    /// </summary>
    private float m_jumpThreshold = -1.46f;
    /// <summary>
    /// Subtracted from the vertical speed once per call, not scaled by frame time, so the arc's
    /// length depends on how often the method runs; a launch speed of 20 reaches zero after about
    /// 27 calls.
    /// </summary>
    private float m_gravity = 0.75f;
    private float m_lastVerticalCurvature;

    private void HandleJumpForce()
    {
        if (!m_isJumping) {
            float newSlope = m_curvePosition.GetCurrentSlope();
            float deltaSlope = m_lastVerticalCurvature - newSlope;
            
            Debug.Log(string.Format("Difference: {0} Jump threshold: {1}", deltaSlope, m_jumpThreshold));
            
            if (Mathf.Abs(deltaSlope) > 0f && deltaSlope < m_jumpThreshold) {
              m_verticalSpeed = 20f;
              m_verticalOffset += m_verticalSpeed * TimeManager.deltaTime;
              PlayerView.SetVerticalOffset(m_verticalOffset);
              m_isJumping = true;
            }
        } else {
            m_verticalSpeed -= m_gravity;
            m_verticalOffset += m_verticalSpeed * TimeManager.deltaTime;
            
            Debug.Log(String.Format("Jumping! Speed: {0} Offset: {1}", m_verticalSpeed, m_verticalOffset));

            // Landing clamps the offset to the ground and clears the speed, allowing a new jump.
            if (m_verticalOffset <= 0) {
               m_verticalOffset = 0;
               m_verticalSpeed = 0f;
               m_isJumping = false;
            }

			PlayerView.SetVerticalOffset(m_verticalOffset);
        }
		
		// Updated on every call, in the air too, so the next jump compares against the most recent
		// slope.
		m_lastVerticalCurvature = m_curvePosition.GetCurrentSlope();
    }

	public int GetPlayerId() {
        return PlayerId;
    }
}
