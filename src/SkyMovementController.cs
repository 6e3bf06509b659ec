using System.Collections;
using UnityEngine;

/// <summary>
/// Movement controller for different sky images.
/// </summary>
public class SkyMovementController : MonoBehaviour {
    #region Constants

    private const float HORIZONTAL_SPAN = 279f;
    private const float VERTICAL_SPAN = 300f;

    private const float m_verticalSpan = HORIZONTAL_SPAN / 93f;

    #endregion


    #region Inspector fields
    [SerializeField]
    private CurvePosition m_referenceCarInSpline;

    [SerializeField]
    private Transform m_sunTransform;
    #endregion

    #region Member fields

    [SerializeField]
    private float m_lerpSpeed = 5f;

    private Transform m_transform;

    private float m_lastRotation = 0;
    private bool m_initialized = false;

    private bool _firstUpdate = true;

    private Vector3 _offset = new Vector3( 0, 0 );

    #endregion

    #region Initialization

    private void Start() {
        // The subscription is never removed in the code shown.
        RRApplication.Instance.onInitializationComplete += HandleInitialization;
    }

    /// <summary>
    /// Initialization in Awake for Start to happen before LateUpdate in order to avoid blocky edges on start.
    /// </summary>
    private void Awake() {
        m_transform = transform;

    }

    public void ApplyOffset(Vector3 offset) {
        _offset = offset;
    }

    #endregion

    private void LateUpdate() {
        if (m_initialized) {

            var rotation = m_referenceCarInSpline.transform.localRotation.eulerAngles;
            OnVerticalRotationUpdate( rotation.x );

            if( !RRApplication.Instance.Configuration.CheatDisableSkyRotation ) {
                OnHorizontalRotationUpdate( rotation.y );
            }

            m_sunTransform.localRotation = Quaternion.Euler( new Vector3( 180f, -rotation.y, 180f ) );
            // Added after both axes have been set, so the offset sits on top of the positions
            // written this frame.
            m_transform.localPosition += new Vector3( _offset.x, _offset.y, 0f );
        }
    }

    public void OnVerticalRotationUpdate( float p_rotation ) {
        // Euler angles come back in 0..360, so anything above VERTICAL_SPAN is wrapped to a
        // negative angle.
        if( p_rotation > VERTICAL_SPAN) {
            p_rotation -= 360f;
        }

        // Angle as a fraction of a full turn; after the wrap above, 10 stays 10/360 while 350
        // becomes -10/360, so a pitch downward and a pitch upward move the sky in opposite
        // directions.
        float t = (p_rotation / 360f);
        var newOffset = ((VERTICAL_SPAN * t * RRApplication.Instance.RaceDataManager.Data.OffsetMultiplier.y) / 15f) % VERTICAL_SPAN;
        var pos = m_transform.localPosition;
        pos.y = newOffset;
        m_transform.localPosition = pos;
    }

    public void OnHorizontalRotationUpdate( float p_rotation ) {
        float rotation;
        // The first frame snaps straight to the heading so the sky does not ease in from zero.
        if( _firstUpdate ) {
            rotation = p_rotation;
            _firstUpdate = false;
        }
        else {
            // LerpAngle takes the short way across the 0/360 seam, so a heading going from 359 to
            // 1 eases by two degrees instead of sweeping back round.
            rotation = Mathf.LerpAngle( m_lastRotation, p_rotation, TimeManager.deltaTime * m_lerpSpeed );
        }

        m_lastRotation = rotation;

        SetPositionForRotation( rotation );
    }

    private void SetPositionForRotation( float p_rotation ) {
        // Rotation is in degrees, but we need (0, 1) - it is inverted so negate it.
        var t = Mathf.Repeat( -p_rotation, 360 ) / 360f;
        // Now just set the position for the rotation.
        var newOffset = HORIZONTAL_SPAN * t;
        var pos = transform.localPosition;
        pos.x = newOffset;

        m_transform.localPosition = pos;

    }

    private void HandleInitialization() {
        StartCoroutine( InitializeLater() );
    }

    private IEnumerator InitializeLater() {
        // Wait for few frames just for things to settle down a bit.
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // Find local car.
        m_referenceCarInSpline = this.GetComponentInParent<PlayerCarTrackView>().Controller.Evaluator;

        // Seeds the eased heading with the car's current one so the first eased frame starts from
        // where the car already points.
        m_lastRotation = m_referenceCarInSpline.transform.localRotation.eulerAngles.y;
        SetPositionForRotation( m_lastRotation );
        // After things have settled down a bit initial values for rotation should be updated and position set correctly.
        m_initialized = true;
    }
}
