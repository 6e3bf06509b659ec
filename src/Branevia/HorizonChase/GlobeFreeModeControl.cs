/*
 * Lets the player spin the globe freely with the analog stick and then settle on a cup. Update
 * adds stick input to horizontal and vertical angles, clamps them, and writes them to the
 * WorldAnimationViewModel bindings on every frame that input isn't blocked and no cup is open.
 * Pushing the stick past 0.1 enters free mode, which seeds the angles from the current axis
 * transforms and schedules a zoom-out. Dropping under 0.05 leaves free mode and snaps to a cup
 * through CupController. The gap between the two thresholds keeps a stick near rest from toggling
 * the mode each frame.
 */
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.PlanetMap;
using System.Collections;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class GlobeFreeModeControl : MonoBehaviour
    {
        public bool FreeModeEnabled = false;

        public CupSelectorController CupController;

        [Header("Transforms")]
        public Transform XAxisTransform;
        public Transform YAxisTransform;

        [Header("NearestPoint")]
        public Transform LookAtTransform;
        public float DistanceFromGlobe;

        [Header("Current Rotation")]
        public float X;
        public float Y;
        [ReadOnly]
        public Vector2 ControllerInput;
        public float InteractionTimer;

        [Header("Speed Config")]
        public float FreeModeSpeed;

        private float _timeInFreeMode;
        private bool _alreadyDisabledArrows = false;

        private void Update()
        {
            if(GlobeState.Instance.InsideCup) return;
            if(InputHandler.IsInputBlocked || UIStateManager.GetTopActiveLayer() > 0) return;

            ControllerInput = InputHandler.Instance.FocusedMenuInputActions.AnalogMovement;
            // The extra factor of 10 sets the rate: with FreeModeSpeed 9 and full deflection, X
            // moves 90 degrees per second.
            X += ControllerInput.x * FreeModeSpeed * Time.deltaTime * 10f;
            Y += ControllerInput.y * FreeModeSpeed * Time.deltaTime * 10f;

            X = ClampXAxis(X);
            Y = Mathf.Clamp(Y, -80 , 80);

            WorldAnimationViewModel.Instance.GlobeHorizontalFloatBinding.Value = X;
            WorldAnimationViewModel.Instance.GlobeVerticalFloatBinding.Value = Y;

            if (FreeModeEnabled)
            {

                //Start timer for the first cup to receive the highligth
                _timeInFreeMode += Time.deltaTime;

                // _alreadyDisabledArrows makes DisableAllArrows run once per free-mode session,
                // 0.8 seconds after it starts.
                if(_timeInFreeMode > 0.8f && !_alreadyDisabledArrows)
                {
                    _alreadyDisabledArrows = true;
                    CupController.DisableAllArrows();
                }
                //Interaction timer
                InteractionTimer += Time.deltaTime;

                if (ControllerInput.magnitude < 0.05f)
                {
                    FreeModeEnabled = false;
                    WorldAnimationViewModel.Instance.ZoomOutBoolBinding.Value = false;

                    CancelScheduledZoom();
                    
                    // A flick released within 0.8 seconds snaps by stick angle and returns without
                    // resetting InteractionTimer; EnableFreeMode resets it on the next entry.
                    // Longer drags snap to whichever cup is closest.
                    if (InteractionTimer < 0.8f)
                    {
                        if (CupController.IsTheNearestCupTheCurrent())
                        {
                        }

                        //Rotate with no delay
                        CupController.SnapToCupByAngle();

                        return;
                    }

                    CupController.SnapToClosestCup();
                    InteractionTimer = 0f;               
                }
            }
            else if (ControllerInput.magnitude > 0.1f)
            {
                InteractionTimer = 0f;
                _timeInFreeMode = 0f;
                _alreadyDisabledArrows = false;
                EnableFreeMode();
            }
        }
        public void EnableFreeMode()
        {    

            FreeModeEnabled = true;

            X = XAxisTransform.localRotation.eulerAngles.y;
            Y = YAxisTransform.localRotation.eulerAngles.x;
            // eulerAngles reports 0 to 360, so a tilt of 280 to 360 is mapped to -80 to 0 to match
            // the ±80 clamp in Update; for example 350 becomes -10.
            if(Y < 360 && Y >= 280)
            {
                Y -= 360;
            }

            WorldAnimationViewModel.Instance.GlobeHorizontalFloatBinding.Value = X;
            WorldAnimationViewModel.Instance.GlobeVerticalFloatBinding.Value = Y;

            WorldAnimationViewModel.Instance.SetCampaignInt(-1);

            // Stops any zoom still pending from an earlier entry so only one DelayedZoomOut runs.
            CancelScheduledZoom();

            _zoomRoutine = StartCoroutine(DelayedZoomOut());
        }

        private void CancelScheduledZoom()
        {
            if (_zoomRoutine != null)
                StopCoroutine(_zoomRoutine);
        }

        private Coroutine _zoomRoutine;

        /// <summary>
        /// Waits 0.4 seconds before zooming out and deselecting the city; leaving free mode before
        /// then cancels it through CancelScheduledZoom.
        /// </summary>
        private IEnumerator DelayedZoomOut()
        {
            if (!FreeModeEnabled)
                yield break;
            yield return new WaitForSeconds(0.4f);
            WorldAnimationViewModel.Instance.ZoomOutBoolBinding.Value = true;    
            CupController.DeselectCurrentCity();
        }

        public Vector3 GetLookingAtPoint()
        {
            // Takes the direction from the globe centre to LookAtTransform, nudges it by a sixth
            // of the stick input and scales it by DistanceFromGlobe; the sum is not renormalized.
            Vector3 _defaultPosition = (LookAtTransform.position - WorldAnimationViewModel.Instance.transform.position).normalized;
            Vector3 NewAngle = _defaultPosition + ((Vector3)ControllerInput / 6);
            return NewAngle * DistanceFromGlobe;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(GetLookingAtPoint(), 0.2f);
        }
        //Reset loop in case of continuous relocation
        private float ClampXAxis(float angle)
        {
            // Tests the field X rather than the parameter; Update passes X, so both agree.
            // Overshoot is dropped when wrapping: -0.5 becomes 360 and 360.5 becomes 0.
            if (X < 0)
                return 360f;

            if (X > 360)
                return 0;
            return angle;
        }
    }
}
