/*
 * Switches a prop's Unity colliders on or off and, on each job tick, rewrites one ColliderData
 * record per collider from the owning PropAutoMover's spline position and sideways offset. Awake
 * caches the colliders and their shape sizes in arrays indexed like _colliders. SetState is the
 * single switch for both the colliders and this component, and it refuses to turn on a prop marked
 * far from the track. A hit keeps the colliders on and blocks SetCollider until
 * ObjectReturnedToPool clears the hit.
 */
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.Jobs;

public class PropCollidable : Collidable
{
    public PropAutoMover PropAutoMover { get; set; }
    protected override void Awake() 
    {
        base.Awake();
        this._colliders = base.GetComponents<Collider>();
        this.MeshRenderer = base.GetComponent<MeshRenderer>();
        // m_state is forced to true first so that the SetState(false) that follows is not skipped
        // by its no-change check and really disables the colliders.
        this.m_state = true;
        this.SetState(false);
        this.InitColliderDatas();
    }

    private void OnDestroy()
    {
        JobsManager.UnregisterTransform(this);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        JobsManager.RegisterTransform(this, EUpdateOrder.Collidable, 0);
    }

    /// <summary>
    /// Box, sphere and capsule colliders each fill their own arrays; any other collider type gets a
    /// ColliderData with only the prop flag and the index set.
    /// </summary>
    private void InitColliderDatas()
    {
        this.ColliderData = new ColliderData[this._colliders.Length];
        ColliderCenter = new Vector3[_colliders.Length];
        BoxSize = new Vector3[_colliders.Length];
        ColliderRadius = new float[_colliders.Length];
        CapsuleHeight = new float[_colliders.Length];
        CapsuleDirection = new int[_colliders.Length];
        CapsuleCenterA = new Vector3[_colliders.Length];
        CapsuleCenterB = new Vector3[_colliders.Length];
        
        for (int i = 0; i < this.ColliderData.Length; i++)
        {
            this.ColliderData[i] = new ColliderData();
            this.ColliderData[i].IsProp = true;
            this.ColliderData[i].PropColliderIndex = i;
            
            var box = _colliders[i] as BoxCollider;
            if (box == null)
            {
                var sphere = _colliders[i] as SphereCollider;
                if (sphere == null)
                {
                    var capsule = _colliders[i] as CapsuleCollider;
                    if (capsule != null)
                    {
                        this.ColliderData[i].CollType = global::ColliderData.ColliderType.Capsule;
                        this.ColliderData[i].CapsuleDirection = capsule.direction;
                        ColliderRadius[i] = capsule.radius;
                        CapsuleHeight[i] = capsule.height;
                        CapsuleDirection[i] = capsule.direction;
                        ColliderCenter[i] = capsule.center;
                        GetCapsuleCenters(capsule, out CapsuleCenterA[i], out CapsuleCenterB[i]);
                    }
                }
                else
                {
                    this.ColliderData[i].CollType = global::ColliderData.ColliderType.Sphere;
                    ColliderCenter[i] = sphere.center;
                    ColliderRadius[i] = sphere.radius;
                }
            }
            else
            {
                this.ColliderData[i].CollType = global::ColliderData.ColliderType.Box;
                ColliderCenter[i] = box.center;
                BoxSize[i] = box.size;
            }
        }
    }
    
    /// <summary>
    /// Returns the points half the height from the centre along the capsule's axis, where direction
    /// 0, 1 and 2 mean x, y and z. Example: centre (0,0,0), height 2 and direction 1 give (0,1,0)
    /// and (0,-1,0).
    /// </summary>
    public static void GetCapsuleCenters(CapsuleCollider capsule, out Vector3 centerA, out Vector3 centerB)
    {
        Vector3 axis = (capsule.direction == 0) ? Vector3.right : (capsule.direction == 1) ? Vector3.up : Vector3.forward; 
        Vector3 topCenter = capsule.center + 0.5f * axis * capsule.height;
        Vector3 bottomCenter = capsule.center - 0.5f * axis * capsule.height;
        centerA = topCenter;
        centerB = bottomCenter;
    }
    
    
    /// <summary>
    /// Clears the hit flag and turns the colliders off for the next use.
    /// </summary>
    public virtual void ObjectReturnedToPool()
    {
        this.m_justCollided = false;
        this.SetState(false);
    }
    /// <summary>
    /// Leaves the colliders on and sets m_justCollided, so SetCollider is ignored until the prop is
    /// pooled.
    /// </summary>
    public override void Collided()
    {
        this.m_justCollided = true;
        this.SetState(true);
    }
    public virtual void SetCollider(bool p_enabled)
    {
        if (!this.m_justCollided)
        {
            this.SetState(p_enabled);
        }
    }
    private void SetState(bool p_state)
    {
        if(this.m_state == p_state)
            return;

        // A prop far from the track can be turned off but never on.
        if (p_state)
        {
            if (IsFarFromTrack)
            {
                return;
            }
        }
        
        this.m_state = p_state;

        for(int i = 0; i < this._colliders.Length; i++)
        {
            Collider col;
            if((col = this._colliders[i]) == null)
                continue;

            col.enabled = this.m_state;
        }
        
        //if the object is returned to pool, then there is no need to call update anymore
        this.enabled = p_state;
    }

    public Collider[] _colliders;
    public bool m_state;
    public bool IsFarFromTrack;
    public ColliderData[] ColliderData { get; set; }
    public MeshRenderer MeshRenderer { get; private set; }
    public Vector3[] ColliderCenter;
    public Vector3[] BoxSize;
    public Vector3[] CapsuleCenterA;
    public Vector3[] CapsuleCenterB;
    public float[] ColliderRadius;
    public float[] CapsuleHeight;
    public int[] CapsuleDirection;
    protected bool m_justCollided;
    private bool m_initialized;
    public TransformAccess _transformAccess;

    public override void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
    {
        _transformAccess = transformAccess;
        UpdateColliderData(transformAccess);
    }

    /// <summary>
    /// Does nothing without an owning mover, or while that mover is out of use. The spline
    /// percentage is scaled by SplineCollisionManager.AproxLength. Only the x and z parts of the
    /// centres and sizes are passed, together with the transform's rotation and yaw.
    /// </summary>
    public void UpdateColliderData(TransformAccess transformAccess)
    {
        if (PropAutoMover == null)
        {
            return;
        }

        if (!PropAutoMover.m_inUse)
            return;

        // These three values are the same for every collider of the prop; only the shape data
        // differs per index.
        for (int i = 0; i < ColliderData.Length; i++)
        {
            float splinePercent = PropAutoMover.m_data.SplinePercentage * SplineCollisionManager.AproxLength;
            float offset = PropAutoMover.m_originalOffsetX;
            float trackRot = transformAccess.rotation.eulerAngles.y;

            ColliderData[i].Rotation = transformAccess.rotation;

            switch (ColliderData[i].CollType)
            {
                case global::ColliderData.ColliderType.Box:
                    ColliderData[i].SetBoxData(splinePercent, offset, trackRot, ColliderCenter[i].x, ColliderCenter[i].z, BoxSize[i].x, BoxSize[i].z, null, this, PropAutoMover.Track.PlayerCar.Sampler.TrackStartPercent, true, transformAccess);
                    break;
                case global::ColliderData.ColliderType.Capsule:
                    ColliderData[i].SetCapsuleData(splinePercent, offset, trackRot, ColliderCenter[i].x, ColliderCenter[i].z, CapsuleCenterA[i].x, CapsuleCenterA[i].z,
                                                CapsuleCenterB[i].x, CapsuleCenterB[i].z, ColliderRadius[i], CapsuleHeight[i], CapsuleDirection[i], this,
                                                PropAutoMover.Track.PlayerCar.Sampler.TrackStartPercent, transformAccess);
                    break;
                case global::ColliderData.ColliderType.Sphere:
                    ColliderData[i].SetSphereData(splinePercent, offset, trackRot, ColliderCenter[i].x, ColliderCenter[i].z, ColliderRadius[i], this, PropAutoMover.Track.PlayerCar.Sampler.TrackStartPercent, transformAccess);
                    break;
            }
        }
    }
}
