using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the road's nodes sit along the drawn range, as fractions from 0 (the range's start,
/// behind the car) to 1 (its far end). Nodes crowd near the camera and spread out in the distance;
/// without serialized values there are 50, at the squares of evenly spaced fractions.
/// </summary>
public class TrackNodeOffsetCalculator : MonoBehaviour
{
    private const int DEFAULT_NODE_COUNT = 50;

    [SerializeField]
    private List<float> m_nodeDistancePercents = new List<float>();

    private TrackView m_trackView;

    public List<float> NodeDistancePercents
    {
        get
        {
            if (m_nodeDistancePercents.Count == 0)
            {
                for (int i = 0; i < DEFAULT_NODE_COUNT; i++)
                {
                    float fraction = i / (DEFAULT_NODE_COUNT - 1f);
                    m_nodeDistancePercents.Add(fraction * fraction);
                }
            }
            return m_nodeDistancePercents;
        }
    }

    public float GetPercentByIndex(int p_index)
    {
        return NodeDistancePercents[Mathf.Clamp(p_index, 0, NodeDistancePercents.Count - 1)];
    }

    /// <summary>
    /// World position of the road's centre at a fraction of the drawn range, between the two nodes
    /// around it; fractions outside 0..1 give the end nodes.
    /// </summary>
    public Vector3 GetPositionByPercent(float p_percent)
    {
        if (m_trackView == null)
            m_trackView = GetComponent<TrackView>();

        List<float> percents = NodeDistancePercents;
        int count = Mathf.Min(percents.Count, m_trackView.GetPathNodeCount());
        int next = 1;
        while (next < count - 1 && percents[next] < p_percent)
            next++;

        float factor = Mathf.InverseLerp(percents[next - 1], percents[next], p_percent);
        return Vector3.Lerp(m_trackView.GetPathNode(next - 1).CurrentPosition, m_trackView.GetPathNode(next).CurrentPosition, factor);
    }
}
