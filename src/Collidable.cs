/*
 * Base component for objects a car can hit. It exposes the hit parameters and an optional
 * RaceCollectible link, which makes IsCollectible true. While enabled during a race it registers
 * with UpdateableManager, and disabling unregisters it there and from JobsManager transforms.
 * WorkerTransformUpdate records the transform position as LastFramePosition. The other update
 * hooks are empty, and subclasses can override the virtual ones.
 */
using UnityEngine;
using UnityEngine.Jobs;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;

public class Collidable : MonoBehaviour, IUpdateable, ITransformUpdateable
{
    [SerializeField] protected float m_lateralForceOnHit = 20f;
    [SerializeField] protected float m_speedBoost;

    [SerializeField] protected bool m_overrideSpeed;
    [SerializeField] protected bool m_applyLateralImpact;

    public string ModelName;

    private Transform m_transform;

    public float SpeedBoost { get { return m_speedBoost; } }
    public float LateralForce { get { return m_lateralForceOnHit; } }
    public bool OverrideSpeed { get { return m_overrideSpeed; } }
    public bool LateralImpact { get { return m_applyLateralImpact; } }
    public Transform Transform { get { return m_transform; } }

    public RaceCollectible RaceCollectible { get; set; }
    public bool IsCollectible { get { return RaceCollectible != null; } }

    public Vector3 LastFramePosition { get; protected set; }

    protected virtual void Awake()
    {
        m_transform = transform;
        // Awake replaces any inspector value with the GameObject's name.
        ModelName = gameObject.name;
    }

    protected virtual void OnEnable()
    {
        // Objects enabled outside a race never register, so they get no manager updates until
        // re-enabled in a race.
        if (StaticData.IsInRace)
        {
            UpdateableManager.Register(this, EUpdateMode.MainUpdate);
        }
    }

    protected virtual void OnDisable()
    {
        UpdateableManager.Unregister(this);
        JobsManager.UnregisterTransform(this);
    }

    public virtual void Collided() { }

    public virtual void MainLateUpdate()
    {
    }

    public virtual void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
    {
        LastFramePosition = transformAccess.position;
    }

    public virtual void MainUpdate()
    {
    }

    public void MainFixedUpdate()
    {
    }

    public void WorkerUpdate(float deltaTime)
    {
    }
}
