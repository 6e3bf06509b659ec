/*
 * Spaces samples evenly: node i sits i times m_percentDistanceBetweenSamples from node 0.
 */
using UnityEngine;

public class UniformCurveSampler : CurveSampler
{
    [SerializeField]
    public float m_percentDistanceBetweenSamples;

    protected override float GetPercentByNode(int p_nodeIndex)
    {
        return m_percentDistanceBetweenSamples * p_nodeIndex;
    }
}
