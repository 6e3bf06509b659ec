/*
 * Each frame this driver measures nearby cars along the track, chooses a target car, and runs a
 * four-state machine (hovering, overtaking, blocking the player, blocking a lane) that sets the
 * controlling EnemyCar's desired lateral offset. Update refreshes the closest-car fields first,
 * and GetTargetCar and every state check then read them, so that call has to stay first.
 * SetController and SetData must run before the first Update, because all tuning comes from
 * EnemyDriverData. Separately it picks a rubber-banding target player and builds a speed
 * multiplier from lap count, distance to the target car and turning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyDriver : MonoBehaviour {
	private LayerMask m_collisionMask {
		get {
			return 512;
		}
	}

	public enum ERubberbandState {
		Inactive,
		Forward,
		Backward
	}
	public enum EDriverState {
		Hovering,
		Overtaking,
		BlockingPlayer,
		BlockingLane
	}

	private ERubberbandState m_rubberbandState;
	private EDriverState m_driverState;

	/// <summary>
	/// This is the state last set by GetSpeedMultiplier. It stays Inactive from Awake unless
	/// ActivateTrackBalance is on.
	/// </summary>
	public ERubberbandState TrackBalanceState {
		get {
			return this.m_rubberbandState;
		}
	}

	public EDriverState CurrentState {
		get {
			return m_driverState;
		}
		// OnStateChange runs only when the value actually changes, so Update can assign the same
		// state every frame without side effects.
		private set {
			EDriverState oldState = m_driverState;
			m_driverState = value;
			if (m_driverState != oldState) {
				OnStateChange(m_driverState, oldState);
			}
		}
	}

	private EnemyCar m_controller;

	/// <summary>
	/// Holds +1 or -1 (Mathf.Sign gives 1 for zero) and sets which end RecalculateHoverTimer starts
	/// scanning the hover curve from.
	/// </summary>
	private float m_hoverCalcSign;
	private float m_hoverTimer;

	private float m_passingFactor;

	private bool m_isAvoidingCollision;

	private int m_blockedLaneCounter;
	private float m_lastBlockTime;

	private float m_nitroTimer;
	private bool m_goingRight;
	//--------------------------------------------------------
	private EnemyDriverData m_data;
	private EnemyCarManager m_manager;
	//--------------------------------------------------------
	public RubberBandingManager RubberBanding { get; private set; }
	//--------------------------------------------------------
	private float m_sensorTimer;
	//--------------------------------------------------------
	private int _currentPosition;
	private int _collisionCount;
	public BaseCar TargetCar;
	public PlayerCar RubberBandingTarget;
	private PlayerCar _nextPlayerForward;
	private BaseCar _closestCar;
	private float _closestDistance = Mathf.Infinity;
	private BaseCar _closestBehind;
	private float _closestDistanceFront = Mathf.Infinity;
	private BaseCar _closestFront;
	private float _closestDistanceBehind = Mathf.Infinity;
	private BaseCar _closestPlayerFront;
	private float _closestPlayerFrontDistance;
	private float _distanceToTarget;
	private float _distanceToTargetAbs;
	private float _targetDistanceToThis;

	#region CarBehaviours
	private void Awake() {
		m_hoverTimer					= UnityEngine.Random.value;//choose a random point along the track
		m_hoverCalcSign					= Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
		m_rubberbandState				= ERubberbandState.Inactive;
		// m_driverState already defaults to Hovering, so this does not call OnStateChange. That
		// matters because RecalculateHoverTimer reads m_controller and TargetCar, which are not
		// assigned yet.
		CurrentState					= EDriverState.Hovering;
		RubberBanding					= GetComponent<RubberBandingManager>();
	}

	public void SetController(EnemyCar p_car) {
		m_controller = p_car;
		m_manager = RRApplication.Instance.EnemyCars;
	}

	public void SetData(EnemyDriverData p_data) {
		m_data = p_data;
	}

	public void Update() {
		UpdateClosestPlayerCar();
		TargetCar = GetTargetCar();

		// Off-screen cars still refresh their target but keep their state and skip nitro and
		// steering.
		if (!m_controller.IsInSight) {
			return;
		}

		if (ShouldNitro()) {
			Nitro();
		}

		// Adjust actual offset towards our wanted lane position
		switch (m_driverState) {
		case EDriverState.Hovering:
			Hover();
			break;
		case EDriverState.Overtaking:
			Passing();

			if (m_data.DeaccelerateWhenNearPlayer) {
				PlayerCollisionAvoidance();
			}
		
			break;
		case EDriverState.BlockingPlayer:
			PlayerBlock();
			break;
		case EDriverState.BlockingLane:
			// The block timer only advances while in BlockingLane, so TimeBetweenLaneBlocks counts
			// time spent in that state.
			m_lastBlockTime += TimeManager.deltaTime;
			BlockLane();
			break;
		}

		if (CurrentState != EDriverState.Overtaking) {
			// JustCollided counts collisions, and the count only accumulates during an overtake.
			_collisionCount = 0;
		}

		// Update State Machine
		bool isPassing = ShouldAvoidCollisionWhenPassing();
		bool shouldOvertake = ShouldOvertake();
		if (isPassing && shouldOvertake) {
			CurrentState = EDriverState.Overtaking;
		}
		else if (ShouldBlockLane() && TargetCar.IsPlayer) {
			CurrentState = EDriverState.BlockingLane;
		}
		else if (ShouldBlockPlayer() && TargetCar.IsPlayer) {
			CurrentState = EDriverState.BlockingPlayer;
		}
		else {
			CurrentState = EDriverState.Hovering;
		}
	}

	public void CreateRubberBanding() {
		// Reuses an existing RubberBandingManager so the object never gets a second one.
		if (gameObject.GetComponent<RubberBandingManager>() != null) {
			RubberBanding = gameObject.GetComponent<RubberBandingManager>();
		}
		else {
			RubberBanding = gameObject.AddComponent<RubberBandingManager>();
		}
	}

	#endregion
	#region RubberBanding

	/// <summary>
	/// The scan reruns only when this car's race position differs from the last scanned one
	/// (_currentPosition starts at 0). Example: this car is 5th and players are listed as 2, 7, 4.
	/// The 2 starts as candidate, 7 is behind and ignored, and 4 is ahead and greater than 2, so
	/// the nearest player ahead, 4, wins.
	/// </summary>
	private void UpdatePlayerReferences() {
		if (_currentPosition != m_controller.RacePosition) {
			PlayerCar closestPlayerCar = null;
			for (int i = 0; i < RRApplication.Instance.Game.PlayerCars.Count; i++) {
				PlayerCar playerCar = RRApplication.Instance.Game.PlayerCars[i];
				// The first player in the list is the starting candidate, and any player ahead
				// replaces it if it is behind this car. When no player is ahead, the first player in
				// the list becomes the target.
				if (closestPlayerCar == null) {
					closestPlayerCar = playerCar;
					continue;
				}
				if (playerCar.RacePosition < m_controller.RacePosition) {
					if (playerCar.RacePosition > closestPlayerCar.RacePosition
					    || closestPlayerCar.RacePosition > m_controller.RacePosition) {
						closestPlayerCar = playerCar;
					}
				}
			}
			_nextPlayerForward = closestPlayerCar;
			_currentPosition = m_controller.RacePosition;
		}
	}

	/// <summary>
	/// Returns true when the target came from a dev setting or because this car is behind the worst
	/// player or ahead of the best one. Returns false when it falls back to the nearest player
	/// ahead.
	/// </summary>
	public bool UpdateRubberBandingTargetPlayer() {
		UpdatePlayerReferences();
		#region DevConfigurations
		if (RRApplication.Instance.Configuration.EnemiesTargetNextPlayer) {
			return EnemiesTargetNextPlayer();
		}

		if (OverrideTargetByPosition()) {
			return true;
		}
		#endregion
		// A larger RacePosition means further back.
		if (m_controller.RacePosition > Branevia.HorizonChase.Data.StaticData.CurrentRaceData.WorstPlayer.RacePosition) {
			RubberBandingTarget = Branevia.HorizonChase.Data.StaticData.CurrentRaceData.WorstPlayer;
			return true;
		}
		if (m_controller.RacePosition < Branevia.HorizonChase.Data.StaticData.CurrentRaceData.BestPlayer.RacePosition) {
			RubberBandingTarget = Branevia.HorizonChase.Data.StaticData.CurrentRaceData.BestPlayer;
			return true;
		}
		// Target Player ahead ourselves
		RubberBandingTarget = _nextPlayerForward;
		return false;
	}

	/// <summary>
	/// The first listed player is kept unless a later player, behind this car, has a smaller race
	/// position than the current candidate.
	/// </summary>
	private bool EnemiesTargetNextPlayer() {
		if (RRApplication.Instance.Configuration.EnemiesTargetNextPlayer) {
			PlayerCar closestPlayerCar = null;
			foreach (PlayerCar player in RRApplication.Instance.Game.PlayerCars) {
				if (closestPlayerCar == null) {
					closestPlayerCar = player;
					continue;
				}
				if (player.RacePosition > m_controller.RacePosition) {
					if (player.RacePosition < closestPlayerCar.RacePosition) {
						closestPlayerCar = player;
					}
				}
			}
			RubberBandingTarget = closestPlayerCar;
			return true;
		}
		return false;
	}

	private bool OverrideTargetByPosition() {
		int num = RRApplication.Instance.Configuration.OverrideTargetbyPosition;
		// Value 1 selects the best player and 4 the worst. Values 2 and 3 select that rank from
		// the players sorted by race position, if there are enough players. Any other value
		// returns false so normal selection runs.
		switch (num) {
		case 1:
			RubberBandingTarget = Branevia.HorizonChase.Data.StaticData.CurrentRaceData.BestPlayer;
			return true;
		case 4:
			RubberBandingTarget = Branevia.HorizonChase.Data.StaticData.CurrentRaceData.WorstPlayer;
			return true;
		case 2:
		case 3:
			// 2 - 2nd best , 3 - 3rd best
			if (RRApplication.Instance.Game.PlayerCars.Count >= num) {
				RubberBandingTarget = RRApplication.Instance.Game.PlayerCars.OrderBy(p => p.RacePosition).ToList()[num - 1];
				return true;
			}
			break;
		}
		return false;
	}

	#endregion

	/// <summary>
	/// Scans every car when AvoidCollisionWhenPassing is set, otherwise only player cars.
	/// GetDistanceToCar gives a signed distance, and zero or positive counts as in front. The list
	/// must not be empty. _closestCar stays the first entry only if no other car is found.
	/// </summary>
	private BaseCar UpdateClosestPlayerCar() {
		List<BaseCar> trackingcars	= m_data.AvoidCollisionWhenPassing ? RRApplication.Instance.Game.AllCars : RRApplication.Instance.Game.PlayerBaseCars;
		
		// player race position
		_closestCar					= trackingcars[0];

		_closestDistance			= Mathf.Infinity;
		_closestDistanceFront		= Mathf.Infinity;
		_closestDistanceBehind		= Mathf.Infinity;
		_closestFront				= null;
		_closestBehind				= null;
		_closestPlayerFront			= null;
		_closestPlayerFrontDistance	= Mathf.Infinity;

		for (int i = 0; i != trackingcars.Count; ++i) {

			if (ReferenceEquals(trackingcars[i], m_controller)) {
				continue;
			}

			//Distance Position r^2 - r^1
			float posDist			= m_controller.Evaluator.GetDistanceToCar(trackingcars[i].Evaluator);
			
			//default
			if (Math.Abs(posDist) < Math.Abs(_closestDistance)) {
				_closestDistance	= posDist;
				_closestCar			= trackingcars[i];
			}

			if (posDist >= 0) {
				if (Math.Abs(posDist) < Math.Abs(_closestDistanceFront)) {
					_closestDistanceFront = posDist;
					_closestFront = trackingcars[i];
				}
			}
			else if (Math.Abs(posDist) < Math.Abs(_closestDistanceBehind)) {
				_closestDistanceBehind = posDist;
				_closestBehind = trackingcars[i];
			}

			if (trackingcars[i].IsPlayer) {
				// _closestPlayerFront is reset every frame, so it holds the nearest player seen
				// in this call, in front or behind.
				if (_closestPlayerFront == null || Math.Abs(posDist) < Math.Abs(_closestPlayerFrontDistance)) {
					_closestPlayerFrontDistance = posDist;
					_closestPlayerFront = trackingcars[i];
				}
			}
		}

		_distanceToTarget = _closestDistance;
		_distanceToTargetAbs = Mathf.Abs(_distanceToTarget);
		// The negated distance, which is positive when the closest car is behind. Nitro and
		// BlockLane compare it against their ranges.
		_targetDistanceToThis = _distanceToTarget * -1f;

		// return race position
		return _closestCar;
	}

	private BaseCar GetTargetCar() {
		BaseCar targetCar;
		// An unset front or behind distance stays Infinity, so its range test fails and the next
		// option is tried.
		if (m_data.AvoidCollisionWhenPassing
		    && (Mathf.Abs(_closestPlayerFrontDistance) < m_data.detectPlayerFrontMaxRange)) {
			targetCar = _closestPlayerFront;
		}
		else if (Mathf.Abs(_closestDistanceFront) < m_data.detectFrontMaxRange) {
			targetCar = _closestFront;
		}
		else if (Mathf.Abs(_closestDistanceBehind) < m_data.detectBehindMaxRange) {
			targetCar = _closestBehind;
		}
		else {
			targetCar = _closestCar;
		}
		return targetCar;
	}
	#region Nitro
	private void Nitro() {
		// The timer only grows while Nitro is called, meaning while in sight with nitro uses left.
		m_nitroTimer += TimeManager.deltaTime;
		if (m_nitroTimer > m_data.TimeBeforeFirstNitro) {
			float distance = _targetDistanceToThis;
			if (distance > m_data.DistanceToNitro.x && distance < m_data.DistanceToNitro.y) {
				// Boosts only when no car in front shares this lane.
				if (_closestFront == null
				    || !IsCarOnMyLane(m_controller, _closestFront)) {
					m_controller.DoNitro();
				}
			}
		}
	}

	private bool ShouldNitro() {
		return m_controller.PropertyManager.RemainingNitroUses > 0;
	}

	/// <summary>
	/// Two cars share a lane when their lateral gap is under the target's view width. Example:
	/// offsets 1.0 and 1.5 with width 0.8 give a gap of 0.5, which is the same lane.
	/// </summary>
	private bool IsCarOnMyLane(EnemyCar m_car, BaseCar targetCar) {
		float dist = Mathf.Abs(m_car.LateralOffset - targetCar.LateralOffset);
		return dist < targetCar.View.Width;
	}
	#endregion

	#region DriverBehaviours
	private bool ShouldBlockLane() {
		return m_blockedLaneCounter < m_data.NumberOfLaneBlocks;
	}

	private bool ShouldBlockPlayer() {
		return m_data.TryToBlockPlayer && (_distanceToTargetAbs > m_data.BlockWithinDistance.x && _distanceToTargetAbs < m_data.BlockWithinDistance.y);
	}

	private void PlayerBlock() {
		m_controller.SetDesiredOffset(TargetCar.LateralOffset, m_data.FactorWhenBlocking);
	}

	/// <summary>
	/// Once enough time has passed and the target is behind within range, this steers onto the
	/// target's offset, counts the block and restarts the timer. Three seconds later it re-syncs
	/// the hover timer to wherever the car ended up.
	/// </summary>
	private void BlockLane() {
		if (m_lastBlockTime > m_data.TimeBetweenLaneBlocks) {
			float distance = _targetDistanceToThis;
			if (distance > m_data.DistanceToBlockLane.x && distance < m_data.DistanceToBlockLane.y) {
				m_controller.SetDesiredOffset(TargetCar.LateralOffset, m_data.LaneBlockFactor);
				BlockHover(3f);
				m_lastBlockTime = 0;
				m_blockedLaneCounter++;
			}
		}
	}

	private void BlockHover(float p_time) {
		StartCoroutine(BlockHoverRoutine(p_time));
	}

	private IEnumerator BlockHoverRoutine(float p_time) {
		yield return new WaitForSeconds(p_time);
		RecalculateHoverTimer();
	}

	/// <summary>
	/// A non-player car in front always makes this true. Otherwise the target must be slower than a
	/// fraction of its top speed. Example: factor 0.8 and a max of 200 KPH means under 160 KPH.
	/// </summary>
	private bool ShouldAvoidCollisionWhenPassing() {
		if (!m_data.AvoidCollisionWhenPassing && !TargetCar.IsPlayer) {
			return false;
		}
		//Hover another enemy if detects one on its lane
		if (_closestFront != null && !(_closestFront is PlayerCar)) {
			return true;
		}
		return TargetCar.CurrentSpeedKPH < m_data.PlayerMaxSpeedFactorToAlwaysPass * TargetCar.MaxSpeedKPH;
	}

	public void JustCollided() {
		_collisionCount++;
	}

	private bool ShouldOvertake() {
		// The passing factor is reset on every check, before any early return.
		m_passingFactor = m_data.FactorWhenPassing;

		if (_closestFront == null) {
			return false;
		}
		
		// Tests the overall closest car's distance, not _closestFront's.
		bool isInRange = _distanceToTarget > m_data.DistanceOffsetToTryAndPass.x
		                 && _distanceToTarget < m_data.DistanceOffsetToTryAndPass.y;
		return isInRange;
	}

	/// <summary>
	/// If the car to pass is laterally closer than its width plus the margin, the offset shifts by
	/// a fixed amount toward the positive side when that car is at or left of zero, and toward the
	/// negative side otherwise. Example: current 0.2, car at -0.1 with width 1 gives 0.3 &lt; 1.1,
	/// so the result is 2.6432.
	/// </summary>
	public static float GetOffsetForPassing(float currentOffset, BaseCar carToPass, float desiredMargin = 0.1f) {
		if (carToPass == null) {
			return currentOffset;
		}

		float dist = Mathf.Abs(currentOffset - carToPass.LateralOffset);
		float overtakeOffset = currentOffset;

		if (dist < carToPass.GetCarWidth() + desiredMargin) {
			if (carToPass.LateralOffset <= 0) {
				overtakeOffset += 2.4432f;
			}
			else {
				overtakeOffset -= 2.4432f;
			}
		}
		return overtakeOffset;
	}

	private void Passing() {
		float overtakeOffset = GetOffsetForPassing(m_controller.LateralOffset, _closestFront);

		// The controller is only told to move when the offset really changed.
		if (Math.Abs(overtakeOffset - m_controller.LateralOffset) > 0.0001f) {
			m_controller.SetDesiredOffset(overtakeOffset, m_passingFactor);
		}
	}

	private void PlayerCollisionAvoidance() {
		if (TargetCar.IsPlayer
		    && _distanceToTarget > m_data.PlayerOffsetToDeaccelerate.x
		    && _distanceToTarget < m_data.PlayerOffsetToDeaccelerate.y) {
			// The slowdown is applied once per entry into the distance window, and
			// m_isAvoidingCollision is cleared on leaving it. This uses the manager's lane test,
			// not the local one.
			if (_closestFront != null && m_manager.IsCarOnMyLane(m_controller, _closestFront) && !m_isAvoidingCollision) {
				m_isAvoidingCollision = true;
				RecalculateHoverTimer();
				m_controller.ApplySpeedBoost(TargetCar.CurrentSpeedKPH * m_data.DeaccelerationFactor, true);
			}
		}
		else {
			if (m_isAvoidingCollision) {
				m_isAvoidingCollision = false;
			}
		}
	}
	#endregion

	#region Hovering
	/// <summary>
	/// Steps along the hover curve in 0.05 increments from the end chosen by m_hoverCalcSign. It
	/// stops at the first pair of consecutive curve offsets that bracket the car's current offset,
	/// so hovering resumes without a jump. If no pair brackets the offset, the timer is left
	/// unchanged.
	/// </summary>
	public void RecalculateHoverTimer() {
		float t = m_controller.Evaluator.CurrentPercent;
		
		float trackWidth = TargetCar.Track.GetTrackWidthForPercentage(t);
		Vector2 boundsX = TargetCar.Track.GetCurbBoundsAtPercentage(t);
		float boundOffset, timerStart;
		float step = 0.05f;
		
		if(m_hoverCalcSign > 0) {		
			boundOffset = CalculateHoverOffset(0, trackWidth, boundsX.x);
			timerStart = step;
		} else {
			boundOffset = CalculateHoverOffset(1, trackWidth, boundsX.x);
			timerStart = 1 - step;
		}
		
		for(float c = timerStart; c < 1 && c > 0; c += step * m_hoverCalcSign) {
			float curveOffset = CalculateHoverOffset(c, trackWidth, boundsX.x);
			
			if(boundOffset <= m_controller.LateralOffset && m_controller.LateralOffset <= curveOffset) {
				m_hoverTimer = c;
				break;
			}
			boundOffset = curveOffset;
		}
	}

	/// <summary>
	/// On the first CalculateHoverOffset call, the hover timer is seeded from the car's current
	/// position across the track.
	/// </summary>
	private bool _hoverIsFirstFrame = true;
	
	private void Hover() {
		// The timer grows without wrapping, and the hover curve's own evaluation decides what
		// happens past 1.
		m_hoverTimer += TimeManager.deltaTime * m_data.HoverSpeed * m_data.FactorWhenHovering;
		
		float t = m_controller.Evaluator.CurrentPercent;
		
		float trackWidth = TargetCar.Track.GetTrackWidthForPercentage(t);
		Vector2 boundsX = TargetCar.Track.GetCurbBoundsAtPercentage(t);
		float newDesiredOffset = CalculateHoverOffset(m_hoverTimer, trackWidth, boundsX.x);
		
		m_controller.SetDesiredOffset(newDesiredOffset, 1);
	}

	private float CalculateHoverOffset(float p_timer, float p_trackWidth, float p_rightBound) {
		if (_hoverIsFirstFrame) {
			// Maps the view offset into 0..1 across the track width. Example: width 10 and offset
			// 2.5 give InverseLerp(-5, 5, 2.5) = 0.75.
			float startTimer = Mathf.InverseLerp(p_trackWidth * -0.5f, p_trackWidth * 0.5f, m_controller.View.LateralOffset);
			if (startTimer <= m_data.HoverCurve.Evaluate(0) || startTimer >= m_data.HoverCurve.Evaluate(0.5f)) {
				m_hoverTimer = startTimer;
			}
			_hoverIsFirstFrame = false;
		}
		float carWidth = m_controller.GetCarWidth();
		float curveOffset = m_data.HoverCurve.Evaluate(p_timer);
		// Scales the curve value across the usable width, then shifts by the curb bound and half a
		// car. Example: curve 0.5, track 10, car 2, bound 5 gives 0.5*8 - 5 + 1 = 0.
		return ( curveOffset * (p_trackWidth - carWidth) ) - p_rightBound + ( carWidth * 0.5f );
	}
	#endregion

	#region XUnused

	private float GetRandomOffset() {
		return UnityEngine.Random.Range(-2, 2) * TrackManager.OFFSET_PER_LANE;
	}

	#endregion

	/// <summary>
	/// Starts at 1. Example: with lap factor 0.05 on lap 3 and BalancedLapCount 5, buff is 1 +
	/// 0.05*2 = 1.1. Forward track balance with factor 0.2 then gives 1.1*1.2 = 1.32, and turning
	/// multiplies the result again.
	/// </summary>
	internal float GetSpeedMultiplier() {
		float buff = 1;

		if (m_data.ActivateLapBalance) {
			buff += m_data.LapBalanceBuffFactor * Mathf.Clamp(m_controller.Evaluator.CurrentLap - 1, 0, m_data.BalancedLapCount);
		}

		if (m_data.ActivateTrackBalance) {
			// Uses the TargetCar chosen in the last Update.
			float playerTravel = TargetCar.CurrentTravelled;
			float enemyTravel = m_controller.CurrentTravelled;

			float distanceToTarget = playerTravel - enemyTravel;

			if (distanceToTarget > m_data.TrackBalanceDistance && m_rubberbandState != ERubberbandState.Forward) {
				this.m_rubberbandState = ERubberbandState.Forward;
			}
			else if (distanceToTarget < -m_data.TrackBalanceDistance && m_rubberbandState != ERubberbandState.Backward) {
				this.m_rubberbandState = ERubberbandState.Backward;
			}
			else {
				this.m_rubberbandState = ERubberbandState.Inactive;
			}
		}

		switch (this.m_rubberbandState) {
		case ERubberbandState.Forward:
			buff += (buff * m_data.TrackBalanceBuffFactor);
			break;
		case ERubberbandState.Backward:
			buff -= (buff * m_data.TrackBalanceBuffFactor);
			break;
		case ERubberbandState.Inactive:
		default:
			break;
		}

		if (m_controller.IsTurning) {
			buff *= RRApplication.Instance.Configuration.EnemyTurningSpeedFactor;
		}
		return buff;
	}

	/// <summary>
	/// Only entering Hovering acts: it re-syncs the hover timer to the current offset so the hover
	/// curve picks up where the car is.
	/// </summary>
	void OnStateChange(EDriverState p_newState, EDriverState p_oldState) {
		switch (p_oldState) {
		case EDriverState.Hovering:
			break;
		case EDriverState.Overtaking:
			break;
		case EDriverState.BlockingPlayer:
			break;
		case EDriverState.BlockingLane:
			break;
		default:
			break;
		}

		switch (p_newState) {
		case EDriverState.Hovering:
			RecalculateHoverTimer();
			break;
		case EDriverState.Overtaking:
			break;
		case EDriverState.BlockingPlayer:
			break;
		case EDriverState.BlockingLane:
			break;
		default:
			break;
		}
	}
}
