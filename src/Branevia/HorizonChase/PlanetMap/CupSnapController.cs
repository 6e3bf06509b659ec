/*
 * Each frame, measures every city center's distance to the camera and keeps the nearest entry. On
 * the frame the left stick is released, it asks the cup selector to go to that entry's city
 * object. GetClosestCity stores each distance on its entry, then returns the first entry within
 * Mathf.Epsilon of the minimum, so ties go to the earlier list position. _lastClosestCity and
 * _didChange follow the nearest entry between frames, with _didChange reset whenever the nearest
 * entry changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Branevia.HorizonChase.PlanetMap
{
    public class CupSnapController : MonoBehaviour
    {
        [System.Serializable]
        public class CitySnapData
        {
            public GameObject CityCenterObject;
            public GameObject CityObject;
            public float DistanceFromCamera;
        }
        
        public CupSelectorController CupSelector;
        public Transform CameraTransform;

        [Header("Move Data")]
        private CitySnapData _lastClosestCity;
        private CitySnapData _closestCity;
        private bool _didChange;
        public List<CitySnapData> SnapDataList = new List<CitySnapData>();

        private void Start()
        {
            _lastClosestCity = GetClosestCity();
        }

        private void Update()
        {
            _closestCity = GetClosestCity();
            // WasReleased is true only on the frame the stick returns to rest, so one release
            // causes one snap.
            if(InControl.InputManager.ActiveDevice.LeftStick.WasReleased)
            {
                CupSelector.GoToCup(_closestCity.CityObject);
                _lastClosestCity = _closestCity;
                return;
            }

            if (_closestCity != _lastClosestCity)
            {
                _didChange = false;
            }

            if (_didChange)
            {
                return;
            }
            
            _lastClosestCity = _closestCity;
            _didChange = true;
        }

        CitySnapData GetClosestCity()
        {
            for (int i = 0; i < SnapDataList.Count; i++)
            {
                SnapDataList[i].DistanceFromCamera = Vector3.Distance(SnapDataList[i].CityCenterObject.transform.position, CameraTransform.position);
            }

            // Enumerable.Min throws InvalidOperationException on an empty sequence, so
            // SnapDataList needs at least one entry.
            var shortest = SnapDataList.Min(x => x.DistanceFromCamera);
            return SnapDataList.Find(x => System.Math.Abs(x.DistanceFromCamera - shortest) < Mathf.Epsilon);
        }

        void OnDrawGizmos()
        {
            foreach (var cityData in SnapDataList)
            {
                Gizmos.DrawLine(CameraTransform.position, cityData.CityCenterObject.transform.position);
            }
        }
    }
}
