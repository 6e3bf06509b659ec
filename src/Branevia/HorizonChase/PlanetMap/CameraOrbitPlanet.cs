/*
 * Orbits a point around Target from left-stick input read through InControl and turns Target
 * itself to match. Rotation holds yaw in x and pitch in y. Start seeds it from this object's
 * current angles, and each Update adds stick input, clamps pitch and wraps yaw. Orbit then places
 * XLookAt and YLookAt from the resulting offset, sets Target's rotation and invokes OnCameraOrbit.
 * SetRotation and GetRotation let other code store and restore the angles.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.PlanetMap
{
    public class CameraOrbitPlanet : MonoBehaviour
    {
        public Transform Target;
        public Transform XLookAt;
        public Transform YLookAt;

        [Header("Rotation Speed")]
        public float XSpeed = 120.0f;
        public float YSpeed = 120.0f;

        [Header("Distance and Limits")]
        public float YOffset;

        public float Distance = 5.0f;
        public float YMinLimit = -20f;
        public float YMaxLimit = 80f;
        public float DistanceMin = .5f;
        public float DistanceMax = 15f;

        [Header("Cities")]
        public Vector2 Rotation;
        
        public UnityEvent OnCameraOrbit = new Button.ButtonClickedEvent();
        
        [ReadOnly]
        public Vector2 ControllerInput;

        /// <summary>
        /// Gates only the stick's effect; clamping, placement and the event still run every frame.
        /// </summary>
        private bool _isActive = true;

        void Start()
        {
            Vector3 angles = transform.eulerAngles;
            Rotation.x = angles.y;
            Rotation.y = angles.x;
        }

        void Update()
        {
            Orbit();
        }

        public void ToggleOrbit(bool toggle)
        {
        }

        public void SetRotation(Vector2 rot)
        {
            Rotation = rot;
        }

        public Vector2 GetRotation()
        {
            return Rotation;
        }

        private void Orbit()
        {
            if (Target == null)
            {
                Debug.LogWarning("Target not defined");
                return;
            }

            ControllerInput.x = InControl.InputManager.ActiveDevice.LeftStick.Value.x;
            ControllerInput.y = InControl.InputManager.ActiveDevice.LeftStick.Value.y;

            if (_isActive)
            {
                // Yaw speed scales with Distance: with stick 0.5, XSpeed 120 and Distance 5, yaw
                // turns 0.5 × 120 × 5 × 0.02 = 6 degrees per frame, while pitch at YSpeed 120
                // moves 1.2.
                Rotation.x -= ControllerInput.x * XSpeed * Distance * 0.02f;
                Rotation.y += ControllerInput.y * YSpeed * 0.02f;
            }

            Rotation.y = ClampAngle(Rotation.y, YMinLimit, YMaxLimit);
            Rotation.x = ClampXAxis(Rotation.x);

            Quaternion rotZ = Quaternion.Euler(Rotation.y, Rotation.x, 0);

            Vector3 negDistance = new Vector3(0.0f, YOffset, -Distance);
            // The offset (0, YOffset, -Distance), rotated by pitch and yaw, puts the point
            // Distance behind Target on a sphere around it, raised by YOffset.
            Vector3 position = rotZ * negDistance + Target.position;

            // The returned vector is assigned as XLookAt's position, replacing the flattened point
            // that CalcXLookAtPos sets inside itself.
            XLookAt.position = CalcXLookAtPos(position, rotZ);

            // Pitch only, so YLookAt stays in the plane of zero yaw.
            Quaternion rot = Quaternion.Euler(Rotation.y, 0, 0);
            Vector3 position2 = rot * negDistance + Target.position;

            YLookAt.position = position2;

            Target.rotation = Quaternion.AngleAxis(Rotation.y, Vector3.right) * Quaternion.AngleAxis(Rotation.x, Vector3.up);
            
            OnCameraOrbit.Invoke();

        }

        private Vector3 CalcXLookAtPos(Vector3 pos, Quaternion rot)
        {
            // Drops the point to y = 0 and removes the rotation's roll, then returns the unit
            // direction from there toward Target, scaled to length 15.
            Vector3 newPos = pos;
            newPos.y = 0;

            Vector3 newRot = rot.eulerAngles;
            newRot.z = 0;

            XLookAt.position = newPos;
            XLookAt.rotation = Quaternion.Euler(newRot);

            Vector3 dir = (Target.position - XLookAt.position).normalized;

            return dir * 15f;
        }

        private float ClampAngle(float angle, float min, float max)
        {
            // Folds one turn away, then clamps: -370 becomes -10 and stays inside the default
            // -20..80 range, while 100 clamps to 80.
            if (angle < -360)
                angle += 360;
            if (angle > 360)
                angle -= 360;
            return Mathf.Clamp(angle, min, max);
        }

        private float ClampXAxis(float angle)
        {
            // Wraps yaw past the ends of one turn: -3 jumps to 360 and 362 jumps to 0, with no
            // remainder kept.
            if (Rotation.x < 0)
            {
                return 360;
            }
            else if (Rotation.x > 360)
            {
                return 0;
            }
            return angle;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(Target.position, XLookAt.position);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(Target.position, YLookAt.position);
        }
    }
}
