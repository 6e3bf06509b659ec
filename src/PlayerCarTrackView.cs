/*
 * Positions and animates a player car's model on the track and relays its collisions and effects
 * to the PlayerCar controller. The Controller must be assigned before InitializeModel, which
 * instantiates the model prefab under the "model" child and wires animation, sounds, wheels, nitro
 * and colours, and after a one-second delay the collision handlers. Start captures the car's
 * offset from the track's reference node and builds the yaw, roll and pitch helpers. Each
 * LateUpdate first recomputes the target position from that node plus lateral and vertical
 * offsets, then runs queued actions, composes the model rotation and smooths the car toward the
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;
using Branevia.Util;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Object = UnityEngine.Object;

public class PlayerCarTrackView : MonoBehaviour, IPlayerCarTrackView, ICarTrackView
{
    /// <summary>
    /// Filled by StoreActionForLateUpdate; LateUpdate runs the actions in order and clears the
    /// list, so each one runs once.
    /// </summary>
    private readonly IList<Action> _actionsForLateUpdate = new List<Action>();

    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("TurningRotationData")]
    private TurnRotationData m_turningRotationData;

    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("BankingRotationData")]
    private TurnRotationData m_bankingRotationData;

    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("PitchRotationData")]
    public TurnRotationData m_pitchRotationData;

    private Transform m_attachingPoint;

    private Vector3 m_attachmentOffset;

    private float m_verticalOffset;

    private PlayerCarSound m_carSound;

    private Collider m_collider;

    private NitroAnimationController m_nitroAnimation;

    private TurnRotationHelper m_yawRotationHelper;

    private TurnRotationHelper m_rollRotationHelper;

    private TurnRotationHelper m_pitchRotationHelper;

    private CarSlantController _slantController;

    private GameObject m_brakeLightGO;

    private Transform m_transform;

    private Transform m_model;

    private Quaternion m_initialRotation;

    private bool m_initialized;

    private PlayerCar m_controller;

    private Vector3 _previousPos;

    private Vector3 _targetPosition;

    private CarShaderEffects _shaderSpecialEffect;

    /// <summary>
    /// Scale applied to the roll quaternion's z component to lift the car while it banks in
    /// LateUpdate.
    /// </summary>
    private const float _magicRollOffset = 1.2f;

    public BaseCar Controller
    {
        get { return m_controller; }
        // A value that is not a PlayerCar leaves m_controller null, which the trigger handlers and
        // Update2 check for and skip.
        set
        {
            m_controller = value as PlayerCar;
            if (m_controller == null)
            {
                Debug.LogError("PlayerCarTrackView received an invalid controller (not a PlayerCar)");
            }
        }
    }

    public GameObject MainViewObject
    {
        get { return gameObject; }
    }

    public Transform ModelTransform { get; private set; }

    public Bounds Bounds
    {
        get { return m_collider.bounds; }
    }

    public Bounds LastFrameBounds { get; private set; }

    public Vector3 LastFramePosition { get; private set; }

    public TireBoundsListener TireListener { get; private set; }

    public WheelSpinner Wheels { get; private set; }

    public Transform CarTransform
    {
        // Caches the transform on first access.
        get
        {
            if (m_transform == null)
            {
                m_transform = transform;
            }
            return m_transform;
        }
    }

    public float LateralOffset
    {
        get { return m_controller.LateralOffset; }
        // Writing forces the controller's lateral offset rather than storing anything here.
        set { m_controller.ForceLateralOffset(value); }
    }

    public float Width { get; private set; }

    public float Length { get; private set; }

    public float ModelRotation { get; private set; }

    public PlayerCarSound Sounds
    {
        get { return m_carSound; }
    }

    public string CarModelId { get; private set; }

    public string CarName { get; private set; }

    public bool Visible
    {
        get { return true; }
    }

    public TrackManager Track { get; private set; }

    public ICarAnimationController AnimController { get; private set; }

    public CarCollidable ModelCollidable { get; private set; }

    public void SetVerticalOffset(float p_offset)
    {
        m_verticalOffset = p_offset;
    }

    public void ApplyLateralImpact(float p_force, float p_sign)
    {
        if (m_controller != null)
        {
            m_controller.ApplyLateralImpact(p_force, p_sign);
        }
    }

    /// <summary>
    /// Yaw and roll share the steering direction, while pitch is driven from the slope in Update2.
    /// The helpers are built in Start, so this must not be called before Start has run.
    /// </summary>
    public void SetTurningDirection(float p_direction)
    {
        m_yawRotationHelper.TurningDirection = p_direction;
        m_rollRotationHelper.TurningDirection = p_direction;
        if (_slantController != null)
        {
            _slantController.SetTurningDirection(p_direction);
        }
    }

    public void DisableColliders()
    {
        var c = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < c.Length; i++)
        {
            c[i].enabled = false;
        }
    }

    /// <summary>
    /// Requires Controller to be set, since PlayerId is read for state offsets, wheels and colour.
    /// m_initialized is set first, so Update2 begins positioning the car from the next LateUpdate.
    /// </summary>
    public void InitializeModel(GameObject p_modelPrefab)
    {
        m_initialized = true;
        CarModelId = p_modelPrefab.name;
        m_model = transform.Find("model");
        // Removes a model left from an earlier call; Destroy is deferred to the end of the frame,
        // so the old child still exists briefly.
        if (m_model.childCount > 0)
            Destroy(m_model.GetChild(0).gameObject);

        var modelInstance = Instantiate(p_modelPrefab);

        // Mirror mode flips the model's root on X; otherwise the scale is reset to unit.
        if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode))
            modelInstance.transform.Find("root").localScale  = new Vector3(-1,1,1);
        else
            modelInstance.transform.Find("root").localScale  = new Vector3(1,1,1);
        modelInstance.transform.parent = m_model;
        modelInstance.transform.localPosition = RRApplication.Instance.Configuration.CarModelOffset;

        ModelTransform = modelInstance.transform;

        AnimController = modelInstance.AddComponent<CarAnimationController>();
        ModelCollidable = modelInstance.GetComponent<CarCollidable>();
        ModelCollidable.Initialize(this);
        CarName = ModelCollidable.name;

        m_collider = modelInstance.GetComponentInChildren<Collider>();
        // Collision wiring, Width, Length and ModelRotation wait one second, so those three
        // properties read zero until then.
        StartCoroutine(InitModelCollisionsCoroutine(1f));

        TireListener = GetComponent<TireBoundsListener>();
        TireListener.Initialize();

        _slantController = GetComponentInChildren<CarSlantController>();

        Transform brakeLightGO = modelInstance.transform.Find("root/sub_root/brake_lights");
        if (brakeLightGO != null)
        {
            m_brakeLightGO = brakeLightGO.gameObject;
        }

        m_nitroAnimation = new NitroAnimationController();
        m_nitroAnimation.InitNitroAnimation(modelInstance.transform,false);
        // Observers and dispatchers, inactive ones included, receive the player id through
        // OffsetIndexForPlayer.
        foreach (var stateObserver in modelInstance.GetComponentsInChildren<GameObjectStateObserver>(true))
        {
            stateObserver.OffsetIndexForPlayer(m_controller.PlayerId);
        }
        foreach (var stateDispatcher in modelInstance.GetComponentsInChildren<GameObjectStateDispatcher>(true))
        {
            stateDispatcher.OffsetIndexForPlayer(m_controller.PlayerId);
        }


        Wheels = GetComponent<WheelSpinner>();
        // An existing WheelSpinner is kept as it is and not initialised here; only a newly added
        // one is bound to this model.
        if (Wheels == null)
        {
            Wheels = gameObject.AddComponent<WheelSpinner>();
            Wheels.Initialize(modelInstance.transform, m_controller);
        }

        // Base rotation that LateUpdate multiplies the yaw, roll and pitch rotations onto each
        // frame.
        m_initialRotation = m_model.localRotation;

        var carUiViewModel = GetComponentInChildren<CarUIViewModel>();
        carUiViewModel.Initialize(CarUIViewModel.ViewType.PlayerCar, Vector3.zero);

        InitializeCarSounds();
        InitializeCoinParticles();
        CreateBoxDebug();

        // Looks up the input player by PlayerId, which must be a valid index into Players.
        CarColorDataList.Instance.ChangePlayerColor(ModelTransform, InputHandler.Instance.Players[this.m_controller.PlayerId].User);
    }

    private void InitializeCarSounds()
    {
        // Reuses an existing PlayerCarSound when present, otherwise adds one; either way it is
        // bound to the controller.
        if ((m_carSound = GetComponent<PlayerCarSound>()) == null)
        {
            m_carSound = gameObject.AddComponent<PlayerCarSound>();
        }
        m_carSound.Initialize(m_controller);
    }

    private void InitializeCoinParticles()
    {
        // Adds a fresh trail component on each call.
        PlayerCarCoinTrail coinTrailComponent = gameObject.AddComponent<PlayerCarCoinTrail>();
        coinTrailComponent.Initialize(m_controller);
    }

    public void SetBrakeLightOn(bool p_on)
    {
        // Ignored while the game is paused or when the model has no brake_lights node, so the
        // lights keep their last state.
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
        m_nitroAnimation.SetNitroSmoke();
    }

    /// <summary>
    /// On success, nitro turns on and OnBoostStart fires, and two seconds later nitro turns off and
    /// OnBoostAnimationEnd fires. Both paths trigger a haptic pulse for this player.
    /// </summary>
    public void PlayStartBoosting(bool p_on, float duration)
    {
        if (p_on)
        {
            m_nitroAnimation.SetNitroOn(true);
            ((PlayerCar) Controller).OnBoostStart.SafeCall();
            EventProxy.InvokeLater(this, 2f, () =>
            {
                m_nitroAnimation.SetNitroOn(false);
                ((PlayerCar) Controller).OnBoostAnimationEnd.SafeCall();
            });
            HapticFeedback.Trigger(m_controller.PlayerId,
                EHapticFeedbackType.PerfectStartSuccess);
        }
        else
        {
            AnimController.Play(ECarAnimation.StartFail);
            HapticFeedback.Trigger(m_controller.PlayerId,
                EHapticFeedbackType.PerfectStartFail);
        }
    }

    /// <summary>
    /// Delays InitModelCollisions by p_delay seconds of scaled game time.
    /// </summary>
    private IEnumerator InitModelCollisionsCoroutine(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);

        InitModelCollisions();
    }

    /// <summary>
    /// Turns collisions off both on the model and on the spline detector, then restyles every mesh
    /// under the model child, including inactive ones.
    /// </summary>
    public void TurnIntangible()
    {
        ModelCollidable.SetColliderState(false);
        Controller.SplineCollisionDetector.Active = false;
        Renderer[] renderer = transform.Find("model").GetComponentsInChildren<MeshRenderer>(true);
        foreach (var meshRenderer in renderer)
        {
            // Renderers whose shared material is named "cars" take NoFuelMaterial, wheel renderers
            // become half transparent, and all others are hidden.
            if (meshRenderer.sharedMaterial.name == "cars")
            {
                meshRenderer.material = RRApplication.Instance.Resources.NoFuelMaterial;
            }
            else if (meshRenderer.name.Contains("wheels"))
            {
                meshRenderer.material.SetFloat("_Alpha", 0.5f);
            }
            else
            {
                meshRenderer.enabled = false;
            }

            // A renderer with more than one material slot is re-enabled whatever the branch above
            // did, and it gets four slots, all set to NoFuelMaterial.
            if (meshRenderer.materials.Length > 1)
            {
                meshRenderer.enabled = true;
                var mat0 = RRApplication.Instance.Resources.NoFuelMaterial;
                var mat1 = RRApplication.Instance.Resources.NoFuelMaterial;
                var mat2 = RRApplication.Instance.Resources.NoFuelMaterial;
                var mat3 = RRApplication.Instance.Resources.NoFuelMaterial;
                Material[] mat = new Material[] {mat0,mat1,mat2,mat3};
                meshRenderer.materials = mat;
            }
        }
    }

    #region LateUpdate action

    public void StoreActionForLateUpdate(Action action)
    {
        _actionsForLateUpdate.Add(action);
    }

    /// <summary>
    /// The layer is copied to the spawned object and its direct children only; deeper descendants
    /// keep their own layer.
    /// </summary>
    public void SpawnParticle(GameObject particlePrefab, Vector3 relativePosition)
    {
        var go = particlePrefab.Spawn(transform, relativePosition);

        go.layer = gameObject.layer;
        foreach (Transform childTransform in go.transform)
        {
            childTransform.gameObject.layer = go.layer;
        }
        go.SetActive(true);
    }

    #endregion

    private void InitModelCollisions()
    {
        // Reuses or adds a CollisionDetector on the collider's object and binds it to the
        // controller.
        CollisionDetector collisionDetector = m_collider.gameObject.GetComponent<CollisionDetector>();
        if (collisionDetector == null)
        {
            collisionDetector = m_collider.gameObject.AddComponent<CollisionDetector>();
        }
        collisionDetector.Init(m_controller);
        collisionDetector.onTriggerEnter += InternalOnTriggerEnter;
        collisionDetector.onTriggerEnterCollectible += InternalOnTriggerEnterCollectible;

        // Removing before adding keeps a single subscription on the spline detector's events if
        // this runs more than once.
        m_controller.SplineCollisionDetector.onTriggerEnter -= InternalOnTriggerEnter;
        m_controller.SplineCollisionDetector.onTriggerStay -= InternalOnTriggerStay;
        m_controller.SplineCollisionDetector.onTriggerExit -= InternalOnTriggerExit;
        m_controller.SplineCollisionDetector.onTriggerEnter += InternalOnTriggerEnter;
        m_controller.SplineCollisionDetector.onTriggerStay += InternalOnTriggerStay;
        m_controller.SplineCollisionDetector.onTriggerExit += InternalOnTriggerExit;

        // Taken from the world-space bounds at the moment this runs, so the model's scale and
        // rotation are included.
        Width = m_collider.bounds.size.x;
        Length = m_collider.bounds.size.z;
        ModelRotation = m_model.localEulerAngles.y;
    }

    private void Start()
    {
        // Uses a TrackManager found among the parents, falling back to the factory instance.
        Track = GetComponentInParent<TrackManager>() ?? ComponentFactory<TrackManager>.Get();
        m_attachingPoint = Track.GetReferenceNode().NodeTransform;
        // Offset from the reference node, measured once here; Update2 re-adds it each frame so the
        // car follows the node.
        m_attachmentOffset = transform.position - m_attachingPoint.transform.position;
        _previousPos = transform.position;
        m_yawRotationHelper = new TurnRotationHelper(m_turningRotationData);
        m_rollRotationHelper = new TurnRotationHelper(m_bankingRotationData);
        m_pitchRotationHelper = new TurnRotationHelper(m_pitchRotationData);
        // The player number in the name is 1-based: PlayerId 0 gives " (Player 1)".
        gameObject.name += string.Format(" (Player {0})", 1 + Track.PlayerId);
        m_controller.Camera = transform.Find("camera_prefab/camera").GetComponent<Camera>();
    }

    private void Update2()
    {
        // Skips until InitializeModel has run and a PlayerCar is assigned.
        if (!m_initialized || m_controller == null)
            return;
        float slope = m_controller.GetSlopeDifference();
        // The slope in degrees passes through two sines; 30 degrees gives rad = -0.5 and a pitch
        // direction of about -0.479.
        var rad = -Mathf.Sin((slope) * Mathf.Deg2Rad);
        m_pitchRotationHelper.TurningDirection = Mathf.Sin(rad);
        Vector3 position = m_attachingPoint.transform.position + m_attachmentOffset;
        position.x += m_controller.LateralOffset;
        position.y += m_verticalOffset;
        // The position is written to the transform, the smoothing target and LastFramePosition at
        // once; LateUpdate then overrides the transform with a smoothed value.
        LastFramePosition = (transform.position = _targetPosition = position);
        if (_shaderSpecialEffect != null)
        {
            // The shader receives the lateral offset itself; CarShaderEffects turns its
            // frame-to-frame change into motion.
            _shaderSpecialEffect.LateralSpeed = LateralOffset;
        }
           
    }

    public void SetupSpecialShader(CarShaderEffects carShaderEffects)
    {
        _shaderSpecialEffect = carShaderEffects;
    }

    private void LateUpdate()
    {
        Update2(); // We update before everything from TrackManager.Update() , we have to override our attachment point after to prevent de sync

        // Without a model, queued actions stay in the list until a later frame has one.
        if (m_model == null)
        {
            return;
        }

        // Count is read on each pass, so actions queued while the list is running also run now,
        // before the clear.
        for (int i = 0; i < _actionsForLateUpdate.Count; i++)
        {
            _actionsForLateUpdate[i].Invoke();
        }

        if (_actionsForLateUpdate.Count > 0)
        {
            _actionsForLateUpdate.Clear();
        }

        bool retroModeEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);

        float retroAngleSnap = RRApplication.Instance.Configuration.RetroYawAngleSnap;
        float retroRollAngleSnap = RRApplication.Instance.Configuration.RetroRollAngleSnap;
        float retroPitchAngleSnap = RRApplication.Instance.Configuration.RetroPitchAngleSnap;

        Quaternion turningRotation = m_yawRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH,
            m_controller.IsDrifting, retroModeEnabled, retroAngleSnap);
        Quaternion rollRotation = m_rollRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH,
            m_controller.IsDrifting, retroModeEnabled, retroRollAngleSnap);
        Quaternion pitchRotation = m_pitchRotationHelper.GetFrameRotation(m_controller.CurrentSpeedKPH,
            m_controller.IsDrifting, retroModeEnabled, retroPitchAngleSnap);

        // Order matters: yaw is applied outermost, over roll, pitch and the initial rotation.
        m_model.localRotation = turningRotation * rollRotation * pitchRotation * m_initialRotation;
        Vector3 newPosition = _targetPosition;
        // Lerp clamps its factor at 1. With deltaTime 0.016, x moves 48% toward the target and y
        // 80%; from about 1/30 s per frame, x snaps fully.
        newPosition.x = Mathf.Lerp(_previousPos.x, _targetPosition.x, TimeManager.deltaTime * 30f);
        // The y target is raised by |roll.z| * 1.2, so banking lifts the car slightly.
        newPosition.y = Mathf.Lerp(_previousPos.y, _targetPosition.y + Mathf.Abs(rollRotation.z * _magicRollOffset),
            TimeManager.deltaTime * 50f);
        // The smoothed result becomes the starting point for the next frame's Lerp.
        transform.position = _previousPos = newPosition;
    }

    public bool RaycastForCollision(float speedStep, out float hitDistance)
    {
        // Rays start at the front face of the collider bounds and reach speedStep units forward;
        // with speedStep 5, a hit at distance 2 gives hitDistance 0.216.
        float halfLength = m_collider.bounds.extents.z;
        Vector3 center = m_collider.bounds.center;
        center.z += m_collider.bounds.extents.z;
        Vector3 centerOff = center;
        centerOff.z += speedStep;
        halfLength = centerOff.z - center.z;
        Vector3 left = center;
        left.x -= m_collider.bounds.extents.x;
        Vector3 right = center;
        right.x += m_collider.bounds.extents.x;
        Vector3 forward = transform.forward;
        RaycastHit hit;
        // The first ray that hits anything ends the test; if that hit is not another Car, the
        // remaining rays are not tried.
        if (Physics.Raycast(center, forward, out hit, halfLength) ||
            Physics.Raycast(left, forward, out hit, halfLength) || Physics.Raycast(right, forward, out hit, halfLength))
        {
            if (hit.collider != m_collider && hit.collider.CompareTag("Car"))
            {
                // The distance is scaled by 0.108 before it is returned.
                hitDistance = hit.distance * 0.108f;
                return true;
            }
        }
        hitDistance = 0f;
        return false;
    }

    private void InternalOnTriggerEnterCollectible(RaceCollectible p_other)
    {
        if (m_controller != null)
        {
            m_controller.CollidedCollectible(p_other);
        }
    }

    private void InternalOnTriggerEnter(Collidable p_other, CollisionHitData.HitSide hitSide)
    {
        if (m_controller != null)
        {
            m_controller.Collided(p_other, hitSide);
        }
    }

    private void InternalOnTriggerStay(Collidable p_other)
    {
        if (m_controller != null)
        {
            m_controller.CollidedStay(p_other);
        }
    }

    private void InternalOnTriggerExit(Collidable p_other)
    {
        if (m_controller != null)
        {
            m_controller.CollidedExit(p_other);
        }
    }

    public void DisableView()
    {
        // Disabling the component stops LateUpdate, so position, rotation and queued actions are
        // no longer processed.
        enabled = false;
    }

    private IEnumerator StoreKPH()
    {
        yield return new WaitForSeconds(1f);
    }

    public float WidthActual {
        // Reads the collider's local size as a BoxCollider, unscaled, unlike the world-space
        // Width.
        get { return (m_collider as BoxCollider).size.x; }
    }

    private GameObject boxDebug;

    public void CreateBoxDebug()
    {
    }

    public void UpdateBoxDebug(Vector3 position, Quaternion rotation,Vector3 scale)
    {
    }

    /// <summary>
    /// Delegates to the controller, so Controller must already be assigned.
    /// </summary>
    public int GetPlayerId()
    {
        return this.m_controller.GetPlayerId();
    }

    public PlayerCar GetPlayerCar()
    {
        return this.m_controller;
    }
}
