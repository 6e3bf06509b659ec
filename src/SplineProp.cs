using System;
using UnityEngine;

/// <summary>
/// A run of props placed along a track's spline: Amount copies of PropPrefab from SplinePosition
/// (a fraction of the lap).
/// </summary>
public class SplineProp : MonoBehaviour
{
    [Serializable]
    public class PropSettings
    {
        public GameObject PropPrefab;
        public int Amount;
        public float SplinePosition;
    }

    public PropSettings Settings;
}
