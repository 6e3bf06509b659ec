using UnityEngine;

/// <summary>
/// Rubber banding of a live trials balance override (see BalanceOverride).
/// </summary>
public class SplineBanding : MonoBehaviour
{
    public RubberBandingData RubberBanding = new RubberBandingData();
}
