/*
 * Tracks one car's collision box along the track for the collision system. Awake caches the box
 * collider's center and size and creates empty collider data. Initialize then binds the car's
 * track view, registers with JobsManager under that car's player id, loads player or enemy
 * collision tuning, and seeds ColliderData. On each worker transform update, the current
 * ColliderData is copied into LastFrameColliderData before it is refreshed, so collision code can
 * compare the previous and current box.
 */
using Branevia.HorizonChase.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Profiling;

public class CarCollidable : Collidable
{
    /// <summary>
    /// Null until Initialize runs, which is why several methods check it before forwarding calls to
    /// the view.
    /// </summary>
    private ICarTrackView m_view;
    public Vector3 BoxCenter { get; private set; }
    public Vector3 BoxSize { get; private set; }
    public Collider Collider { get; private set; }
    public ICarTrackView View { get { return m_view; } }
    public float SpeedLoss { get; private set; }
    public float SpeedLossHittingPlayer { get; private set; }
    public float LateralSpeedLoss { get; private set; }
    public float SpeedDifferenceFactor { get; private set; }
    public Vector3 LastFrameBoundsCenter { get; private set; }
    public ColliderData ColliderData { get; private set; }
    public ColliderData LastFrameColliderData { get; private set; }
    private CollisionDetector _collisionDetector;
    CustomSampler _sampler = CustomSampler.Create("CarCollidable.MainLateUpdate");
    public CollisionDetector CollisionDetector
    {
        // Fetches the detector lazily and caches it. Awake also fills the cache through
        // LoadCollisionDetector, so the lookup usually runs only once.
        get { return _collisionDetector ?? (_collisionDetector = GetComponent<CollisionDetector>()); }
    }
    protected override void Awake()
    {
        base.Awake();
        Collider = GetComponent<Collider>();
        // The collider must be a BoxCollider, or this cast throws InvalidCastException. Center and
        // size are cached because every collider-data refresh reads them.
        BoxCenter = ((BoxCollider)Collider).center;
        BoxSize = ((BoxCollider)Collider).size;
        LoadCollisionDetector();
        // These start as empty objects so that WorkerTransformUpdate has something to copy before
        // Initialize runs. Initialize replaces ColliderData with a seeded instance.
        ColliderData = new ColliderData();
        LastFrameColliderData = new ColliderData();
    }
    public void ApplyLateralImpact(float p_force, float p_sign)
    {
        if (m_view != null)
        {
            m_view.ApplyLateralImpact(p_force, p_sign);
        }
    }
    public float GetCurrentSpeedInKPH()
    {
        // No null check here, so this must not be called before Initialize has set the view.
        return m_view.Controller.CurrentSpeedKPH;
    }
    public float GetCurrentSpeed()
    {
        return m_view.Controller.CurrentSpeed;
    }
    public void ApplyBackwardsImpact(float p_force)
    {
        if (m_view != null)
        {
        }
    }
    public void StopOverrideToLateralCollision()
    {
        if (View != null && View.Controller != null)
        {
            View.Controller.StopOverrideToLateralCollision();
        }
    }
    public void SetColliderState(bool p_state)
    {
        // The collider and the detector are toggled together so that neither keeps acting while
        // the other is off.
        Collider.enabled = p_state;
        CollisionDetector.enabled = p_state;
    }
    void OnDestroy()
    {
        // Pairs with the RegisterTransform call in Initialize, so the jobs manager stops updating
        // a destroyed object.
        JobsManager.UnregisterTransform(this);
    }
    public void Initialize(ICarTrackView p_view)
    {
        m_view = p_view;
        JobsManager.RegisterTransform(this, Branevia.HorizonChase.Manager.EUpdateOrder.Collidable, p_view.Track.PlayerId);
        // Both player view kinds share the player collision data and enemy views use the enemy
        // data. Any other view type keeps the values it already had.
        if (m_view is PlayerCarTrackView || m_view is AnotherPlayerCarTrackView)
        {
            SetValuesFromData(RRApplication.Instance.Resources.PlayerCollisionData);
        }
        if (m_view is EnemyCarTrackView)
        {
            SetValuesFromData(RRApplication.Instance.Resources.EnemyCollisionData);
        }

        // The seed uses the model's world yaw. Later refreshes in UpdateColliderData make an
        // enemy's yaw relative to the track.
        ColliderData = new ColliderData(
            m_view.Controller.Evaluator.CurrentDistance,
            m_view.Controller.LateralOffset,
            m_view.ModelCollidable.transform.eulerAngles.y,
            BoxCenter.x,
            BoxCenter.z,
            BoxSize.x,
            BoxSize.z,
            this,
            RRApplication.Instance.Game.PlayerCars[View.Track.PlayerId].Sampler.TrackStartPercent
        );
    }

    public void LoadCollisionDetector()
    {
        _collisionDetector = GetComponent<CollisionDetector>();
    }

    private void SetValuesFromData(CollisionData p_data)
    {
        m_speedBoost = p_data.SpeedBoost;
        m_lateralForceOnHit = p_data.LateralForce;
        m_overrideSpeed = false;
        SpeedLoss = p_data.SpeedLoss;
        SpeedLossHittingPlayer = p_data.SpeedLossHittingPlayer;
        LateralSpeedLoss = p_data.LateralSpeedLoss;
        // Stored as one plus the configured factor. For example, a configured 0.25 becomes 1.25.
        SpeedDifferenceFactor = 1f + p_data.SpeedDifferenceFactor;
    }


    public void SpawnParticle(GameObject particlePrefab, Vector3 relativePosition)
    {
        View.Controller.View.SpawnParticle(particlePrefab, relativePosition);
    }

    private void UpdateColliderData(TransformAccess transformAccess)
    {
        // Returns early if any dependency is missing, so ColliderData keeps its previous values
        // for that frame.
        if(m_view == null || m_view.Controller == null || m_view.Controller.Evaluator == null || Collider == null)
        {
            return;
        }

        float eulerY = transformAccess.rotation.eulerAngles.y;
        var enemyCarView = m_view as EnemyCarTrackView;
        if (enemyCarView != null)
        {
            // For enemies, the track orientation's yaw is subtracted so the angle is relative to
            // the track. For example, a car yaw of 100 on a track section at 90 gives 10.
            eulerY -= enemyCarView.LastTrackOrientation.eulerAngles.y;
        }

        ColliderData.SetBoxData(
            m_view.Controller.Evaluator.CurrentDistance,
            m_view.Controller.LateralOffset,
            eulerY,
            BoxCenter.x,
            BoxCenter.z,
            BoxSize.x,
            BoxSize.z,
            this,
            null,
            RRApplication.Instance.Game.PlayerCars[View.Track.PlayerId].Sampler.TrackStartPercent,
            true,
            transformAccess);
    }

    public override void MainUpdate()
    {
        
    }
    public override void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
    {
        base.MainLateUpdate();
        if (m_view != null)
        {
            LastFramePosition = m_view.LastFramePosition;
        }
        // BoxCenter is added as a plain offset and is not rotated. A position of (5,0,20) with
        // center (0,0.5,1) gives (5,0.5,21).
        LastFrameBoundsCenter = LastFramePosition + BoxCenter;
        
        if (ColliderData == null)
        {
            return;
        }
         
        // The snapshot must be taken before UpdateColliderData overwrites the current data.
        // Reversing the two calls would make both objects hold the same frame.
        LastFrameColliderData.SetBoxData(ColliderData.CurrentDistance, ColliderData.LateralOffset,
            ColliderData.EulerAnglesY, ColliderData.ColliderCenterX, ColliderData.ColliderCenterZ, 
            ColliderData.BoxSizeX, ColliderData.BoxSizeZ, this, null, ColliderData.TrackStartPercent, true, transformAccess);
        UpdateColliderData(transformAccess);
    }
}
