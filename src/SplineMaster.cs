using UnityEngine;

/// <summary>
/// Root of a track's spline: its child transforms are the spline's nodes, in name order, which
/// SplineManager bakes into the race curve.
/// </summary>
public class SplineMaster : MonoBehaviour
{
}
