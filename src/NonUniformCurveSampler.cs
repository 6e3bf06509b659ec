/*
 * Places samples at the track offset calculator's node percents, multiplied by the fraction of the
 * curve that 25 length units cover. One sample is taken per node, and the count is set before base
 * Start sizes the lists.
 */
using UnityEngine;

public class NonUniformCurveSampler : CurveSampler
{
    protected float m_percentDistanceAhead;
    protected TrackNodeOffsetCalculator m_trackNodeOffset;

    protected override void Start()
    {
        m_trackNodeOffset = Track.GetOffsetCalculator();
        m_numSamples = m_trackNodeOffset.NodeDistancePercents.Count;

        base.Start();
    }

    protected override void Setup()
    {
        base.Setup();

        // 25 length units as a curve fraction: a curve of length 1000 gives 0.025.
        m_percentDistanceAhead = 25f / RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();

        if(RRApplication.Instance.Configuration.CheatDisableCurves)
        {
            // With CheatDisableCurves the sideways multiplier is zero, so samples keep only their
            // vertical offset.
            m_offsetMultiplier = new Vector2(0, RRApplication.Instance.RaceDataManager.Data.OffsetMultiplier.y);
        }
        else
        {
            m_offsetMultiplier = RRApplication.Instance.RaceDataManager.Data.OffsetMultiplier;
        }
    }

	protected override float GetPercentByNode(int p_nodeIndex)
	{
        return m_trackNodeOffset.GetPercentByIndex(p_nodeIndex) * m_percentDistanceAhead;
	}

    public override float GetViewDistance()
    {
        return m_percentDistanceAhead;
    }
}
