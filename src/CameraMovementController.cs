/*
 * Moves and tilts the race camera's local transform in response to the player's car. It follows
 * the car's lateral offset on X, pushes the camera along Z on acceleration, braking and nitro, and
 * yaws and rolls it with the lateral offset. Start applies wide or default aspect settings (start
 * Z, field of view, sky shift) and caches the start pose. The player view is looked up only after
 * application initialization, and LateUpdate stays idle until then and until the player first
 * accelerates. Mirror mode flips the projection matrix horizontally and inverts GL culling around
 * each render; it is re-read after leaving an options view.
 */
using System;
using Branevia.HorizonChase.Misc;
using Branevia.UI.Base;
using UnityEngine;

public class CameraMovementController : MonoBehaviour
{
    /// <summary>
    /// StartZ replaces the camera's local z, Fov goes to the child Camera, and BackgroundZ is added
    /// to the sky object's z.
    /// </summary>
    [Serializable]
    private class AspectRatioSettings
    {
        public float StartZ;
        public float Fov;
        public float BackgroundZ;
    }

    /// <summary>
    /// Above EnableSpeed (km/h), lateral follow fades in over EnableDuration seconds, shaped by
    /// EnableSmoothness. It fades out the same way below that speed. MaxOffset clamps the X shift
    /// and also normalizes both rotations.
    /// </summary>
    [Serializable]
    private class XOffsetSettings
    {
        public bool  Enabled                = true;
        public float EnableSpeed            = 280f;
        public AnimationCurve EnableSmoothness = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public float EnableDuration         = 2f;
        public float OffsetFactor           = 0.07f;
        public float MaxOffset              = 10f;
    }

    /// <summary>
    /// This settings block is shared by the inertia, braking and nitro pushes. EnableForward
    /// applies while accelerating or while nitro is on, and EnableBackward applies after release.
    /// Movement is sampled over normalized time (elapsed/Duration) and scaled by Intensity.
    /// MinSpeed must be strictly exceeded.
    /// </summary>
    [Serializable]
    private class ZOffsetSettings
    {
        public bool EnableForward   = false;
        public bool EnableBackward  = false;
        public float MinSpeed       = 0f;
        public AnimationCurve Movement = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public float Intensity      = 0.4f;
        public float Duration       = 0.4f;
        public float LerpFactor     = 2f;
    }

    /// <summary>
    /// MaxRotation is in degrees. It is reached when the lateral offset magnitude is at least the X
    /// settings' MaxOffset.
    /// </summary>
    [Serializable]
    private class RotationSettings
    {
        public bool Enable;
        public float MaxRotation    = 5f;
    }

    [Header("Aspect Ratio Settings")]
    [SerializeField] private AspectRatioSettings SettingsForDefault;
    [SerializeField] private AspectRatioSettings SettingsForWide;

    [Header("Gameplay Animation Settings")]
    [SerializeField] private XOffsetSettings         m_xOffsetSettings;
    [SerializeField] private ZOffsetSettings         m_InertiaOffsetSettings;
    [SerializeField] private ZOffsetSettings         m_brakingOffsetSettings;
    [SerializeField] private ZOffsetSettings         m_nitroOffsetSettings;
    [SerializeField] private RotationSettings        m_yRotationSettings;
    [SerializeField] private RotationSettings        m_zRotationSettings;



    private PlayerCarTrackView m_playerView;
    private Transform m_transform;

    private Vector3 m_startPosition;

    private Quaternion m_startRotation;

    private Quaternion m_leftRotation;

    private Quaternion m_rightRotation;

    private Quaternion m_leftZRotation;

    private Quaternion m_rightZRotation;

    // X movement variables.
    private bool  m_offsetting;
    /// <summary>
    /// This is the fade position in seconds. It rises while above EnableSpeed (sign +1) and falls
    /// below it (sign -1). It is clamped to [0, EnableDuration] only at each switch.
    /// </summary>
    private float m_lateralOffsetTime;
    private float m_lateralSign;

    // Z movement variables.
    private bool  m_accelerating;
    /// <summary>
    /// This is the time since the last accelerate/release change, shared by the inertia and braking
    /// pushes. The sign is -1 while accelerating and +1 after release.
    /// </summary>
    private float m_accelTime;
    private float m_accelSign;
    /// <summary>
    /// This latch keeps the camera at its start pose until the first acceleration; after that it
    /// never resets.
    /// </summary>
    private bool  m_acceleratedOnce;

    // Nitro effect variables.
    private bool  m_nitroOn;
    private float m_nitroTime;
    private float m_nitroSign;

    private bool m_speedEnabled;

    void Awake()
    {
        // Ensures a CameraStartAnimation exists up the parent chain by adding one beside the
        // nearest parent Animator. An Animator must exist there, or the AddComponent call throws.
        CameraStartAnimation cameraStartAnimation = GetComponentInParent<CameraStartAnimation>();
        if(cameraStartAnimation == null)
        {
            Animator anim = GetComponentInParent<Animator>();
            anim.gameObject.AddComponent<CameraStartAnimation>();
        }
    }

    void Start()
    {
        // m_playerView is set only by Initialize, so LateUpdate returns early until this callback
        // has run.
        RRApplication.Instance.onInitializationComplete += Initialize;

        m_transform = GetComponent<Transform>();

        InitializeAspectRatioSettings();

        m_startPosition = m_transform.localPosition;
        m_startRotation = m_transform.localRotation;

        m_offsetting = false;
        m_lateralOffsetTime = -1f;
        // With time -1 and sign -1, lateral follow stays off until speed first reaches
        // EnableSpeed. At that switch the time is clamped up to 0 and begins rising.
        m_lateralSign = -1f;

        m_accelerating = false;
        // Starting beyond Duration makes ShouldApplyInertiaOffset false until the first
        // acceleration change resets the timer.
        m_accelTime = m_InertiaOffsetSettings.Duration + 1f;
        m_accelSign = 1f;
    }

    void OnEnable()
    {
        UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
    }

    void OnDisable()
    {
        UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
    }

    void OnAfterViewStateChange(string from, string to, int layer, object context)
    {
        // Mirror mode is re-read only when leaving a view whose name starts with OPTIONS, so a
        // toggle made there takes effect on return.
        if (from.StartsWith("OPTIONS"))
        {
            RefreshConfigurations();
        }
    }

    void RefreshConfigurations()
    {
        bool flipped = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(com.branevia.retroracers.model.item.game.extras.ExtraUnlockable.MirrorMode);
        _targetCameraIsFlipped = (flipped);
        if (flipped)
        {
            // The flip always multiplies onto the stored original, so repeated refreshes never
            // double-flip. Negating X reverses triangle winding, which is why OnPreRender inverts
            // culling.
            _targetCamera.projectionMatrix = _targetCameraOriginalProjectionMatrix * Matrix4x4.Scale(new Vector3(-1,1,1));
        }
        else
        {
            _targetCamera.projectionMatrix = _targetCameraOriginalProjectionMatrix;
        }
    }

    private Camera _targetCamera;
    private Matrix4x4 _targetCameraOriginalProjectionMatrix;
    private bool _targetCameraIsFlipped;

    bool _targetGLInvertOriginal;

    void InitializeAspectRatioSettings()
    {
        _targetCamera = GetComponentInChildren<Camera>();

        // The viewport rect is in normalized units, so a full-screen 1×1 rect uses default
        // settings, while a 1×0.5 rect (1 > 0.55) uses wide.
        AspectRatioSettings settings = _targetCamera.rect.width > 1.1f * _targetCamera.rect.height ? SettingsForWide : SettingsForDefault;

        Vector3 position = transform.localPosition;
        position.z = settings.StartZ;
        transform.localPosition = position;

        _targetCamera.fieldOfView = settings.Fov;
        // The original culling flag is captured once so OnPreRender and OnPostRender can restore
        // it around each render.
        _targetGLInvertOriginal = GL.invertCulling;

        // The baseline is captured after the new FOV is set and before RefreshConfigurations, so
        // the stored matrix is unflipped and uses the new field of view.
        _targetCameraOriginalProjectionMatrix = _targetCamera.projectionMatrix;
        RefreshConfigurations();

        // This needs a child named "sky" under the parent. It is shifted along the parent's z by
        // BackgroundZ.
        Transform skyTransform = transform.parent.Find("sky");
        skyTransform.localPosition = skyTransform.localPosition + settings.BackgroundZ * Vector3.forward;
    }

    private void Initialize()
    {
        m_playerView = GetComponentInParent<PlayerCarTrackView>();
    }

    void LateUpdate()
    {
        if (m_playerView == null)
        {
            return;
        }

        // Until the first acceleration the camera holds its start pose; after that every frame
        // runs.
        if (!m_acceleratedOnce && !m_playerView.Controller.IsAccelerating)
        {
            return;
        }
        if (!m_acceleratedOnce)
        {
            m_acceleratedOnce = true;
        }

        m_speedEnabled = m_playerView.Controller.CurrentSpeedKPH >= m_xOffsetSettings.EnableSpeed;

        float xOffset = GetXOffset();
        float zOffset = GetZOffset() + GetNitroOffset();

        // && binds tighter than ||, so nitro's LerpFactor is used when nitro is on with
        // EnableForward or off with EnableBackward; otherwise inertia's is used.
        float lerpFactor = m_nitroOn
                        && m_nitroOffsetSettings.EnableForward
                        || !m_nitroOn
                        && m_nitroOffsetSettings.EnableBackward ? 

                           m_nitroOffsetSettings.LerpFactor : m_InertiaOffsetSettings.LerpFactor;

        Vector3    newPosition     = m_transform.localPosition;
        newPosition.x     = xOffset + m_startPosition.x;
        // X is set outright, since its smoothing comes from the fade curve, while Z eases toward
        // its target. A factor of 2 at 60 fps covers about 3.3% of the remaining gap per frame.
        newPosition.z     = Mathf.Lerp(newPosition.z, zOffset + m_startPosition.z, TimeManager.deltaTime * lerpFactor);
        m_transform.localPosition = newPosition;

        // Yaw uses the negated offset and roll the raw one, so the two tilt in opposite senses for
        // the same offset.
        Quaternion yRot = GetYRotation(-m_playerView.LateralOffset);
        Quaternion zRot = GetZRotation(m_playerView.LateralOffset);
        // Yaw and then roll are applied on top of the start rotation. The result is eased in at a
        // fixed factor of 4 × deltaTime.
        Quaternion newRotation = zRot * yRot * m_startRotation;
        m_transform.localRotation = Quaternion.Lerp(m_transform.localRotation, newRotation, TimeManager.deltaTime * 4);

    }

    // X movement based on a connected vehicle's lateral movement.
    float GetXOffset()
    {
        if(!m_xOffsetSettings.Enabled) 
        {
            return 0f;
        }

        // Clamping on each switch makes the fade resume from its current point. With
        // EnableDuration 2, dropping below speed after 3 s above it clamps the time to 2 and fades
        // out over 2 s.
        if (m_offsetting != m_speedEnabled)
        {
            m_offsetting = m_speedEnabled;
            m_lateralOffsetTime = Mathf.Clamp(m_lateralOffsetTime, 0f, m_xOffsetSettings.EnableDuration);
            m_lateralSign = m_offsetting ? 1f : -1f;
        }

        float baseOffset    = -m_playerView.LateralOffset * m_xOffsetSettings.OffsetFactor;
        float interpolation = m_xOffsetSettings.EnableSmoothness.Evaluate(m_lateralOffsetTime / m_xOffsetSettings.EnableDuration);

        m_lateralOffsetTime += TimeManager.deltaTime * m_lateralSign;
        // A LateralOffset of 50 with OffsetFactor 0.07 gives -3.5. At full fade that is -3.5,
        // which lies inside ±10.
        return Mathf.Clamp(interpolation * baseOffset, -m_xOffsetSettings.MaxOffset, m_xOffsetSettings.MaxOffset);
    }

    // Z movement based on acceleration.
    float GetZOffset()
    {
        // Any change of acceleration state restarts the timer and flips the direction of the push.
        if (m_accelerating != m_playerView.Controller.IsAccelerating)
        {
            m_accelerating  = m_playerView.Controller.IsAccelerating;
            m_accelTime     = 0f;
            m_accelSign     = m_accelerating ? -1f : 1f;
        }

        ZOffsetSettings   settings;
        // Braking takes priority over inertia. Both read m_accelTime, so the braking window starts
        // at the last accelerate/release change.
        if (ShouldApplyBrakingOffset())
        {
            settings = m_brakingOffsetSettings;
        }
        else if (ShouldApplyInertiaOffset())
        {
            settings = m_InertiaOffsetSettings;
        }
        else
        {
            return 0f;
        }

        

        // With Intensity 0.4 and the default constant-1 curve, the offset is -0.4 while
        // accelerating and +0.4 after release.
        float zOffset = m_accelSign * settings.Intensity * settings.Movement.Evaluate(m_accelTime / settings.Duration);
        // The timer can end just past Duration. The matching ShouldApply check then fails and the
        // offset drops to 0, softened by the Z lerp.
        if (m_accelTime < settings.Duration)
        {
            m_accelTime += TimeManager.deltaTime;
        }

        return zOffset;
    }

    void OnPreRender()
    {
        if (_targetCameraIsFlipped)
        {
            // Culling is inverted only while flipped, and OnPostRender restores it so later
            // renders use the original setting.
            GL.invertCulling = !_targetGLInvertOriginal;
        }
        else
        {
            GL.invertCulling = _targetGLInvertOriginal;
        }
    }
    void OnPostRender()
    {
        if (_targetCameraIsFlipped)
        {
            GL.invertCulling = _targetGLInvertOriginal;
        }
    }

    // Z movement based on nitro.
    float GetNitroOffset()
    {
        // This follows the same pattern as the Z push, with its own timer. The sign is -1 while
        // nitro is on.
        if (m_nitroOn != m_playerView.Controller.IsNitroOn)
        {
            m_nitroOn  =  m_playerView.Controller.IsNitroOn;
            m_nitroTime     = 0f;
            m_nitroSign     = m_nitroOn ? -1f : 1f;
        }

        if(!ShouldApplyNitroOffset())
        {
            return 0f;
        }

        float zOffset = m_nitroSign * m_nitroOffsetSettings.Intensity * m_nitroOffsetSettings.Movement.Evaluate(m_nitroTime / m_nitroOffsetSettings.Duration);
            
        if (m_nitroTime < m_nitroOffsetSettings.Duration)
        {
            m_nitroTime += TimeManager.deltaTime;
        }

        return zOffset;
    }

    Quaternion GetYRotation(float p_offset)
    {
        if (!m_yRotationSettings.Enable)
        {
            return Quaternion.Euler(0, 0, 0);
        }

        // An offset of -5 with MaxOffset 10 gives -0.5 × 5° = -2.5°. That is then scaled by the
        // same speed fade as the X follow.
        float rot = Mathf.Clamp((p_offset) / m_xOffsetSettings.MaxOffset, -1f, 1f) * m_yRotationSettings.MaxRotation;
        float interpolation = m_xOffsetSettings.EnableSmoothness.Evaluate(m_lateralOffsetTime / m_xOffsetSettings.EnableDuration);

        return Quaternion.Euler(0, rot * interpolation, 0);
    }

    Quaternion GetZRotation(float p_offset)
    {
        if (!m_zRotationSettings.Enable)
        {
            return Quaternion.Euler(0, 0, 0);
        }

        float rot = Mathf.Clamp((p_offset) / m_xOffsetSettings.MaxOffset, -1f, 1f) * m_zRotationSettings.MaxRotation;
        float interpolation = m_xOffsetSettings.EnableSmoothness.Evaluate(m_lateralOffsetTime / m_xOffsetSettings.EnableDuration);

        return Quaternion.Euler(0, 0, rot * interpolation);
    }

    /// <summary>
    /// Every check must pass, and a push running past its Duration stops applying.
    /// </summary>
    bool ShouldApplyInertiaOffset()
    {
        if (m_accelerating && !m_InertiaOffsetSettings.EnableForward)
        {
            return false;
        }

        if (!m_accelerating && !m_InertiaOffsetSettings.EnableBackward)
        {
            return false;
        }

        if (m_accelTime > m_InertiaOffsetSettings.Duration)
        {
            return false;
        }

        if (m_playerView.Controller.CurrentSpeedKPH <= m_InertiaOffsetSettings.MinSpeed)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Braking reads the engine's IsBraking flag and applies only through EnableBackward.
    /// </summary>
    bool ShouldApplyBrakingOffset()
    {
        if(!m_playerView.Controller.CarEngine.IsBraking)
        {
            return false;
        }

        if(!m_brakingOffsetSettings.EnableBackward)
        {
            return false;
        }

        if(m_accelTime > m_brakingOffsetSettings.Duration)
        {
            return false;
        }

        if(m_playerView.Controller.CurrentSpeedKPH <= m_brakingOffsetSettings.MinSpeed)
        {
            return false;
        }

        return true;
    }

    bool ShouldApplyNitroOffset()
    {
        if(m_nitroOn && !m_nitroOffsetSettings.EnableForward)
        {
            return false;
        }

        if(!m_nitroOn && !m_nitroOffsetSettings.EnableBackward)
        {
            return false;
        }

        if(m_nitroTime > m_nitroOffsetSettings.Duration)
        {
            return false;
        }

        if(m_playerView.Controller.CurrentSpeedKPH <= m_nitroOffsetSettings.MinSpeed)
        {
            return false;
        }

        return true;
    }
}
