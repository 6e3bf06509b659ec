/*
 * Extends FrictionDebuffData with a delay before the debuff applies, defaulting to 1.
 */
using UnityEngine;

public class DriftFrictionData : FrictionDebuffData
{
    [Space(10), Tooltip("Time it takes for the debuff to start taking effect.")]
    public float DebuffDelay = 1;
}
