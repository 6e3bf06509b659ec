/*
 * Keeps a globe turned toward a target point and glides a camera onto a reference transform's pose
 * and a target field of view. Each frame, Update aims GlobeObject along the line to
 * GlobeTransform, using GlobeTransform's up vector, and drives the camera from CameraTransform and
 * TargetFieldOfView. In edit mode these values are copied at once. In play mode they are eased
 * with Unity's SmoothDamp functions, whose velocities live in the private fields between frames. A
 * scene gizmo draws the globe's forward axis.
 */
using UnityEngine;

#pragma warning disable 649
namespace Branevia.HorizonChase
{
    [ExecuteInEditMode]
    public class PlanetAndCameraFollow : MonoBehaviour
    {
        [Header("Planet")]
        public Transform GlobeObject;
        public Transform GlobeTransform;

        [Header("Camera")]
        public Camera CameraObject;
        public Transform CameraTransform;
        public float TargetFieldOfView;

        [Header("Configuration")]
        public float SmoothTime; 
        public float MaxSpeed;

        /// <summary>
        /// Per-axis velocities that SmoothDamp and SmoothDampAngle read and update through ref on
        /// each call; they must persist across frames for the easing to stay continuous.
        /// </summary>
        private Vector3 _velocityGlobeRot;
        private Vector3 _velocityCameraRot;
        private Vector3 _velocityCameraPos;
        private float _velocityCameraFov;

        public float speedMultiplier = 10f;

        public void Update()
        {
            // All four references are required; if any is unassigned the frame does nothing.
            if (GlobeObject == null || GlobeTransform == null)
                return;
            if (CameraObject == null || CameraTransform == null)
                return;

            Vector3 direction = (GlobeTransform.position - GlobeObject.position);
            // Euler angles of a rotation whose forward points from GlobeObject toward
            // GlobeTransform, which is the globe's target orientation.
            Vector3 movedAngle = Quaternion.LookRotation(direction, GlobeTransform.up).eulerAngles;

            // ExecuteInEditMode makes Update run in the editor too, where the pose is snapped
            // instead of eased.
            if (!Application.isPlaying)
            {
                GlobeObject.rotation = Quaternion.Euler(movedAngle);

                CameraObject.transform.rotation = CameraTransform.rotation;
                CameraObject.transform.position = CameraTransform.position;
                CameraObject.fieldOfView = TargetFieldOfView;
                return;
            }

            // The multiplier is applied to a local copy, so the serialized SmoothTime keeps its
            // value between frames. A larger smooth time makes the glide slower.
            float smoothTime = SmoothTime * speedMultiplier;

            Vector3 globeRotation = GlobeObject.rotation.eulerAngles;

            // Each Euler axis eases on its own, and SmoothDampAngle takes the short way around, so
            // going from 350 to 10 moves 20 degrees, not 340.
            globeRotation.x = Mathf.SmoothDampAngle(globeRotation.x, movedAngle.x, ref _velocityGlobeRot.x, smoothTime, MaxSpeed, Time.deltaTime);
            globeRotation.y = Mathf.SmoothDampAngle(globeRotation.y, movedAngle.y, ref _velocityGlobeRot.y, smoothTime, MaxSpeed, Time.deltaTime);
            globeRotation.z = Mathf.SmoothDampAngle(globeRotation.z, movedAngle.z, ref _velocityGlobeRot.z, smoothTime, MaxSpeed, Time.deltaTime);

            GlobeObject.rotation = Quaternion.Euler(globeRotation);

            Vector3 cameraRotation = CameraObject.transform.rotation.eulerAngles;

            cameraRotation.x = Mathf.SmoothDampAngle(cameraRotation.x, CameraTransform.rotation.eulerAngles.x, ref _velocityCameraRot.x, smoothTime, MaxSpeed, Time.deltaTime);
            cameraRotation.y = Mathf.SmoothDampAngle(cameraRotation.y, CameraTransform.rotation.eulerAngles.y, ref _velocityCameraRot.y, smoothTime, MaxSpeed, Time.deltaTime);
            cameraRotation.z = Mathf.SmoothDampAngle(cameraRotation.z, CameraTransform.rotation.eulerAngles.z, ref _velocityCameraRot.z, smoothTime, MaxSpeed, Time.deltaTime);

            CameraObject.transform.rotation = Quaternion.Euler(cameraRotation);

            Vector3 cameraPos = CameraObject.transform.position;

            // The same MaxSpeed caps angles, position and field of view alike.
            cameraPos = Vector3.SmoothDamp(cameraPos, CameraTransform.position, ref _velocityCameraPos, smoothTime, MaxSpeed, Time.deltaTime);

            CameraObject.transform.position = cameraPos;

            float cameraFov = CameraObject.fieldOfView;

            // Field of view is a plain value, so Mathf.SmoothDamp is used rather than the angle
            // variant.
            cameraFov = Mathf.SmoothDamp(cameraFov, TargetFieldOfView, ref _velocityCameraFov, smoothTime, MaxSpeed, Time.deltaTime);
            CameraObject.fieldOfView = cameraFov;
        }

        private void OnDrawGizmos()
        {
            if (GlobeObject == null)
                return;

            // Ray of length 10 along the globe's forward axis.
            Gizmos.DrawRay(GlobeObject.position, GlobeObject.forward * 10f);
        }
    }
}
