using System.Collections.Generic;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using UnityEngine;

/// <summary>
/// The road drawn in front of a player's camera: a row of TrackNodes at fixed depths whose sideways
/// and vertical positions follow the samples of the track's reference sampler (pushed each frame in
/// the jobs' sampler-to-track step), and the road surface, which decides the lane count at the car.
/// </summary>
public class TrackView : MonoBehaviour, IUpdateable
{
    [SerializeField]
    private bool m_lerpTrackControlPoints;
    [SerializeField]
    private float m_nodeLerpSpeed = 20f;
    /// <summary>
    /// The node the car sits on; the samplers place their sample at the car at this index.
    /// </summary>
    [SerializeField]
    private int m_referenceNodeIndex = 8;

    private List<TrackNode> m_nodes;
    private List<float> m_nodeDepths;
    private TrackManager m_track;
    private TrackNodeOffsetCalculator m_offsetCalculator;
    private SplineTextureInfo m_textureInfo;
    private SplineTextureInfo m_nextTextureInfo;
    private float m_transitionOffset;

    public bool LerpTrackControlPoints { get { return m_lerpTrackControlPoints; } }
    public float NodeLerpSpeed { get { return m_nodeLerpSpeed; } }
    public TrackNode ReferenceNode { get { return GetPathNode(m_referenceNodeIndex); } }

    /// <summary>
    /// Without nodes in the scene, one node is made for each fraction of the offset calculator, in a
    /// straight line; the drawn range is TRACK_LENGTH_IN_CURVE_UNITS long.
    /// </summary>
    private void Awake()
    {
        m_track = GetComponentInParent<TrackManager>();
        m_offsetCalculator = GetComponent<TrackNodeOffsetCalculator>();
        m_nodes = new List<TrackNode>(GetComponentsInChildren<TrackNode>(true));
        if (m_nodes.Count == 0)
        {
            List<float> percents = m_offsetCalculator.NodeDistancePercents;
            float reference = m_offsetCalculator.GetPercentByIndex(m_referenceNodeIndex);
            for (int i = 0; i < percents.Count; i++)
            {
                TrackNode node = new GameObject("node_" + i.ToString("00")).AddComponent<TrackNode>();
                node.NodeTransform.SetParent(transform, false);
                node.SetLocalPosition(new Vector3(0f, 0f, (percents[i] - reference) * TrackManager.TRACK_LENGTH_IN_CURVE_UNITS * TrackManager.TRACK_TO_METERS_RATIO));
                m_nodes.Add(node);
            }
        }
        m_nodeDepths = m_nodes.ConvertAll(node => node.NodeTransform.localPosition.z);
    }

    private void Start()
    {
        JobsManager.Register(this, EUpdateOrder.CurveSamplerToTrack, m_track.PlayerId);
    }

    private void OnDestroy()
    {
        if (JobsManager.Instance != null)
            JobsManager.Unregister(this);
    }

    public void MainUpdate()
    {
    }

    public void MainFixedUpdate()
    {
    }

    public void MainLateUpdate()
    {
    }

    public void WorkerUpdate(float deltaTime)
    {
        CurveSampler sampler = m_track.ReferenceSampler;
        if (sampler == null || sampler.Evaluator == null || !sampler.Evaluator.IsInitialized || sampler.CurrentRelativeEvaluation == null)
            return;

        m_track.SetTrack(sampler.CurrentRelativeEvaluation, sampler.TrackStartPercent, sampler.TrackEndPercent);
    }

    /// <summary>
    /// Bends the road by the sampled points (curve units, one per node): each node keeps its depth
    /// and takes the point's sideways and vertical distance from the point at the car, in metres.
    /// </summary>
    public void SetTrack(List<Vector3> p_points)
    {
        int count = Mathf.Min(p_points.Count, m_nodes.Count);
        if (count <= m_referenceNodeIndex)
            return;

        Vector3 reference = p_points[m_referenceNodeIndex];
        float lerp = m_lerpTrackControlPoints ? Mathf.Clamp01(m_nodeLerpSpeed * TimeManager.deltaTime) : 1f;
        for (int i = 0; i < count; i++)
        {
            Vector3 offset = (p_points[i] - reference) * TrackManager.TRACK_TO_METERS_RATIO;
            Vector3 target = new Vector3(offset.x, offset.y, m_nodeDepths[i]);
            m_nodes[i].SetLocalPosition(Vector3.Lerp(m_nodes[i].NodeTransform.localPosition, target, lerp));
        }
    }

    /// <summary>
    /// Moves the incoming surface towards the car by the distance travelled this frame; it becomes
    /// the surface at the car once it reaches the reference node.
    /// </summary>
    public void UpdateOffset(float p_travelledDistance, float p_lastFrameDistance)
    {
        if (m_nextTextureInfo == null)
            return;

        m_transitionOffset += p_lastFrameDistance / TrackManager.TRACK_LENGTH_IN_CURVE_UNITS;
        if (m_transitionOffset >= 1f - m_offsetCalculator.GetPercentByIndex(m_referenceNodeIndex))
        {
            m_textureInfo = m_nextTextureInfo;
            m_nextTextureInfo = null;
        }
    }

    /// <summary>
    /// The first surface is the one at the car; later ones enter at the far end of the road, at
    /// their TrackPosition along the drawn range.
    /// </summary>
    public void SetSplineTextureInfo(SplineTextureInfo p_textureInfo, Texture p_transitionTexture)
    {
        if (m_textureInfo == null)
        {
            m_textureInfo = p_textureInfo;
            return;
        }
        if (m_nextTextureInfo != null)
            m_textureInfo = m_nextTextureInfo;
        m_nextTextureInfo = p_textureInfo;
        m_transitionOffset = 1f - p_textureInfo.TrackPosition;
    }

    /// <summary>
    /// How far into the drawn range the incoming surface has come, from 0 (far end) to 1 (near end).
    /// </summary>
    public void SetTransitionOffsetPercentage(float p_percentage)
    {
        m_transitionOffset = p_percentage;
    }

    public int GetCurrentNumberOfLanes()
    {
        return m_textureInfo != null ? m_textureInfo.TrackInfo.NumberOfLanes : RRApplication.Instance.RaceDataManager.GetStartingNumberOfLanes();
    }

    public int GetNumberOfLanes()
    {
        return GetCurrentNumberOfLanes();
    }

    /// <summary>
    /// Props stand beside the wider of the surface at the car and the incoming one.
    /// </summary>
    public int GetNumberOfLanesForProp()
    {
        return m_nextTextureInfo != null ? Mathf.Max(GetCurrentNumberOfLanes(), m_nextTextureInfo.TrackInfo.NumberOfLanes) : GetCurrentNumberOfLanes();
    }

    public float GetTrackOffsetRatioToRealWorld()
    {
        return TrackManager.TRACK_OFFSET_RATIO_TO_REAL_WORLD;
    }

    /// <summary>
    /// Null outside the node range, so callers can walk off either end.
    /// </summary>
    public TrackNode GetPathNode(int p_index)
    {
        return p_index >= 0 && p_index < m_nodes.Count ? m_nodes[p_index] : null;
    }

    public TrackNode GetLastPathNode()
    {
        return m_nodes[m_nodes.Count - 1];
    }

    public int GetPathNodeCount()
    {
        return m_nodes.Count;
    }

    /// <summary>
    /// Spawns the off-road particle of the surface at the car, of the side the car is on when the
    /// surface differs by side; null when the surface has none.
    /// </summary>
    public GameObject GetDirtParticle(Vector3 p_position, float p_lateralOffset)
    {
        TrackTextureInfo info = m_textureInfo != null ? m_textureInfo.TrackInfo : null;
        if (info == null)
            return null;

        TrackParticle particle = info.isAssymetric ? (p_lateralOffset > 0f ? info.OutsideTrackRight : info.OutsideTrackLeft) : info.OutsideTrack;
        return particle != null && particle.Particle != null ? particle.Particle.Spawn(p_position, Quaternion.identity) : null;
    }
}
