using UnityEngine;

/// <summary>
/// The environment animation that goes with a track's spline.
/// </summary>
public class SplineBackground : MonoBehaviour
{
    public AnimationClip EnvironmentAnimation;
}
