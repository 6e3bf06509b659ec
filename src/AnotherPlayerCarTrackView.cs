/*
 * Shows another player's car on a given player's track: it builds the car model, places and
 * rotates it along the track, and switches visibility, colliders and tires as the car leaves or
 * enters sight. Controller must be set before InitializeModel, which reads its PlayerId and
 * CarModel, and SetTrack must run before any position work because it creates the rotation
 * helpers. Vanished, Appeared and StoreActionForLateUpdate only queue work, and MainLateUpdate
 * carries it out. The m_shouldUpdate flag, set by ExecuteAppeared and cleared by ExecuteVanished,
 * gates the update, offset and position methods.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Branevia;
using Branevia.Patterns.Array;
using Branevia.Util;
using UnityEngine.Jobs;
using UnityEngine;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.extras;

public class AnotherPlayerCarTrackView : TrackObjectPositioner, IPlayerCarTrackView
{
	[SerializeField]
	TurnRotationData m_turningRotationData;
	[SerializeField]
	TurnRotationData m_bankingRotationData;
	[SerializeField]
	public TurnRotationData m_pitchRotationData;

	public Transform ModelTransform { get; private set; }
	public Bounds Bounds { get; private set; }

	PlayerCar m_controller;
	Collider m_collider;
	GameObject m_brakeLightGO;
	Transform m_model;

	NitroAnimationController m_nitroAnimation;

	TurnRotationHelper m_yawRotationHelper;
	TurnRotationHelper m_rollRotationHelper;
	TurnRotationHelper m_pitchRotationHelper;

	public Bounds LastFrameBounds { get; private set; }
	public Vector3 LastFramePosition { get; private set; }

	public TireBoundsListener TireListener { get; private set; }
	public WheelSpinner Wheels { get; private set; }
	/// <summary>
	/// Filled by Vanished and Appeared and emptied by MainLateUpdate, so the state changes happen
	/// at a single point in the frame.
	/// </summary>
	readonly HighSpeedArray<TrackManager> _tracksVanished = new HighSpeedArray<TrackManager>(4);
	readonly HighSpeedArray<TrackManager> _tracksAppeared = new HighSpeedArray<TrackManager>(4);
	public Transform CarTransform { get { return transform; } }
	/// <summary>
	/// Holds no value of its own: reading and writing both go to the PlayerCar controller.
	/// </summary>
	public float LateralOffset
	{
		get
		{
			return m_controller.LateralOffset;
		}
		set
		{
			m_controller.ForceLateralOffset(value);
		}
	}
	public float Width
	{
		get;
		private set;
	}
	
	public float Length
	{
		get;
		private set;
	}
	
	public float ModelRotation
	{
		get
		{
			return m_model.localEulerAngles.y;
		}
	}

	public string CarModelId { get; private set;  }
	/// <summary>
	/// Follows m_shouldUpdate, so it turns true in ExecuteAppeared and false in ExecuteVanished,
	/// not when Vanished or Appeared are called.
	/// </summary>
	public bool IsInSight
	{
		get
		{
			return m_shouldUpdate;
		}
	}

	public bool Visible { get; set; }

	bool m_shouldUpdate;

	public string CarName
	{
		get
		{
			return "Another Car";
		}
	}

	public ICarAnimationController AnimController { get; private set; }
	
	public CarCollidable ModelCollidable { get; private set; }

	public BaseCar Controller
	{
		get
		{
			return m_controller;
		}
		set
		{
			// Only a PlayerCar is kept; any other BaseCar leaves m_controller null and logs an
			// error, and every later member that reads the controller depends on it.
			m_controller = value as PlayerCar;
			if (m_controller == null)
			{
				Debug.LogError("PlayerCarTrackView received an invalid controller (not a PlayerCar)");
			}
		}
	}
	
	/// <summary>
	/// Returns false to the base positioner; in this class the transform is written through
	/// WorkerTransformUpdate.
	/// </summary>
	protected override bool _updateTransformOnLateUpdate {
		get {
			return false;
		}
	}

	/// <summary>
	/// Each stored action runs once at the next MainLateUpdate and is then dropped.
	/// </summary>
	readonly IList<Action> _actionsForLateUpdate = new List<Action>();

	protected override void OnEnable()
	{
		base.OnEnable();
	}
	
	void Start()
	{
		// Read once at Start, so SetPosition's grid snapping follows the setting as it was when
		// this view started.
		_isRetroModeEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
	}

	/// <summary>
	/// Needs Controller already set and a child named "model" plus a TireBoundsListener on this
	/// object; calling it again replaces the first child under "model" with a new instance.
	/// </summary>
	public void InitializeModel(GameObject p_modelPrefab)
	{
		this.CarModelId = p_modelPrefab.name;

		m_model = transform.Find("model");
		if (m_model.childCount > 0) { Destroy(m_model.GetChild(0).gameObject); }

		var carGO = Instantiate(p_modelPrefab);

		// Check for Mirror Mode

		if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode))
		{
			// Mirror mode flips the model's "root" on x; the else branch sets the scale back to 1
			// explicitly rather than trusting the prefab.
			carGO.transform.Find("root").localScale = new Vector3(-1f, 1f, 1f);
		}
		else
		{
			carGO.transform.Find("root").localScale = new Vector3(1f, 1f, 1f);
		}

		carGO.transform.parent = m_model;
		carGO.transform.localPosition = RRApplication.Instance.Configuration.CarModelOffset;
		
		ModelTransform = carGO.transform;

		AnimController = carGO.AddComponent<CarAnimationController>();
		ModelCollidable = carGO.GetComponent<CarCollidable>();
		ModelCollidable.Initialize(this);

		m_collider = carGO.GetComponentInChildren<Collider>();

		// Width, Length and Bounds stay at their defaults until this one-second delay has passed
		// and InitModelCollisions runs.
		StartCoroutine(InitModelCollisionsCoroutine(1f));

		TireListener = GetComponent<TireBoundsListener>();
		TireListener.Initialize();

		var car_UI = Instantiate(RRApplication.Instance.Resources.CarUI, transform);

		car_UI.GetComponent<CarUIViewModel>().Initialize(CarUIViewModel.ViewType.AnotherPlayerCar, Controller.CarModel.CarUIOffset);
		
		var brakeLightAux = carGO.transform.Find("root/sub_root/brake_lights");

		if (brakeLightAux != null) m_brakeLightGO = brakeLightAux.gameObject;

		m_nitroAnimation = new NitroAnimationController( );
		m_nitroAnimation.InitNitroAnimation(carGO.transform, false);

		var observers = carGO.GetComponentsInChildren<GameObjectStateObserver>(true);
		// The true argument includes inactive children, so hidden parts of the model also get this
		// player's index offset.
		foreach (var o in observers) o.OffsetIndexForPlayer(m_controller.PlayerId);

		var dispatchers = carGO.GetComponentsInChildren<GameObjectStateDispatcher>(true);
		foreach (var d in dispatchers) d.OffsetIndexForPlayer(m_controller.PlayerId);


		Wheels = GetComponent<WheelSpinner>();

		// Initialize only runs on a WheelSpinner added here; one already on the object is kept as
		// it is.
		if (Wheels == null)
		{
			Wheels = gameObject.AddComponent<WheelSpinner>();
			Wheels.Initialize(carGO.transform, m_controller);
		}

		// Colors the model for the user bound to this car's player slot in InputHandler.
		var userID = InputHandler.Instance.Players[m_controller.PlayerId].User;
        CarColorDataList.Instance.ChangePlayerColor(ModelTransform, userID, 0);
    }

	public void SetTrack(TrackManager track)
	{
		// Builds fresh rotation helpers on every call, so earlier turning state is discarded;
		// CalculatePosition and SetTurningDirection need them to exist.
		Track = track;

		m_yawRotationHelper = new TurnRotationHelper(m_turningRotationData);
		m_rollRotationHelper = new TurnRotationHelper(m_bankingRotationData);
		m_pitchRotationHelper = new TurnRotationHelper(m_pitchRotationData);
	}

	public void SetBrakeLightOn(bool p_on)
	{
		// While paused the brake light keeps its last state.
		if (m_brakeLightGO != null && !TimeManager.isPaused) { m_brakeLightGO.SetActive(p_on); }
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
		m_nitroAnimation.SetNitroSmoke();
	}

	public void PlayStartBoosting(bool p_on, float duration)
	{
		// On success the nitro burns for a fixed two seconds through a delayed callback; on
		// failure only the StartFail animation plays.
		if(p_on == true)
		{
			m_nitroAnimation.SetNitroOn(true);

			EventProxy.InvokeLater(2f, () =>
				{
					m_nitroAnimation.SetNitroOn(false);
				});

			return;
		}
		
		AnimController.Play(ECarAnimation.StartFail);
	}

	private float _lastCarPercent;

	/// <summary>
	/// Offset is the loop distance between the reference sampler's start percent and the percent
	/// from SetPositionInfo, divided by the view distance, then scaled to meters; for example a
	/// distance of 0.02 with a view distance of 0.1 gives 0.2, returned as 0.2 *
	/// TRACK_LENGTH_IN_METERS.
	/// </summary>
	protected override float UpdateOffset()
	{
		var current = Track.ReferenceSampler.TrackStartPercent;
		var viewDistance = Track.ReferenceSampler.GetViewDistance();
		var diff = CurvePosition.LoopDistance(current, _lastCarPercent);
		diff /= viewDistance;

		m_lastOffset = diff;

		return m_lastOffset * TrackManager.TRACK_LENGTH_IN_METERS;
	}

	public override void MainUpdate()
	{
		if (!m_shouldUpdate) { return; }

		InternalUpdate(TimeManager.deltaTime);
	}

	/// <summary>
	/// Queued actions and track events are flushed even when the car isn't updating, and vanished
	/// tracks are handled before appeared ones, so a track queued both ways in one frame ends up
	/// appeared.
	/// </summary>
	public override void MainLateUpdate()
	{
		for (var i = 0; i < _actionsForLateUpdate.Count; i++)
		{
			_actionsForLateUpdate[i]();
		}
		if (_actionsForLateUpdate.Count > 0)
		{
			_actionsForLateUpdate.Clear();
		}

		for (var i = 0; i < _tracksVanished.Count; i++)
		{
			ExecuteVanished(_tracksVanished[i]);
		}
		for (var i = 0; i < _tracksAppeared.Count; i++)
		{
			ExecuteAppeared(_tracksAppeared[i]);
		}
		
		_tracksVanished.Clear();
		_tracksAppeared.Clear();

		if (!m_shouldUpdate) { return; }

		LastFramePosition = _lastPosition;

		// EnabledThisFrame is set by ExecuteAppeared and cleared here, so the transform is moved
		// to (1000, 1000, 1000) once per appearance.
		if (EnabledThisFrame)
		{
			m_transform.position = new Vector3(1000, 1000, 1000); 
			EnabledThisFrame = false;
		}
	}
	
	public override void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
	{
		CalculatePosition(deltaTime);
		UpdateTransform(transformAccess);
	}

	public override void WorkerUpdate(float deltaTime)
	{
		CalculatePosition(deltaTime);
	}

	Quaternion _lastTrackOrientation = Quaternion.identity;

	/// <summary>
	/// Runs the base positioning first, which fills _positionToSet, then builds the rotation; the
	/// result is only flagged through _setRotation for the base class to apply.
	/// </summary>
	void CalculatePosition(float deltaTime)
	{
		if (!m_shouldUpdate) { return; }

		base.WorkerUpdate(deltaTime);

		var trackOrientation = GetLocalTrackOrientation(false);
		// The smoothed value is stored back, so orientation eases toward the track over several
		// frames: at deltaTime 1/60 the factor is about 0.22, and from 1/13 s upward
		// Quaternion.Lerp clamps it to 1.
		trackOrientation = _lastTrackOrientation = Quaternion.Lerp(_lastTrackOrientation, trackOrientation, 13f * deltaTime);

		// Slope difference goes through sin twice: 10 degrees gives sin(0.1745) = 0.1736, negated
		// to -0.1736, and sin of that is about -0.1728 for the pitch helper.
		var pitchDegrees = -Mathf.Sin(m_controller.GetSlopeDifference() * Mathf.Deg2Rad);

		m_pitchRotationHelper.TurningDirection = Mathf.Sin(pitchDegrees);

		//Rotations            
		var yawRotation = m_yawRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime);
		var rollRotation = m_rollRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime);
		var pitchRotation = m_pitchRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH, m_controller.IsDrifting, deltaTime);
		
		const float _magicRollOffset = 1.5f;
		// Lifts the car by the roll quaternion's z component times 1.5, so a z of 0.1 raises it by
		// 0.15.
		_positionToSet.y += Mathf.Abs(rollRotation.z * _magicRollOffset);
		
		// Quaternion products apply right to left: track orientation first, then pitch, roll and
		// yaw.
		_rotationToSet = yawRotation * rollRotation * pitchRotation * trackOrientation;
		_setRotation = true;		
	}

	protected override void SetPosition(float p_offset, float deltaTime, bool p_shouldLerp = false)
	{
		if (!m_shouldUpdate) { return; }

		// p_offset is a fraction of the track length; z is set to that exact distance and x is
		// shifted by the controller's last lateral offset.
		var targetPosition = p_offset * TrackManager.TRACK_LENGTH_IN_METERS;
		Vector3 newPos = GetObjectPosition(targetPosition);
		newPos.z = targetPosition;
		newPos.x += m_controller.LastLateralOffset;

		// Retro mode snaps down to a 1.8 by 0.7 grid: z 10 becomes 9.0, and x -0.5 becomes -0.7
		// because Mathf.Repeat returns 0.2 for negative input.
		if (_isRetroModeEnabled)
		{
			newPos.z -= Mathf.Repeat(newPos.z, 1.8f);
			newPos.x -= Mathf.Repeat(newPos.x, 0.7f);
		}

		_positionToSet = newPos;
	}

	public void Vanished(TrackManager track)
	{
		_tracksVanished.Add(track);
	}

	public void Appeared(TrackManager track)
	{
		_tracksAppeared.Add(track);
	}

	/// <summary>
	/// Besides stopping updates, parks the car high above the track at a spot set by the two player
	/// ids, e.g. car player 2 on track player 1 goes to (-20, 10000, 10), and removes it from the
	/// jobs manager.
	/// </summary>
	public void ExecuteVanished(TrackManager track)
	{
		m_shouldUpdate = false;

		m_transform.position = new Vector3(m_controller.PlayerId * -10f, 10000f, Track.PlayerId * 10f);
		EnableTires(false);
		ModelCollidable.SetColliderState(false);
		Visible = false;
		AnimController.Disable();
		JobsManager.UnregisterTransform(this);
	}

	public void ExecuteAppeared(TrackManager track)
	{
		m_shouldUpdate = true;
		
		EnableTires(true);
		// The collider only comes back for an active car with fuel; otherwise it stays off after
		// reappearing.
		if (!m_controller.CarEngine.OutOfFuel && m_controller.IsActive)
		{
			ModelCollidable.SetColliderState(true);
		}
		Visible = true;
		AnimController.Enable(true);

		EnabledThisFrame = true;
		
		// Registered under the track owner's player id, matching the id used when parking in
		// ExecuteVanished.
		JobsManager.RegisterTransform(this, EUpdateOrder.AnotherPlayerCars, Track.PlayerId);
	}

	IEnumerator InitModelCollisionsCoroutine(float p_delay)
	{
		yield return new WaitForSeconds(p_delay);

		InitModelCollisions();
	}

	/// <summary>
	/// Adds a CollisionDetector if the collider lacks one; sizes come from the world-space bounds
	/// at that moment, so they include the model's rotation and scale then.
	/// </summary>
	void InitModelCollisions()
	{
		var colDetector = m_collider.gameObject.GetComponent<CollisionDetector>();

		if (colDetector == null) { colDetector = m_collider.gameObject.AddComponent<CollisionDetector>(); }

		colDetector.Init(m_controller);

		Length = m_collider.bounds.size.z;
		Width = m_collider.bounds.size.x;
		Bounds = m_collider.bounds;
	}

	/// <summary>
	/// Tire notifiers, listener and wheel spinner are switched together so none of them keeps
	/// running while the others are off.
	/// </summary>
	void EnableTires(bool p_value)
	{
        TireListener.LeftTireNotifier.enabled = p_value;
        TireListener.RightTireNotifier.enabled = p_value;
        TireListener.enabled = p_value;

        Wheels.enabled = p_value;
	}

	public void SetPositionInfo(float carPositionPercent)
	{
		// Stored for UpdateOffset, which turns it into this view's offset.
		_lastCarPercent = carPositionPercent;
	}

	bool _isRetroModeEnabled;

	PlayerCar GetController(Component other)
	{
		var carView = other.GetComponentInParent<PlayerCarTrackView>();
		return carView == null ? null : carView.Controller as PlayerCar;
	}
	
	public void ApplyLateralImpact(float p_force, float p_sign)
	{
	}
	
	public void SetTurningDirection(float p_direction)
	{		
		// Pitch is left out; CalculatePosition sets it from the slope each frame.
		m_yawRotationHelper.TurningDirection = p_direction;
		m_rollRotationHelper.TurningDirection = p_direction;
	}
	
	public void DisableView()
	{
		enabled = false;
	}
	
	public void DisableColliders()
	{
	}
	
	public void SetVerticalOffset(float verticalOffset)
	{
		//I left code intentionally empty
	}
	
	public GameObject MainViewObject { get { return null; } }
	public PlayerCarSound Sounds { get { return null; } }

	public void StoreActionForLateUpdate(Action action)
	{
		_actionsForLateUpdate.Add(action);
	}

	/// <summary>
	/// Turns off collisions and changes the look: renderers whose shared material is "cars" get the
	/// no-fuel material, renderers with "wheels" in their name get half alpha, and the rest are
	/// hidden.
	/// </summary>
	public void TurnIntangible()
	{
		ModelCollidable.SetColliderState(false);

		var renderers = transform.Find("model").GetComponentsInChildren<MeshRenderer>(true);
		foreach (var r in renderers)
		{
			// Reading sharedMaterial for the name test avoids making a per-renderer material copy,
			// which r.material does.
			var material = r.sharedMaterial;
			if (material.name == "cars")
			{
				r.material = RRApplication.Instance.Resources.NoFuelMaterial;
			}
			else if (r.name.Contains("wheels"))
			{
				r.material.SetFloat("_Alpha", 0.5f);
			}
			else	
			{
				r.enabled = false;
			}
			
			// Runs after the branches above, so any multi-material renderer is shown again and
			// given four no-fuel materials whatever branch it took.
			if (r.materials.Length > 1)
			{
				r.enabled = true;
				r.materials = new[]
				{
					RRApplication.Instance.Resources.NoFuelMaterial,
					RRApplication.Instance.Resources.NoFuelMaterial,
					RRApplication.Instance.Resources.NoFuelMaterial,
					RRApplication.Instance.Resources.NoFuelMaterial
				};
			}
		}
	}

	public void SpawnParticle(GameObject particlePrefab, Vector3 relativePosition)
	{
		// Only the particle and its direct children take this object's layer; deeper descendants
		// keep theirs.
		var particle = particlePrefab.Spawn(transform, relativePosition);
		particle.layer = gameObject.layer;
		foreach (Transform trans in particle.transform)
		{
			trans.gameObject.layer = particle.layer;
		}
		particle.SetActive(true);
	}

	public float WidthActual
	{
		get
		{
			// Uses the BoxCollider's local size, unlike Width, which comes from world-space
			// bounds.
			return (m_collider as BoxCollider).size.x;
		}
	}

	public void CreateBoxDebug()
	{
	}

	public void UpdateBoxDebug(Vector3 position, Quaternion rotation, Vector3 scale)
	{
	}
}
