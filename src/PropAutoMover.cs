/*
 * Moves a pooled track prop toward the player and places it on the track. ReactivateProp binds a
 * PropData, shrinks the prop and registers it for job-driven transform updates. The worker
 * callbacks then advance the prop by the car's speed, grow its scale as it nears, ease its
 * rotation toward the track, and set its position from its spline percentage plus a fixed sideways
 * offset. MainLateUpdate pools the prop once its node check fails and turns its collider on when
 * it gets close. SetOffsetX picks the side, the offset and the yaw.
 */
using UnityEngine;
using UnityEngine.Jobs;

public class PropAutoMover : TrackObjectPositioner
{
    [SerializeField]
    private RotationWise m_rotationTreatment;

    [Range(0f,1f)]
    public float FaceTrackHorizontalFactor;
    [Range(0f,1f)]
    public float FaceTrackVerticalFactor;
    private Quaternion _originalRotation;
    
    private PropPosition m_propPosition;
    public float m_originalOffsetX;
    public PropCollidable m_collider;
    public bool m_inUse;
    private float m_scale;
    public PropData m_data;
    public string Name;

    protected override bool _updateTransformOnLateUpdate => false;
    public float PropFilterCurvatureFactor = 1f;

    public System.Action<bool> OnPropActivate;
    private GameObject _shadow;

    /// <summary>
    /// A zero value is stored as one, so an unset scale leaves the prop at full size instead of
    /// collapsing it.
    /// </summary>
    public Vector3 PropScale
    {
        get { return m_propScale; }
        set
        {
            if (value == Vector3.zero)
            {
                m_propScale = Vector3.one;
            }
            else
            {
                m_propScale = value;
            }
        }
    }
    private Quaternion _lastTrackOrientation = Quaternion.identity;
    private Vector3 m_propScale = Vector3.one;
    /// <summary>
    /// While true, the next SetPosition takes the target x directly instead of easing toward it
    /// from the last x.
    /// </summary>
    private bool _firstTime = true;

    private bool _hasCollider;
    private bool _setColliderActive;
    private bool _isRetroModeEnabled;
    private bool _colliderActive;

    private void Awake()
    {
        if (PropScale == Vector3.zero)
        {
            PropScale = Vector3.one;
        }
        
        Name = this.transform.name;
        m_transform = this.transform;
        m_collider = this.gameObject.GetComponent<PropCollidable>();
        if (m_collider != null)
        {
            m_collider.PropAutoMover = this;
        }
        _hasCollider = m_collider != null;
    }

    private void Start()
    {
        _isRetroModeEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(com.branevia.retroracers.model.item.game.extras.ExtraUnlockable.RetroMode);
    }
    
    /// <summary>
    /// Ignored while the prop is already in use. The scale starts at zero and the transform at 0.1
    /// so the prop grows in from a distance, and the collider is switched off until MainLateUpdate
    /// enables it.
    /// </summary>
    public void ReactivateProp(PropData p_data)
    {
        if (m_inUse)
        {
            return;
        }
        
        m_data = p_data;

        m_scale = 0f;
        m_inUse = true;
        this.enabled = true;
        
        StartNodeIndexes();
        this.m_transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        UpdateNodeTransforms();
        this.OnPropActivate.SafeCall(true);
        this.gameObject.BroadcastMessage("PropReactivated", SendMessageOptions.DontRequireReceiver);

        _lastPosition = this.transform.position;
        _nodeConsistency = CheckNodeConsistency(UpdateOffset());
        
        if (_hasCollider)
        {
            m_collider.SetCollider(false);
        }

        _firstTime = true;

        Branevia.HorizonChase.Jobs.JobsManager.RegisterTransform(this, Branevia.HorizonChase.Manager.EUpdateOrder.Props, Track.PlayerId);
    }
    
    public override void MainLateUpdate()
    {
        if (!m_inUse)
        {
            return;
        }

        if (!_nodeConsistency)
        {
            ReturnToPool();
            return;
        }
        
        base.MainLateUpdate();

        // The collider is turned on at most once per use. This happens after the prop passes
        // Track.ZToStartColliding, and only if it is not marked far from the track; at that point
        // the prop is also registered for spline collision.
        if (_lastPosition.z < Track.ZToStartColliding && _hasCollider && !m_collider.enabled)
        {
            if (!_colliderActive)
            {
                if (!m_collider.IsFarFromTrack)
                {
                    m_collider.SetCollider(true);

                    Branevia.HorizonChase.Manager.SplineCollisionManager.Instance.RegisterProp(this);

                    _colliderActive = true;
                }
            }
        }
    }

    public override void WorkerTransformUpdate(float deltaTime, UnityEngine.Jobs.TransformAccess transformAccess)
    {
        if (!m_inUse)
        {
            return;
        }

        CalculatePosition(deltaTime);
        UpdateTransform(transformAccess);
    }

   
    public override void WorkerUpdate(float deltaTime)
    {
        CalculatePosition(deltaTime);
    }

    private void CalculatePosition(float deltaTime)
    {
        if (!m_inUse)
        {
            return;
        }
        
        m_lastOffset = Track.PlayerCar.CurrentSpeed * deltaTime * 0.108f;
        base.WorkerUpdate(deltaTime);
        
        //PropScale BEGIN ()

        if (m_scale < 1f)
        {
            float _start = 1.3f;
            float _end = this.m_data.FastSpawnScale ? 0.85f : 0.3f;
            // Scale runs from 0 at depth 325 to 1 at depth 75, or at 212.5 with FastSpawnScale,
            // and InverseLerp clamps it. Example: z of 250 without fast spawn maps 1.0 to
            // (1.3-1.0)/(1.3-0.3) = 0.3. Once the scale reaches 1, it is no longer recomputed.
            m_scale = Mathf.InverseLerp(_start, _end, _lastPosition.z * 0.004f);
            _scaleToSet = m_scale * PropScale;
        }

        // PropScale END ()

        bool hasHorizontalRotation = FaceTrackHorizontalFactor > 0.01f;
        bool hasVerticalRotation = FaceTrackVerticalFactor > 0.01f;

        if (hasHorizontalRotation || hasVerticalRotation)
        {
            Quaternion target = Quaternion.identity;
            
            if (hasHorizontalRotation)
            {
                Quaternion tilt = GetLocalTrackOrientation(true);
                target = Quaternion.Lerp(target, tilt, FaceTrackHorizontalFactor);
            }

            if (hasVerticalRotation)
            {
                float slopeAngle = GetLocalSlopeAngle();
                target *= Quaternion.AngleAxis(slopeAngle * FaceTrackVerticalFactor, _originalRotation * Vector3.left);
            }
            
            // Eases the stored rotation toward the original yaw combined with the track target, at
            // a rate of 13 per second; at 60 frames per second each step covers about 0.22 of the
            // gap.
            _rotationToSet = _lastTrackOrientation = Quaternion.Lerp(_lastTrackOrientation, _originalRotation * target, 13f * deltaTime);
            
            _setRotation = true;
        }
    }
    
    /// <summary>
    /// A prop with no data counts as consistent. Otherwise, both the base node check and the car
    /// sampler's start-to-end percentage window must accept the prop.
    /// </summary>
    protected override bool CheckNodeConsistency(float p_z)
    {
        if (m_data == null)
        {
            return true;
        }

        if (!base.CheckNodeConsistency(p_z))
        {
            return false;
        }

        if (!PercentageUtils.IsInBetween(m_data.SplinePercentage, Track.PlayerCar.Sampler.TrackStartPercent, Track.PlayerCar.Sampler.TrackEndPercent))
        {
            return false;
        }

        return true;
    }

    protected override void SetPosition(float p_offset, float deltaTime, bool p_shouldLerp = true)
    {
        if (!m_inUse)
        {
            return;
        }

        float relativePercent = PercentageUtils.GetRelativePercentage(m_data.SplinePercentage, Track.PlayerCar.Sampler.TrackStartPercent, Track.PlayerCar.Sampler.TrackEndPercent);
        
        Vector3 point = Track.GetOffsetCalculator().GetPositionByPercent(relativePercent);
        
        /// Calculate X Position
        
        float offset = point.x + m_originalOffsetX;
        
        if (!_firstTime)
        {
            float baseLerpFactor = 20;
            
            float absolutePlayerOriginalCurv = Mathf.Abs(Track.PlayerCar.Evaluator.GetCurrentFilteredCurvatureHorizontal());
            // The ease speed grows with the car's filtered curvature: a curvature up to 0.2 gives
            // a factor of 0.5 (base 10), and 2 or more gives 5 (base 100). Lerp clamps, so a
            // factor times delta time of 1 or more snaps straight to the target.
            float smoothedCurveBasedSpeedFactor = Mathf.Lerp(0.5f, 5f, Mathf.Pow(Mathf.InverseLerp(0.2f, 2f, absolutePlayerOriginalCurv), 0.3f));
            baseLerpFactor *= smoothedCurveBasedSpeedFactor;
            baseLerpFactor *= PropFilterCurvatureFactor;
            
            offset = Mathf.Lerp(_lastPosition.x, offset, baseLerpFactor * deltaTime);
        }

        _firstTime = false;

        /// Calculate Z Position

        if (_isRetroModeEnabled)
        {
            // Retro mode snaps the depth down to a multiple of 5, so props move in steps: 12.3
            // becomes 10 and -3 becomes -5.
            point.z -= Mathf.Repeat(point.z, 5f);
        }

        point = new Vector3(offset, point.y, point.z);

        _positionToSet = point;
    }

    /// <summary>
    /// Acts only on a prop in use. It parks the prop far away, recycles it, raises OnPropActivate
    /// with false, and removes it from the update, job and spline collision managers.
    /// </summary>
    private void ReturnToPool()
    {
        if (m_inUse)
        {   
            m_inUse = false;
            this.enabled = false;
            m_data = null;
            
            if (_hasCollider)
                m_collider.ObjectReturnedToPool();
            
            m_transform.position = new Vector3(1000f, 1000f, 1000f);
            
            this.Recycle();
            
            this.OnPropActivate.SafeCall(false);
            
            if (_shadow != null)
                _shadow.SetActive(false);
            
            Branevia.HorizonChase.Manager.UpdateableManager.Unregister(this);
            Branevia.HorizonChase.Jobs.JobsManager.UnregisterTransform(this);

            Branevia.HorizonChase.Manager.SplineCollisionManager.Instance.UnRegisterProp(this);
            _colliderActive = false;
        }
    }

    /// <summary>
    /// Returns the signed offset it stored. It resets _firstTime so the next placement is not eased
    /// from an old x; SetPosition itself returns at once unless the prop is in use.
    /// </summary>
    public float SetOffsetX(PropPosition p_position, float p_offsetX)
    {
        m_propPosition = p_position;
        SetOriginalOffset(p_offsetX, CheckOriginalOffsetSign());
        TurnRotationToTrack();

        _firstTime = true;
        
        SetPosition(0f, 999f, false);
        
        return m_originalOffsetX;
    }
    
    /// <summary>
    /// Sets yaw only: Static keeps 0, SideDependent turns left-side props by 180, FrontBackRandom
    /// gives left-side props 0 or 180 at random, and Random uses any angle. The result becomes the
    /// base for the later track-facing rotation.
    /// </summary>
    private void TurnRotationToTrack()
    {
        float val = 0f;
        switch (m_rotationTreatment)
        {
            case RotationWise.Random:
                val = UnityEngine.Random.value * 360f;
                break;
            case RotationWise.SideDependent:
                if(m_propPosition.Equals(PropPosition.Left))
                    val = 180f;
                break;
            case RotationWise.FrontBackRandom:
                if(m_propPosition.Equals(PropPosition.Left))
                    val = Mathf.RoundToInt(UnityEngine.Random.value) * 180f;
                break;
        }
        this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, val, this.transform.localEulerAngles.z);
        
        
        _originalRotation = _lastTrackOrientation = transform.localRotation;
    }

    /// <summary>
    /// Both picks either side with equal chance; any other position gets 0 and a warning, which
    /// puts the prop on the centre line.
    /// </summary>
    private int CheckOriginalOffsetSign()
    {
        switch (m_propPosition)
        {
            case PropPosition.Left:
                return -1;
            case PropPosition.Right:
                return 1;
            case PropPosition.Center:
                return 0;
            case PropPosition.Both:
                return UnityEngine.Random.value < 0.5f ? 1 : -1;
            default:
                Debug.LogWarning("CheckOriginalOffsetSign not implemented for RandomLane. Returning zero.");
                return 0;
        }
    }

    private void SetOriginalOffset(float p_offsetX, int p_multiplier)
    {
        // Example: a module distance of 3 with an offset of 2 on the left side gives (3 + 2 ×
        // 1.527) × -1 = -6.054; a centre prop always ends at 0.
        m_originalOffsetX = Track.GetPropModuleDistanceFromTrack();
        m_originalOffsetX += p_offsetX * 1.527f;
        m_originalOffsetX *= p_multiplier;
    }

    /// <summary>
    /// A collected prop is marked so it does not spawn again on this track.
    /// </summary>
    internal void SetCollectedFlag(bool p_collected)
    {
        m_data.SetShouldSpawn(Track, !p_collected);
    }

    private enum RotationWise
    {
        Static,
        SideDependent,
        Random,
        FrontBackRandom
    }
}
