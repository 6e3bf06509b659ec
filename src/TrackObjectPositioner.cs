/*
 * Places an object along the track's path nodes each frame. OnEnable picks the last three nodes
 * and registers for the late-update pass; WorkerUpdate derives a z distance from the last position
 * and m_lastOffset, slides the three-node window so z lies between the first two nodes, and stores
 * an interpolated position as pending. MainLateUpdate applies pending position, rotation and
 * scale, then caches the track orientation. On the first late update after enabling, the object is
 * moved to a fixed far point, overriding what was applied.
 */
using UnityEngine;
using UnityEngine.Jobs;
using UObject = UnityEngine.Object;

using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Jobs;

public abstract class TrackObjectPositioner : MonoBehaviour, IUpdateable, ITransformUpdateable
{
    protected TrackNode _node1;
    /// <summary>
    /// These starting indexes are replaced by StartNodeIndexes when Setup runs.
    /// </summary>
    protected int m_node1index = 48;

    protected TrackNode _node2;
    protected int m_node2index = 49;

    protected TrackNode _node3;
    protected int m_node3index = 49;


    protected Vector3 _node1Position = new Vector3();
    protected Vector3 _node2Position = new Vector3();
    protected Vector3 _node3Position = new Vector3();

    protected Transform m_transform;

    public TrackManager Track { get; set; }

    protected float m_lastOffset;
    public float OffsetToPlayer
    {
        get { return m_lastOffset; }
    }
    /// <summary>
    /// Result of the latest CheckNodeConsistency call, read by GetObjectPosition.
    /// </summary>
    protected bool _nodeConsistency;
    protected bool EnabledThisFrame;

    /// <summary>
    /// Position from the previous worker pass; its z is the base for the next distance.
    /// </summary>
    protected Vector3 _lastPosition = new Vector3();
    /// <summary>
    /// Vector3.zero in the pending position or scale means nothing to apply, so an exact zero is
    /// never applied through UpdateTransform.
    /// </summary>
    protected Vector3 _positionToSet = new Vector3();
    protected Vector3 _scaleToSet = new Vector3();
    protected bool _setRotation;
    protected Quaternion _rotationToSet;
    public Quaternion LastLocalTrackOrientation;

    /// <summary>
    /// Subclasses return false to keep MainLateUpdate from applying pending values, leaving them
    /// for the TransformAccess overload.
    /// </summary>
    protected virtual bool _updateTransformOnLateUpdate { get { return true; } }

    protected virtual void OnEnable()
    {
        m_transform = transform;
        if (Track == null)
            Track = RRApplication.Instance.Tracks[0];
        Setup();
        UpdateableManager.Register(this, EUpdateMode.MainLateUpdate);
        EnabledThisFrame = true;
    }

    protected virtual void OnDisable()
    {
        UpdateableManager.Unregister(this);
        JobsManager.Unregister(this);
    }

    protected virtual void Setup()
    {
        m_transform = transform;

        m_transform.position = Track.GetLastPathNode().CurrentPosition;
        _lastPosition = m_transform.position;

        StartNodeIndexes();
        UpdateNodeTransforms();
    }

    public virtual void MainUpdate()
    {
    }

    public virtual void MainFixedUpdate()
    {
    }


    protected void UpdateTransform()
    {
        if (_positionToSet != Vector3.zero)
        {
            m_transform.localPosition = _positionToSet;
            _positionToSet = Vector3.zero;
        }
        if (_setRotation)
        {
            m_transform.localRotation = _rotationToSet;
            _setRotation = false;
        }
        if (_scaleToSet != Vector3.zero)
        {
            m_transform.localScale = _scaleToSet;
            _scaleToSet = Vector3.zero;
        }
    }

    /// <summary>
    /// Same as the overload above, but writes through a TransformAccess for job-based transform
    /// updates.
    /// </summary>
    protected void UpdateTransform(TransformAccess transformAccess)
    {
        if (_positionToSet != Vector3.zero)
        {
            transformAccess.localPosition = _positionToSet;
            _positionToSet = Vector3.zero;
        }
        if (_setRotation)
        {
            transformAccess.localRotation = _rotationToSet;
            _setRotation = false;
        }
        if (_scaleToSet != Vector3.zero)
        {
            transformAccess.localScale = _scaleToSet;
            _scaleToSet = Vector3.zero;
        }
    }

    public virtual void MainLateUpdate()
    {
        if (_updateTransformOnLateUpdate)
            UpdateTransform();

		if (EnabledThisFrame == true)
		{
			m_transform.position = new Vector3(1000f, 1000f, 1000f);
			EnabledThisFrame = false;
		}

        LastLocalTrackOrientation = GetLocalTrackOrientation();
    }

    public virtual void WorkerUpdate(float deltaTime)
    {
        // The window must be checked and moved before SetPosition interpolates within it.
        _nodeConsistency = CheckNodeConsistency(UpdateOffset());
        InternalUpdate(deltaTime);
    }

    protected void InternalUpdate(float deltaTime)
    {
        if (RRApplication.Instance == null || RRApplication.Instance.Game == null)
            return;
        if (!RRApplication.Instance.Game.HasResultShown)
        {
            SetPosition(m_lastOffset, deltaTime);
        }
        // Whatever is pending becomes the base for the next frame's z.
        _lastPosition = _positionToSet;
    }

    /// <summary>
    /// Fraction of the way from node1 to node2 along z: nodes at 10 and 20 with z = 15 give 0.5.
    /// Values outside 0..1 are clamped by the Lerp calls that use it.
    /// </summary>
    protected float GetFactor(float z)
    {
        return ((z - _node1.CurrentPosition.z) / (_node2.CurrentPosition.z - _node1.CurrentPosition.z));
    }

    protected virtual void SetPosition(float p_offset, float deltaTime, bool p_shouldLerp = true)
    {
        // Steps back from the last z by the offset converted with TRACK_TO_METERS_RATIO.
        float hidingDistance = _lastPosition.z - p_offset * TrackManager.TRACK_TO_METERS_RATIO;

        var objPosition = GetObjectPosition(hidingDistance);
        // Only x and y come from the interpolation; z is always this distance, even when
        // GetObjectPosition returns its far point.
        objPosition.z = hidingDistance;


        _positionToSet = objPosition;
    }

    protected virtual float UpdateOffset()
    {
        return _lastPosition.z - m_lastOffset * TrackManager.TRACK_TO_METERS_RATIO;
    }

    internal virtual Vector3 GetObjectPosition(float p_z)
    {
        // Without a valid window the object goes to the same far point used on the first late
        // update.
        if (!_nodeConsistency)
            return new Vector3(1000f, 1000f, 1000f);

        float factor = GetFactor(p_z);
        return Vector3.Lerp(_node1.CurrentPosition, _node2.CurrentPosition, factor);
    }

    protected float GetLocalSlopeAngle()
    {
        Vector3 direction = _node2.CurrentPosition - _node1.CurrentPosition;
        // Pitch in degrees of the node1-to-node2 segment from its y and z only: a step of (0, 1,
        // 1) gives 45.
        return Mathf.Atan2(direction.y, direction.z) * Mathf.Rad2Deg;
    }

    protected Quaternion GetLocalTrackOrientation(bool horizontalOnly = false)
    {
        Vector3 directionFromNodeMinusTwoToNodeMinusOne = _node2.CurrentPosition - _node1.CurrentPosition;
        // horizontalOnly drops height, leaving a yaw-only rotation.
        if (horizontalOnly) directionFromNodeMinusTwoToNodeMinusOne.y = 0;
        Quaternion targetFromNodeMinusTwoToNodeMinusOne = Quaternion.LookRotation(directionFromNodeMinusTwoToNodeMinusOne);

        float hidingDistance = _lastPosition.z;
        if (ReferenceEquals(_node3, null))
        {
            //it's the last node, so we can't lerp towards a node ahead, so just return this orientation
            return targetFromNodeMinusTwoToNodeMinusOne;
        }

        Vector3 directionFromNodeMinusOneToNodeThis = _node3.CurrentPosition - _node2.CurrentPosition;
        if (horizontalOnly) directionFromNodeMinusOneToNodeThis.y = 0;
        // Blends from this segment's heading towards the next one's as _lastPosition.z moves from
        // node1 to node2.
        float factor = GetFactor(hidingDistance);

        Quaternion targetFromNodeMinusOneToNodeThis = Quaternion.LookRotation(directionFromNodeMinusOneToNodeThis);
        Quaternion target1 = Quaternion.Lerp(targetFromNodeMinusTwoToNodeMinusOne, targetFromNodeMinusOneToNodeThis, factor);

        return target1;
    }


    protected void UpdateNodeTransforms()
    {
        _node1 = Track.GetPathNode(m_node1index);
        _node2 = Track.GetPathNode(m_node2index);
        _node3 = Track.GetPathNode(m_node3index);
    }

    protected void StartNodeIndexes()
    {
        // The window starts with node3 at the final path node.
        m_node3index = Track.GetPathNodeCount() - 1;
        m_node2index = m_node3index - 1;
        m_node1index = m_node2index - 1;
        UpdateNodeTransforms();
    }

    protected void DecreaseNodeIndexes()
    {
        m_node1index--;
        m_node2index--;
        m_node3index--;
        UpdateNodeTransforms();
    }

    protected void IncreaseNodeIndexes()
    {
        m_node1index++;
        m_node2index++;
        m_node3index++;
        UpdateNodeTransforms();
    }

    protected virtual bool CheckNodeConsistency(float p_z)
    {
        // Fails when a node is missing or z lies before node 0; GetObjectPosition then uses the
        // far point.
        if (_node1 == null || _node2 == null)
            return false;
        if (p_z < Track.GetPathNode(0).CurrentPosition.z)
            return false;


        // Walks the window back until node1 is at or before z.
        while (p_z < _node1.CurrentPosition.z)
        {
            DecreaseNodeIndexes();
        }

        // Walks forward while z is past node2, stopping once z exceeds 250 or node3 is null.
        while (p_z > _node2.CurrentPosition.z && p_z <= 250f && _node3 != null)
        {
            IncreaseNodeIndexes();
        }
        // Returns true even when the forward walk stopped early; a z past node2 then clamps to
        // node2 in the Lerp.
        return true;
    }

    public virtual void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
    {

    }

    public Transform Transform => transform;
}
