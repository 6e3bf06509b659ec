/*
 * Maps the left stick's direction to one of a list of angular sectors, each tied to a target city
 * transform. Update polls the stick every frame unless DisableUpdate is set. It turns the stick's
 * direction into a 0–360 angle measured from this object's up vector and stores the index of the
 * matching sector in SelectedAngle, which GetSelectedCity reads. GetSelectedCityOnDemand does the
 * same calculation at call time, without the dead zone and without touching SelectedAngle.
 * AngleTarget does the sector test and lets a sector wrap past 360.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class GlobeCupAngle : MonoBehaviour
    {
        [Header("Status")]
        public int SelectedAngle;
        public float AngleSpreadRange;

        [Header("Configuration")]
        public float DeadZone = 0.1f;

        [Header("DPad Targets")]
        public DPadTarget DPadTargets;
        public bool _transformPoint = false;

        [Header("Angles")]
        public List<AngleTarget> AngleList = new List<AngleTarget>();

        private Vector3 _angleAxis;

        private float _currentAngle;

        public bool DisableUpdate;
        private void Update()
        {
            if (DisableUpdate)
            {
                return;
            }

            _angleAxis = InControl.InputManager.ActiveDevice.LeftStick;

            if (_transformPoint)
                _angleAxis = transform.TransformDirection(_angleAxis);

            // DeadZone is compared with the squared magnitude, so 0.1 corresponds to a stick
            // deflection of about 0.32.
            if (_angleAxis.sqrMagnitude > DeadZone)
            {
                _currentAngle = Vector3.Angle(transform.up ,_angleAxis);

                // Vector3.Angle only returns 0 to 180, so directions with positive x are mirrored
                // into 180 to 360: with up as (0,1,0), stick (1,0) gives 90 and becomes 270, while
                // (-1,0) stays 90.
                if (_angleAxis.x > 0)
                    _currentAngle = 360f - _currentAngle;

                // There is no break, so when sectors overlap the last matching index wins; if none
                // matches, SelectedAngle keeps its previous value.
                for (int i = 0; i < AngleList.Count; i++)
                {
                    AngleTarget angle = AngleList[i];
                    if (angle.ContainsAngle(_currentAngle))
                    {
                        SelectedAngle = i;
                    }
                }
            }
        }

        public Transform GetSelectedCityOnDemand()
        {
            _angleAxis = InControl.InputManager.ActiveDevice.LeftStick;

            if (_transformPoint)
                _angleAxis = transform.TransformDirection(_angleAxis);

            _currentAngle = Vector3.Angle(transform.up, _angleAxis);
            // Falls back to index 0 when no sector matches, so an empty AngleList makes the final
            // lookup throw.
            int _localAngleTarget = 0;

            if (_angleAxis.x > 0)
                _currentAngle = 360f - _currentAngle;

            for (int i = 0; i < AngleList.Count; i++)
            {
                AngleTarget angle = AngleList[i];
                if (angle.ContainsAngle(_currentAngle))
                {
                    _localAngleTarget = i;
                }
            }

            return AngleList[_localAngleTarget].TargetCity;
        }

        public Transform GetSelectedCity()
        {
            return AngleList[SelectedAngle].TargetCity;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;

            Vector3 _defaultUpAngle = transform.TransformDirection(Vector3.up);
            Gizmos.DrawRay(transform.position, _defaultUpAngle);

            Vector3 _defaultRightAngle = transform.TransformDirection(Vector3.right);
            Gizmos.DrawRay(transform.position, _defaultRightAngle);

            Vector3 _defaultDownAngle = transform.TransformDirection(Vector3.down);
            Gizmos.DrawRay(transform.position, _defaultDownAngle);

            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, _angleAxis);
        }

        [System.Serializable]
        public class AngleTarget
        {
            [Range(0, 360)]
            public float StartAngle;
            [Range(0, 360)]
            public float EndAngle;
            [ReadOnly]
            public float FirstAngle;
            [ReadOnly]
            public float SecondAngle;
            [ReadOnly]
            public float TestAngle;
            [ReadOnly]
            public Vector3 StartVector = Vector3.up;
            public Color AngleColor = Color.green;
            public Transform TargetCity;

            /// <summary>
            /// EndAngle acts as the sector's width, not its end: Start 315 and End 90 cover 315 to
            /// 405. An angle below StartAngle is shifted up by 360, so 30 becomes 390 and falls
            /// inside that sector. The read-only fields are overwritten on every call and show the
            /// last test in the Inspector.
            /// </summary>
            public bool ContainsAngle(float angle)
            {        
                TestAngle = angle;
                FirstAngle = StartAngle;
                SecondAngle = EndAngle + StartAngle;

                if(TestAngle < StartAngle)
                {
                    TestAngle += 360f;
                }

                if(TestAngle >= FirstAngle && TestAngle <= SecondAngle)
                {
                    return true;
                }

                return false;
            }
        }

        [System.Serializable]
        public class DPadTarget
        {
            public Transform Up;
            public Transform Left;
            public Transform Down;
            public Transform Right;
        }
    }
}
