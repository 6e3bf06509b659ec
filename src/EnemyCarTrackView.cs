/*
 * Positions and animates one opponent car on the track, and decides when it is hidden, parked and
 * shown again. Setup runs through the controller, InitializeModel and CreateDriver;
 * ActivateCollisionsAfterDelay then wires collision events and enables the driver after a random
 * delay. Track visibility changes arrive through Appeared and Vanished, are queued, and are
 * applied in MainLateUpdate along with any deferred actions. While the car is in sight, the job
 * worker calls CalculatePosition, which places the car from the offset set by SetPositionInfo and
 * combines yaw, roll, pitch and smoothed track rotations. Collision callbacks and impacts reach
 * the EnemyCar controller only from the master view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using Branevia.Patterns.Array;
using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;
using UnityEngine.Jobs;

[SelectionBase]
public class EnemyCarTrackView : TrackObjectPositioner, IEnemyCarTrackView, INonPlayerCarTrackView, ICarTrackView
{
	[SerializeField]
	private TurnRotationData m_turningRotationData;

	[SerializeField]
	private TurnRotationData m_bankingRotationData;

	[SerializeField]
	public TurnRotationData m_pitchRotationData;

	[SerializeField]
	private float m_xAngleMultiplier;

	private Transform m_model;

	private Transform m_modelInstanceTransform;

	private Collider m_collider;

	private EnemyDriver m_driver;

	private GameObject m_brakeLightGO;

	private bool m_shouldUpdate;

	/// <summary>
	/// Overwritten in InitModelCollisions with a random value from the configured
	/// EnemyActivationDelay range; ActivateCollisionsAfterDelay waits this many seconds.
	/// </summary>
	private float m_collisionActivationDelay = 2f;

	/// <summary>
	/// Set by ExecuteAppeared and cleared by CalculatePosition once _delayAllowLerp, which starts
	/// at 0.5 seconds, drops below zero.
	/// </summary>
	private bool _justAppeared;

	private float _delayAllowLerp;

	private NitroAnimationController m_nitroAnimation;

	private TurnRotationHelper m_yawRotationHelper;

	private TurnRotationHelper m_rollRotationHelper;

	private TurnRotationHelper m_pitchRotationHelper;

	private bool _isMasterView;

	private EnemyCar m_controller;

	/// <summary>
	/// Track notifications are queued here by Vanished and Appeared and only applied in
	/// MainLateUpdate, which then clears both queues.
	/// </summary>
	private readonly HighSpeedArray<TrackManager> _tracksVanished = new HighSpeedArray<TrackManager>(4);

	private readonly HighSpeedArray<TrackManager> _tracksAppeared = new HighSpeedArray<TrackManager>(4);

	/// <summary>
	/// Deferred callbacks queued by StoreActionForLateUpdate; each runs once in the next
	/// MainLateUpdate.
	/// </summary>
	private readonly IList<Action> _actionsForLateUpdate = new List<Action>();

	public ICarAnimationController AnimController { get; private set; }

	public CarCollidable ModelCollidable { get; private set; }

	public TireBoundsListener TireListener { get; private set; }

	public Vector3 LastFramePosition { get; private set; }

	public Bounds LastFrameBounds { get; private set; }

	public float DistanceToPlayer { get; private set; }

	public WheelSpinner Wheels { get; private set; }

	public Transform CarTransform => m_transform;

	public float LateralOffset
	{
		get
		{
			return Controller.LateralOffset;
		}
		set
		{
			Controller.ForceLateralOffset(value);
		}
	}

	public EnemyDriver Driver => m_driver;

	public Vector3 Position => m_transform.position;

	public bool IsInSight => m_shouldUpdate;

	public float Length { get; private set; }

	public float Width { get; private set; }

	public Bounds Bounds { get; private set; }

	public Transform ModelTransform => m_modelInstanceTransform;

	public bool Visible { get; set; }

	public string CarName { get; private set; }

	public string CarModelId { get; private set; }

	public bool IsMasterView
	{
		// Setting this to true while a driver exists retargets it to the player car. SetDriver and
		// CreateDriver do the same, so the driver and this flag can be set in either order.
		get
		{
			return _isMasterView;
		}
		set
		{
			_isMasterView = value;
			if (_isMasterView && m_driver != null)
			{
				m_driver.TargetCar = Track.PlayerCar;
			}
		}
	}

	public BaseCar Controller
	{
		get
		{
			return m_controller;
		}
		set
		{
			// Only an EnemyCar is kept; any other BaseCar leaves the field null and logs an error,
			// and most later calls then dereference null.
			m_controller = value as EnemyCar;
			if (m_controller == null)
			{
				Debug.LogError("EnemyCarTrackView received an invalid controller (not an EnemyCar)");
			}
		}
	}

	protected override bool _updateTransformOnLateUpdate => false;

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateableManager.Register(this, EUpdateMode.MainUpdate, default(EUpdateOrder), 0);
	}

	private void Start()
	{
		_isRetroModeEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
	}

	/// <summary>
	/// Needs m_controller set first, because the collision detector and a newly added WheelSpinner
	/// are initialised with it. It also needs a TireBoundsListener already on this object, since
	/// that component is looked up and never added. The rotation helpers are created last, and
	/// CalculatePosition depends on them.
	/// </summary>
	public void InitializeModel(GameObject p_modelPrefab)
	{
		m_model = base.transform.Find("model");
		if (m_model.childCount > 0)
		{
			// Only the first existing child is destroyed, and Destroy takes effect at the end of
			// the frame, so the old model still exists while the new one is parented.
			UnityEngine.Object.Destroy(m_model.GetChild(0).gameObject);
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(p_modelPrefab);
		// Mirror mode flips the model's root on X; the else branch resets the scale so a reused
		// prefab never keeps a flip from earlier.
		if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode))
		{
			gameObject.transform.Find("root").localScale = new Vector3(-1f, 1f, 1f);
		}
		else
		{
			gameObject.transform.Find("root").localScale = new Vector3(1f, 1f, 1f);
		}
		TransformUtils.SetParent(gameObject.transform, m_model);
		CarModelId = p_modelPrefab.name;
		m_modelInstanceTransform = gameObject.transform;
		Track.Environment.OverrideShadowMaterials(base.gameObject);
		AnimController = gameObject.AddComponent<CarAnimationController>();
		Transform transform = gameObject.transform.Find("root/sub_root/brake_lights");
		if (transform != null)
		{
			m_brakeLightGO = transform.gameObject;
		}
		m_nitroAnimation = new NitroAnimationController();
		m_nitroAnimation.InitNitroAnimation(gameObject.transform, true);
		InitModelCollisions(gameObject.transform);
		TireListener = base.gameObject.GetComponent<TireBoundsListener>();
		TireListener.Initialize();
		Wheels = GetComponent<WheelSpinner>();
		// An existing WheelSpinner is reused as is; Initialize runs only on a spinner added here.
		if (Wheels == null)
		{
			Wheels = base.gameObject.AddComponent<WheelSpinner>();
			Wheels.Initialize(gameObject.transform, m_controller);
		}
		if (RRApplication.Instance.Configuration.ShowEnemyDebug)
		{
			GameObject debugInfo = UnityEngine.Object.Instantiate(RRApplication.Instance.Resources.EnemyDebugInfoPrefab);
			// Assigning transform.parent keeps the world position, so the prefab's own local
			// position is saved and restored after reparenting.
			Vector3 localPosition = debugInfo.transform.localPosition;
			debugInfo.transform.parent = base.transform;
			debugInfo.transform.localPosition = localPosition;
		}
		m_yawRotationHelper = new TurnRotationHelper(m_turningRotationData);
		m_rollRotationHelper = new TurnRotationHelper(m_bankingRotationData);
		m_pitchRotationHelper = new TurnRotationHelper(m_pitchRotationData);
	}

	private void InitModelCollisions(Transform p_model)
	{
		m_collider = p_model.GetComponentInChildren<Collider>();
		ModelCollidable = p_model.GetComponent<CarCollidable>();
		ModelCollidable.Initialize(this);
		CarName = ModelCollidable.name;
		CollisionDetector collisionDetector = m_collider.gameObject.GetComponent<CollisionDetector>();
		if (collisionDetector == null)
		{
			collisionDetector = m_collider.gameObject.AddComponent<CollisionDetector>();
		}
		// Random.Range with floats can return either bound; for a range of (1, 3) the collision
		// delay falls anywhere from 1 to 3 seconds.
		Vector2 enemyActivationDelay = RRApplication.Instance.Configuration.EnemyActivationDelay;
		collisionDetector.Init(m_controller);
		m_collisionActivationDelay = UnityEngine.Random.Range(enemyActivationDelay.x, enemyActivationDelay.y);
		// Length, Width and Bounds come from the collider's world-space bounds at this moment, so
		// they reflect the model's scale and rotation at setup.
		Length = m_collider.bounds.size.z;
		Width = m_collider.bounds.size.x;
		Bounds = m_collider.bounds;
	}

	/// <summary>
	/// Subscribes the trigger handlers on both the model collider and the controller's spline
	/// detector. The coroutine then switches on the driver, which CreateDriver left disabled, and
	/// steering. Each call adds the handlers again.
	/// </summary>
	public void ActivateCollisionsAfterDelay()
	{
		CollisionDetector collisionDetector = m_collider.gameObject.GetComponent<CollisionDetector>();
		collisionDetector.onTriggerEnter += InternalOnTriggerEnter;
		Controller.SplineCollisionDetector.onTriggerEnter += InternalOnTriggerEnter;
		Controller.SplineCollisionDetector.onTriggerStay += InternalOnTriggerStay;
		Controller.SplineCollisionDetector.onTriggerExit += InternalOnTriggerExit;
		StartCoroutine(ActivateCollisionCoroutine(m_collisionActivationDelay));
	}

	private IEnumerator ActivateCollisionCoroutine(float p_delay)
	{
		yield return new WaitForSeconds(p_delay);
		Driver.enabled = true;
		Driver.RecalculateHoverTimer();
		m_controller.ShouldSteer = true;
	}

	public void JustCollided()
	{
		// Raises the steering factor by one above its last value; for a last factor of 0.5 it
		// becomes 1.5.
		m_controller.SetSteeringFactor(m_controller.LastSteeringFactor + 1f);
	}

	public void SetTurningDirection(float p_direction)
	{
		// The pitch helper is not set here; CalculatePosition drives its direction from the track
		// slope.
		m_yawRotationHelper.TurningDirection = p_direction;
		m_rollRotationHelper.TurningDirection = p_direction;
	}

	public void SetBrakeLightOn(bool p_on)
	{
		// Calls made while the game is paused are ignored, so the brake light keeps its current
		// state.
		if (m_brakeLightGO != null && !TimeManager.isPaused)
		{
			m_brakeLightGO.SetActive(p_on);
		}
	}

	public void SetNitroOn(bool p_on)
	{
		m_nitroAnimation.SetNitroOn(p_on);
	}

	public bool GetNitroOn()
	{
		return m_nitroAnimation.GetNitroOn();
	}

	public void PlayNitroSmoke()
	{
	}

	public void PlayStartBoosting(bool p_on, float duration)
	{
	}

	public void SetController(EnemyCar p_car)
	{
		m_controller = p_car;
	}

	public void SetDriver(EnemyDriver driver)
	{
		m_driver = driver;
		if (IsMasterView)
		{
			m_driver.TargetCar = Track.PlayerCar;
		}
	}

	public void SetColor(int colorIndex)
	{
		CarColorDataList.Instance.ChangePlayerColor(ModelTransform, null, colorIndex);
	}

	/// <summary>
	/// An EnemyDriver already on the object is reused. The driver starts disabled and stays so
	/// until ActivateCollisionCoroutine enables it. m_controller must already be set, and its
	/// PropertyManager must be an EnemyCarPropertyManager, or the assignment below throws.
	/// </summary>
	public void CreateDriver(EnemyCar p_car)
	{
		if (m_driver == null)
		{
			if (base.gameObject.GetComponent<EnemyDriver>() != null)
			{
				m_driver = base.gameObject.GetComponent<EnemyDriver>();
			}
			else
			{
				m_driver = base.gameObject.AddComponent<EnemyDriver>();
			}
		}
		m_driver.SetController(p_car);
		m_driver.SetData(p_car.DriverData);
		m_driver.enabled = false;
		if (IsMasterView)
		{
			m_driver.TargetCar = Track.PlayerCar;
		}
		EnemyCarPropertyManager enemyCarPropertyManager = m_controller.PropertyManager as EnemyCarPropertyManager;
		enemyCarPropertyManager.Driver = m_driver;
		m_driver.CreateRubberBanding();
	}

	public override void MainLateUpdate()
	{
		// Count is read on every pass, so an action queued while this loop runs also runs in this
		// pass before the list is cleared.
		for (int i = 0; i < _actionsForLateUpdate.Count; i++)
		{
			_actionsForLateUpdate[i]();
		}
		if (_actionsForLateUpdate.Count > 0)
		{
			_actionsForLateUpdate.Clear();
		}
		// Vanished tracks are applied before appeared ones, so when both arrive in one frame the
		// car ends up visible and updating.
		for (int j = 0; j < _tracksVanished.Count; j++)
		{
			ExecuteVanished(_tracksVanished[j]);
		}
		for (int k = 0; k < _tracksAppeared.Count; k++)
		{
			ExecuteAppeared(_tracksAppeared[k]);
		}
		_tracksVanished.Clear();
		_tracksAppeared.Clear();
		if (m_shouldUpdate)
		{
			LastFramePosition = _lastPosition;
			// On the first late update after appearing, the transform is moved to (1000, 1000,
			// 1000) once and the flag is cleared.
			if (EnabledThisFrame)
			{
				m_transform.position = new Vector3(1000f, 1000f, 1000f);
				EnabledThisFrame = false;
			}
		}
	}

    public Quaternion LastTrackOrientation { get; private set; }

    /// <summary>
    /// Any exception from the position calculation or the transform write is caught and only logged
    /// through JobsManager.Log.
    /// </summary>
    public override void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
	{
		try
		{
			CalculatePosition(deltaTime);
			JobsManager.Log("EnemyCar.WorkerTransformUpdate position:{0}, rotation:{1}", _positionToSet, _rotationToSet);
			UpdateTransform(transformAccess);
		}
		catch (Exception ex)
		{
			JobsManager.Log("EnemyCar.WorkerTransformUpdate error: {0}", ex);
		}
	}

	/// <summary>
	/// Computes the target position and rotation without writing them to a transform.
	/// </summary>
	public override void WorkerUpdate(float deltaTime)
	{
		CalculatePosition(deltaTime);
	}

	private void CalculatePosition(float deltaTime)
	{
		if (!m_shouldUpdate)
		{
			return;
		}
		if (_justAppeared)
		{
			_delayAllowLerp -= deltaTime;
			if (_delayAllowLerp < 0f)
			{
				_justAppeared = false;
			}
		}
		base.WorkerUpdate(deltaTime);
		// The track orientation is smoothed toward its new value with t = 13 × deltaTime; at 60
		// frames per second that is about 0.22 of the gap per frame, and Quaternion.Lerp clamps t
		// to 1 once deltaTime reaches about 0.077.
		Quaternion localTrackOrientation = GetLocalTrackOrientation(false);
		localTrackOrientation = (LastTrackOrientation = Quaternion.Lerp(LastTrackOrientation, localTrackOrientation, 13f * deltaTime));
		// Slope difference is in degrees; it is converted to radians before the sine.
		float pitchAngle = -Mathf.Sin(m_controller.GetSlopeDifference() * Mathf.Deg2Rad);
		m_pitchRotationHelper.TurningDirection = Mathf.Sin(pitchAngle);
		Quaternion turningRotation = m_yawRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime, false, 4.5f);
		Quaternion rollRotation = m_rollRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime, false, 4.5f);
		Quaternion pitchRotation = m_pitchRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime, false, 4.5f);
		// Lifts the car by the absolute roll quaternion's z component times 1.5, so banking either
		// way raises it by the same amount.
		_positionToSet.y += Mathf.Abs(rollRotation.z * 1.5f);
		// Quaternion multiplication is not commutative, so changing this order changes how the
		// turn, roll and pitch combine with the track rotation.
		_rotationToSet = turningRotation * rollRotation * pitchRotation * localTrackOrientation;
		_setRotation = true;
	}

	protected override void SetPosition(float p_offset, float deltaTime, bool p_shouldLerp = false)
	{
		if (!m_shouldUpdate)
		{
			return;
		}
		// p_offset is a fraction of the track length; for example, 0.25 on a 1000 m track gives a
		// distance of 250 m, which also replaces the looked-up z.
		float distanceInWorld = p_offset * TrackManager.TRACK_LENGTH_IN_METERS;
		Vector3 objectPosition = GetObjectPosition(distanceInWorld);
		objectPosition.z = distanceInWorld;
		objectPosition.x += m_controller.LastLateralOffset;
		if (_isRetroModeEnabled)
		{
			// Retro mode snaps the position down to a coarse grid: z 10.0 becomes 9.0 (10 − 10 mod
			// 1.8), and x 1.0 becomes 0.7; Mathf.Repeat rounds negatives down too, so x −1.0
			// becomes −1.4.
			objectPosition.z -= Mathf.Repeat(objectPosition.z, 1.8f);
			objectPosition.x -= Mathf.Repeat(objectPosition.x, 0.7f);
		}
		_positionToSet = objectPosition;
	}

	public void SetPositionInfo(TrackManager track, float trackStartPercent, float p_playerViewDistance, float p_enemyPositionPercent)
	{
		// The distance between the player's start percentage and the enemy's is divided by the
		// view distance; for example, 0.02 over 0.1 gives 0.2, which UpdateOffset later multiplies
		// by the track length.
		float offset = CurvePosition.LoopDistance(trackStartPercent, p_enemyPositionPercent);
		offset /= p_playerViewDistance;
		m_lastOffset = offset;
		DistanceToPlayer = offset;
	}

	public void SetAngle(Vector3 p_angle)
	{
		// The direction between the two nodes is used as Euler angles, with x scaled by
		// m_xAngleMultiplier and y replaced by the given angle, then approached with a deltaTime
		// lerp.
		Vector3 normalized = (_node2.CurrentPosition - _node1.CurrentPosition).normalized;
		normalized.x *= m_xAngleMultiplier;
		normalized.y = p_angle.y;
		m_transform.localRotation = Quaternion.Lerp(base.transform.localRotation, Quaternion.Euler(normalized), TimeManager.deltaTime);
	}

	protected override void Setup()
	{
		// Seeds the target position with the current one before the base setup runs.
		_positionToSet = base.transform.position;
		base.Setup();
	}

	protected override float UpdateOffset()
	{
		return m_lastOffset * TrackManager.TRACK_LENGTH_IN_METERS;
	}

	public void Vanished(TrackManager track)
	{
		_tracksVanished.Add(track);
	}

	public void Appeared(TrackManager track)
	{
		_tracksAppeared.Add(track);
	}

	public void ExecuteVanished(TrackManager track)
	{
		m_shouldUpdate = false;
		// Parks the hidden car high above the track at x = DebugId × 10 and z = PlayerId × 10.
		m_transform.position = new Vector3(m_controller.DebugId * 10f, 10000f, Track.PlayerId * 10f);
		EnableTires(false);
		ModelCollidable.SetColliderState(false);
		AnimController.Disable();
		Visible = false;
		// If any of the controller's track collidables still has a visible view, the spline
		// detector stays active and the method returns before unregistering this transform from
		// JobsManager.
		for (int i = 0; i < Controller.TrackCollidables.Length; i++)
		{
			if (Controller.TrackCollidables[i].View.Visible)
			{
				Controller.SplineCollisionDetector.Active = true;
				return;
			}
		}
		Controller.SplineCollisionDetector.Active = false;
		JobsManager.UnregisterTransform(this);
	}

	public void ExecuteAppeared(TrackManager track)
	{
		// Re-enables updating and starts the 0.5 second _justAppeared window before registering
		// with JobsManager for worker updates.
		m_shouldUpdate = (_justAppeared = true);
		_delayAllowLerp = 0.5f;
		AnimController.Enable(true);
		EnableTires(true);
		ModelCollidable.SetColliderState(true);
		Visible = true;
		Controller.SplineCollisionDetector.Active = true;
		EnabledThisFrame = true;
		JobsManager.RegisterTransform(this, EUpdateOrder.EnemyCars, Track.PlayerId);
	}

	private void EnableTires(bool p_value)
	{
		TireListener.LeftTireNotifier.enabled = p_value;
		TireListener.RightTireNotifier.enabled = p_value;
		TireListener.enabled = p_value;
		Wheels.enabled = p_value;
	}

	private void InternalOnTriggerExit(Collidable p_other)
	{
		// The trigger handlers and impacts below reach the controller only from the master view,
		// and only after a controller is set.
		if (m_controller != null && IsMasterView)
		{
			m_controller.CollidedExit(p_other);
		}
	}

	private void InternalOnTriggerStay(Collidable p_other)
	{
		if (m_controller != null && IsMasterView)
		{
			m_controller.CollidedStay(p_other);
		}
	}

	private void InternalOnTriggerEnter(Collidable p_other, CollisionHitData.HitSide hitSide)
	{
		if (m_controller != null && IsMasterView)
		{
			m_controller.Collided(p_other, hitSide);
		}
	}

	public void ApplyLateralImpact(float p_force, float p_sign)
	{
		if (m_controller != null && IsMasterView)
		{
			m_controller.ApplyLateralImpact(p_force, p_sign);
		}
	}

	public void ApplyBackwardsImpact(float p_force)
	{
		if (m_controller != null && IsMasterView)
		{
			m_controller.ApplySpeedBoost(p_force, false);
		}
	}

	public void DisableView()
	{
		enabled = false;
	}

	public void SpawnParticle(GameObject particlePrefab, Vector3 relativePosition)
	{
		GameObject gameObject = particlePrefab.Spawn(base.transform, relativePosition);
		gameObject.layer = base.gameObject.layer;
		// Iterating a Transform visits only its direct children, so deeper descendants keep their
		// own layer.
		foreach (Transform item in gameObject.transform)
		{
			item.gameObject.layer = gameObject.layer;
		}
		gameObject.SetActive(value: true);
	}

	public void StoreActionForLateUpdate(Action action)
	{
		_actionsForLateUpdate.Add(action);
	}

	/// <summary>
	/// Unlike Width, this reads the local size of the collider and requires it to be a BoxCollider;
	/// any other collider type makes the cast null.
	/// </summary>
	public float WidthActual => (m_collider as BoxCollider).size.x;

	Quaternion IEnemyCarTrackView.LastLocalTrackOrientation => LastLocalTrackOrientation;

	private const float _magicRollOffset = 1.5f;
	private bool _isRetroModeEnabled;
    private GameObject _boxDebug;

    public void CreateBoxDebug()
    {
    }

    public void UpdateBoxDebug(Vector3 position, Quaternion rotation, Vector3 scale)
    {
    }
}
