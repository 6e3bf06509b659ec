/*
 * Draws a ghost car along a track. It instantiates a car model with the ghost material, computes
 * position and rotation in worker updates from an offset written by SetPositionInfo, and runs
 * queued work on the main thread in MainLateUpdate. SetTrack must run before InitializeModel,
 * which reads Track's layer; until InitializeModel sets m_initialized, CalculatePosition returns
 * early. Vanished and Appeared only queue the track. MainLateUpdate then runs ExecuteVanished and
 * ExecuteAppeared, which toggle _shouldUpdate and unregister or register the view with
 * JobsManager. While _shouldUpdate is false, position calculation and the base late update are
 * skipped.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Patterns.Array;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;
using UnityEngine.Jobs;

public class GhostCarTrackView : TrackObjectPositioner, ICarTrackView {
    /// <summary>
    /// Replaces the car paint on the model's renderers in InitializeModel.
    /// </summary>
    [SerializeField] private Material _ghostMaterial;

    [SerializeField] private TurnRotationData                           m_turningRotationData;
    [SerializeField] private TurnRotationData                           m_bankingRotationData;
    [SerializeField] public  TurnRotationData m_pitchRotationData;
    /// <summary>
    /// Scales CurrentSpeed before it is passed to the yaw and roll rotation helpers.
    /// </summary>
    private const            float            SpeedMultiplier = 6f;

    public  Transform       ModelTransform { get; private set; }
    private GhostCar m_ghostController;
    private BaseCar m_controller;

    public  CarCollidable       ModelCollidable { get; private set; }
    public  Vector3             LastFramePosition { get; private set; }
    public  TireBoundsListener  TireListener { get; private set; }
    public  float               DistanceToPlayer { get; private set; }

    /// <summary>
    /// Read once in Start; when set, SetPosition snaps the position to a coarse grid.
    /// </summary>
    private bool _isRetroModeEnabled;
    /// <summary>
    /// Written by GhostCarTrackMultiView when the master changes; this class only stores it.
    /// </summary>
    private bool _isMasterView;

    private bool             m_initialized;
    private GameObject       m_brakeLightGO;
    private Transform        m_model;
    private GameObject       _shadow;
    private NitroAnimationController m_nitroAnimation;
    private TurnRotationHelper       m_yawRotationHelper;
    private TurnRotationHelper       m_rollRotationHelper;
    private TurnRotationHelper       m_pitchRotationHelper;
    public  WheelSpinner             Wheels { get; private set; }
    
    /// <summary>
    /// Tracks passed to Vanished and Appeared wait here until MainLateUpdate processes and clears
    /// both lists.
    /// </summary>
    private readonly HighSpeedArray<TrackManager> _tracksVanished = new HighSpeedArray<TrackManager>(4);
    private readonly HighSpeedArray<TrackManager> _tracksAppeared = new HighSpeedArray<TrackManager>(4);
    /// <summary>
    /// Actions added by StoreActionForLateUpdate; each runs once in the next MainLateUpdate, then
    /// the list is cleared.
    /// </summary>
    private readonly IList<Action>                _actionsForLateUpdate = new List<Action>();
    /// <summary>
    /// True from ExecuteAppeared until ExecuteVanished. It gates CalculatePosition, SetPosition and
    /// the base late update, and is reported as IsInSight.
    /// </summary>
    private          bool                         _shouldUpdate;
    private          GameObject _ghostIcon;

    #region Properties

    public Transform CarTransform { get { return transform; } }

    public float LateralOffset {
        get {
            return m_ghostController.LateralOffset;
        }
        set {
            m_ghostController.ForceLateralOffset(value);
        }
    }

    public float ModelRotation { get { return m_model.localEulerAngles.y; } }

    public string CarModelId { get; private set; }

    public bool IsInSight {
        get { return _shouldUpdate; }
    }

    public bool Visible { get; set; }

    public ICarAnimationController AnimController { get; private set; }

    public float Width { get; private set; }

    public float Length { get; private set; }

    public Bounds Bounds { get; private set; }

    public Bounds LastFrameBounds { get; private set; }

    public string CarName { get { return "Ghost"; } }

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Returns false; the transform is written instead through UpdateTransform in
    /// WorkerTransformUpdate.
    /// </summary>
    protected override   bool _updateTransformOnLateUpdate { get { return false; } }
    /// <summary>
    /// Turns the roll rotation's z component into a vertical lift in CalculatePosition.
    /// </summary>
    private const float _magicRollOffset = 1.5f;

    /// <summary>
    /// Smoothed track orientation carried from frame to frame by CalculatePosition.
    /// </summary>
    private Quaternion _lastTrackOrientation = Quaternion.identity;
    #endregion

    #region IGhostMultiView Members implementation

    public bool IsMasterView {
        get { return _isMasterView; }
        set {
            _isMasterView = value;
        }
    }

    public GhostCar GhostController {
        get { return m_ghostController; }
        set { m_ghostController = value; }
    }

    public BaseCar Controller {
        get {
            return null;
        }
        set {
            value = null;
        }
    }
    #endregion
    protected override void OnEnable() {
        base.OnEnable();
    }
    
    private void Start() {
        _isRetroModeEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
    }

    #region Initialization methods
    /// <summary>
    /// Needs the "model" child, the prefab paths root, root/sub_root, shadow and shadow_low, a
    /// BoxCollider and a TireBoundsListener, plus a track already set through SetTrack. Only the
    /// first existing child of "model" is destroyed, and Unity destroys it at the end of the frame.
    /// </summary>
    public void InitializeModel(GameObject p_modelPrefab) {
        m_initialized = true;
        
        CarModelId = p_modelPrefab.name;
        m_model = transform.Find("model");
        if (m_model.childCount > 0) {
            Destroy(m_model.GetChild(0).gameObject);
        }

        GameObject mesh = Instantiate(p_modelPrefab);

        // Mirror mode flips the model's root on x; otherwise the scale is reset to 1 so a reused
        // prefab state does not stay mirrored.
        if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode)) {
            mesh.transform.Find("root").localScale = new Vector3(-1, 1, 1);
        } else {
            mesh.transform.Find("root").localScale = new Vector3(1, 1, 1);
        }

        MeshRenderer[] renderers = mesh.transform.Find("root/sub_root/").GetComponentsInChildren<MeshRenderer>();
        
        foreach (var meshRenderer in renderers) {
            // Reading .material makes a per-renderer copy, which is why the match includes the "
            // (Instance)" suffix.
            if (meshRenderer.material.name == "cars (Instance)") {
                meshRenderer.material = _ghostMaterial;
            }

            // Any renderer with more than one material gets exactly four ghost material slots,
            // whatever its original count.
            if (meshRenderer.materials.Length > 1) {
                meshRenderer.enabled = true;
                Material[] materials = {
                    _ghostMaterial, 
                    _ghostMaterial, 
                    _ghostMaterial, 
                    _ghostMaterial,
                };
                meshRenderer.materials = materials;
            }
        }
        
        // Collider and shadow objects are turned off, so the ghost neither collides nor shows
        // shadows.
        mesh.GetComponent<BoxCollider>().enabled = false;
        mesh.transform.Find("shadow").gameObject.SetActive(false);
        mesh.transform.Find("shadow_low").gameObject.SetActive(false);

        mesh.transform.parent = m_model;
        // Set after parenting, so the configured offset is relative to the "model" transform.
        mesh.transform.localPosition = RRApplication.Instance.Configuration.CarModelOffset;
        
        ModelTransform = mesh.transform;
        AnimController = mesh.AddComponent<CarAnimationController>();
        
        TireListener = GetComponent<TireBoundsListener>();
        TireListener.Initialize();
        
        Transform brakeLight = mesh.transform.Find("root/sub_root/brake_lights");
        if (brakeLight != null) m_brakeLightGO = brakeLight.gameObject;

        m_nitroAnimation = new NitroAnimationController();
        m_nitroAnimation.InitNitroAnimation(mesh.transform, true);

        CarModel carModel = RRApplication.Instance.Resources.CarModelList.GetModelForPrefab(p_modelPrefab);
        
        _ghostIcon = Instantiate(RRApplication.Instance.Resources.CarUI, transform);
        _ghostIcon.GetComponent<CarUIViewModel>().Initialize(CarUIViewModel.ViewType.Ghost, carModel.CarUIOffset);
        
        var sub_root = mesh.transform.Find("root/sub_root");
        Transform tr_wheels_back = sub_root.Find("wheels_back");
        Transform tr_wheels_front = sub_root.Find("wheels_front");
        
        bool hasBackAndFrontWheels = tr_wheels_back != null && tr_wheels_front != null;
        
        // The wheel objects are hidden only when both the back and the front wheels exist.
        if(hasBackAndFrontWheels) {
            tr_wheels_back.gameObject.SetActive(false);
            tr_wheels_front.gameObject.SetActive(false);
        }

        // Puts the ghost and all its children on the track's layer; this is why Track must be set
        // before this call.
        GameObjectUtils.SetLayerRecursive(gameObject, Track.gameObject.layer);
    }

    public void ApplyLateralImpact(float p_force, float p_sign) {
    }

    /// <summary>
    /// Creates the rotation helpers anew, so turning state from a previous track is discarded.
    /// </summary>
    public void SetTrack(TrackManager track) {
        Track = track;
        m_yawRotationHelper = new TurnRotationHelper(m_turningRotationData);
        m_rollRotationHelper = new TurnRotationHelper(m_bankingRotationData);
        m_pitchRotationHelper = new TurnRotationHelper(m_pitchRotationData);
    }
    #endregion

    public void SetBrakeLightOn(bool p_on) {
        // Brake-light changes are ignored while the game is paused.
        if (m_brakeLightGO != null && !TimeManager.isPaused) {
            m_brakeLightGO.SetActive(p_on);
        }
    }

    public void SetNitroOn(bool p_on) {
        m_nitroAnimation.SetNitroOn(p_on);
    }

    public bool GetNitroOn() {
        return m_nitroAnimation.GetNitroOn();
    }

    public void PlayNitroSmoke() {
        m_nitroAnimation.SetNitroSmoke();
    }

    public void PlayStartBoosting(bool p_on, float duration) {
        // Turns nitro on and schedules it off after a fixed 2 seconds; a false value plays the
        // start-fail animation instead.
        if (p_on) {
            m_nitroAnimation.SetNitroOn(true);
            EventProxy.InvokeLater(2.0f, () => { m_nitroAnimation.SetNitroOn(false); });
        } else {
            AnimController.Play(ECarAnimation.StartFail);
        }
    }

    #region Behaviour methods
    // Used by the job system
    public override void MainUpdate() {
    }

    // Used by the job system
    public override void MainFixedUpdate() {
    }

    //Used by the job system
    public override void MainLateUpdate() {
        // Execute delayed actions
        for (var i = 0; i < _actionsForLateUpdate.Count; i++) {
            // Count is re-read on each pass, so an action queued during this loop also runs this
            // frame before the clear.
            _actionsForLateUpdate[i]();
        }
        
        // Clear actions
        if (_actionsForLateUpdate.Count > 0) {
            _actionsForLateUpdate.Clear();
        }
        
        // Vanished tracks are handled before appeared ones, so a view that vanishes and appears in
        // the same frame ends up visible.
        for (var i = 0; i < _tracksVanished.Count; i++) {
            ExecuteVanished(_tracksVanished[i]);
        }
        
        for (var i = 0; i < _tracksAppeared.Count; i++) {
            ExecuteAppeared(_tracksAppeared[i]);
        }
        
        _tracksVanished.Clear();
        _tracksAppeared.Clear();
        
        // While hidden, the base late update and the icon toggle are skipped.
        if (!_shouldUpdate) {
            return;
        }
        
        base.MainLateUpdate();

        // Do this fast, no need to lerp here
        var isClose = DistanceToPlayer < 0.8f;
        if (_ghostIcon.activeSelf != isClose) {
            _ghostIcon.SetActive(isClose);
        }
    }

    /// <summary>
    /// Computes the pose and then writes it through the job system's TransformAccess; WorkerUpdate
    /// only computes it.
    /// </summary>
    public override void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess) {
        CalculatePosition(deltaTime);
        UpdateTransform(transformAccess);
    }

    public override void WorkerUpdate(float deltaTime) {
        CalculatePosition(deltaTime);
    }

    /// <summary>
    /// Returns before InitializeModel or while vanished. Orientation moves 13*deltaTime of the way
    /// to the target each frame, about 0.22 at 60 fps. Pitch: a slope difference of 10 degrees
    /// gives sin ≈ 0.174, negated to -0.174, then sin again ≈ -0.173. Lift is the absolute roll z
    /// times 1.5. Rotation is yaw, then roll, then track orientation.
    /// </summary>
    private void CalculatePosition(float deltaTime) {
        if (!m_initialized || !_shouldUpdate) {
            return;
        }
        
        base.WorkerUpdate(deltaTime);

        var targetOrientation = GetLocalTrackOrientation(false);
        targetOrientation = _lastTrackOrientation = Quaternion.Lerp(_lastTrackOrientation, targetOrientation, 13 * deltaTime);
        
        var pitchAngle = -Mathf.Sin(m_ghostController.GetSlopeDifference() * Mathf.Deg2Rad);
        m_pitchRotationHelper.TurningDirection = Mathf.Sin(pitchAngle);
        var yRotation = m_yawRotationHelper.GetFrameRotation(GhostController.CurrentSpeed * SpeedMultiplier, false, deltaTime);
        var zRotation = m_rollRotationHelper.GetFrameRotation(GhostController.CurrentSpeed * SpeedMultiplier, false, deltaTime);

        _positionToSet.y += Mathf.Abs(zRotation.z * _magicRollOffset);
        
        _rotationToSet = yRotation * zRotation * targetOrientation;
        _setRotation = true;
    }

    /// <summary>
    /// Scales m_lastOffset, written by SetPositionInfo, by TRACK_LENGTH_IN_METERS.
    /// </summary>
    protected override float UpdateOffset() {
        return m_lastOffset * TrackManager.TRACK_LENGTH_IN_METERS;
    }

    /// <summary>
    /// World z is the distance itself and x adds the lateral offset. Retro mode floors z to a
    /// multiple of 1.8 and x to a multiple of 0.7, e.g. z 10.0 becomes 9.0 and x -1.0 becomes -1.4.
    /// </summary>
    protected override void SetPosition(float p_offset, float deltaTime, bool p_shouldLerp = false) {
        if (!_shouldUpdate) {
            return;
        }

        var distanceInWorld = p_offset * TrackManager.TRACK_LENGTH_IN_METERS;

        var positionInWorld = GetObjectPosition(distanceInWorld);
        positionInWorld.z = distanceInWorld;
        positionInWorld.x += LateralOffset;

        if (_isRetroModeEnabled) {
            positionInWorld.z -= Mathf.Repeat(positionInWorld.z, 1.8f);
            positionInWorld.x -= Mathf.Repeat(positionInWorld.x, 0.7f);
        }
        
        _positionToSet = positionInWorld;
    }
    #endregion

    /// <summary>
    /// Looped distance from the player's percent to this car's percent, divided by the view
    /// distance. It is stored both as the offset used by UpdateOffset and as DistanceToPlayer.
    /// </summary>
    public void SetPositionInfo(TrackManager track, float p_playerPercent, float p_playerViewDistance, float p_enemyPositionPercent) {
        var distance = CurvePosition.LoopDistance(p_playerPercent, p_enemyPositionPercent);
        distance /= p_playerViewDistance;

        m_lastOffset = distance;
        DistanceToPlayer = distance;
    }

    /// <summary>
    /// Only queues the track; the actual work happens on the main thread in MainLateUpdate.
    /// </summary>
    public void Vanished(TrackManager track) {
        _tracksVanished.Add(track);
    }

    public void Appeared(TrackManager track) {
        _tracksAppeared.Add(track);
    }

    public void ExecuteVanished(TrackManager track) {
        _shouldUpdate = false;
        // Parks the transform far from the track, spaced on z by PlayerId times 10.
        m_transform.position = new Vector3(0, 10100, Track.PlayerId * 10f);

        EnableTires(false);
        Visible = false;
        AnimController.Disable();
        // Stops job updates for this view; ExecuteAppeared registers it again under
        // Track.PlayerId.
        JobsManager.UnregisterTransform(this);
    }

    public void ExecuteAppeared(TrackManager track) {
        _shouldUpdate = true;
        EnableTires(true);
        Visible = true;
        AnimController.Enable(true);
        JobsManager.RegisterTransform(this, EUpdateOrder.GhostCar, Track.PlayerId);
    }

    private void EnableTires(bool p_value) {
        TireListener.LeftTireNotifier.enabled = p_value;
        TireListener.RightTireNotifier.enabled = p_value;
        TireListener.enabled = p_value;
    }

    /// <summary>
    /// Returns the PlayerCar behind a collider's parent view, or null when there is no view or its
    /// controller is not a PlayerCar.
    /// </summary>
    private PlayerCar GetController(Component other) {
        var trackView = other.GetComponentInParent<PlayerCarTrackView>();
        return trackView == null ? null : trackView.Controller as PlayerCar;
    }

    public void SetTurningDirection(float p_direction) {
        m_yawRotationHelper.TurningDirection = p_direction;
        m_rollRotationHelper.TurningDirection = p_direction;
    }

    public void DisableView() {
        enabled = false;
    }

    public GameObject MainViewObject { get { return null; } }

    public PlayerCarSound Sounds { get { return null; } }

    public void StoreActionForLateUpdate(Action action) {
        _actionsForLateUpdate.Add(action);
    }
    
    /// <summary>
    /// Puts the spawned instance on this view's layer; the foreach covers direct children only, not
    /// deeper descendants.
    /// </summary>
    public void SpawnParticle(GameObject particlePrefab, Vector3 relativePosition) {
        var instance = particlePrefab.Spawn(transform, relativePosition);
        instance.layer = gameObject.layer;
        
        foreach (Transform child in instance.transform) {
            child.gameObject.layer = instance.layer;
        }
        
        instance.SetActive(true);
    }

    public float WidthActual
    {
        get { return Width; }
    }
}
