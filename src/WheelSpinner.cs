/*
 * Spins a car's front and back wheel transforms about their local X axis in proportion to the
 * car's current speed. Initialize finds both wheel nodes under root/sub_root and wraps each one in
 * a Wheel. Each Wheel registers with JobsManager for transform updates under the player's id, and
 * OnDestroy unregisters them.
 */
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.Jobs;

public class WheelSpinner : MonoBehaviour
{
    private bool m_init;
    private Transform m_backWheelsTransform;
    private Transform m_frontWheelsTransform;
    private GhostCar m_baseCar;

    [SerializeField]
    private float m_tireRotationMultiplier = 1f;

    [SerializeField]
    private string m_backWheelsName = "wheels_back";

    [SerializeField]
    private string m_frontWheelsName = "wheels_front";

    private Wheel _backWheels;
    private Wheel _frontWheels;

    public void Initialize(Transform p_transform, GhostCar p_baseCar)
    {
        // After a successful call this returns at once; a failed lookup leaves m_init false, so a
        // later call may retry.
        if (m_init)return;

        Transform transform = p_transform.Find("root/sub_root");
        m_backWheelsTransform = transform.Find(m_backWheelsName);
        m_frontWheelsTransform = transform.Find(m_frontWheelsName);
        m_baseCar = p_baseCar;

        bool b = (m_backWheelsTransform != null && m_frontWheelsTransform != null);
        m_init = b;
        if (!b)
        {
            Debug.LogError(
                string.Format(
                    "WheelSpinner::Initialize Couldn't find wheels. There are no {0} and {1} in {2}. Deactivating this script.",
                    this.m_backWheelsName, this.m_frontWheelsName,
                    p_transform.name));
            return;
        }

        // Needs an ICarTrackView on this object or a parent to supply the player id.
        int playerId = GetComponentInParent<ICarTrackView>().Track.PlayerId;
        _backWheels = new Wheel(m_backWheelsTransform, playerId, this);
        _frontWheels = new Wheel(m_frontWheelsTransform, playerId, this);
    }

    private void OnDestroy()
    {
        if (_backWheels != null)
            _backWheels.Dispose();
        if (_frontWheels != null)
            _frontWheels.Dispose();
    }

    private class Wheel : ITransformUpdateable, System.IDisposable
    {
        private readonly WheelSpinner _owner;

        public Transform Transform { get; private set; }

        public Wheel(Transform wheelTransform, int playerId, WheelSpinner owner)
        {
            Transform = wheelTransform;
            _owner = owner;
            JobsManager.RegisterTransform(this, EUpdateOrder.WheelSpinner, playerId);
        }

        public void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess)
        {
            // Speeds below 0.1 leave the wheel still.
            if (_owner.m_baseCar.CurrentSpeed < 0.1f)return;
            // The angle in degrees is speed × TimeManager.deltaTime × 90 × multiplier; speed 10,
            // delta 0.02 and multiplier 1 turn the wheel 18 degrees.
            transformAccess.localRotation *=
                Quaternion.AngleAxis(_owner.m_baseCar.CurrentSpeed * TimeManager.deltaTime * 90f *
                                     _owner.m_tireRotationMultiplier, Vector3.right);
        }

        public void Dispose()
        {
            JobsManager.UnregisterTransform(this);
        }
    }
}
