/*
 * Samples the evaluator's curve at percent offsets around its current position. It stores world
 * points, plus points in the evaluator's local frame scaled by m_offsetMultiplier. Offsets come
 * from GetPercentByNode, which subclasses replace; node m_nodeToConsiderStart lands on the current
 * position, so lower nodes lie behind it. Setup registers the worker update, finds an
 * ICurveEvaluator on the same object if none is set, and sizes both lists before the first Sample,
 * which writes by index. Later sampling runs only while active and the evaluator is initialized.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;

public class CurveSampler : MonoBehaviour, IUpdateable
{
    [SerializeField]
    protected ICurveEvaluator m_bezierPositionEvaluator;

    [SerializeField]
    protected bool m_active = false;

    protected int m_numSamples = 50;
    protected int m_nodeToConsiderStart = 8;

    [SerializeField]
    protected Vector2 m_offsetMultiplier = Vector3.one;

    public TrackManager Track;

    private List<Vector3> m_currentEvaluation = null;
    private List<Vector3> m_currentRelativeEvaluation = null;

    private int m_cachedSamples;

    public float TrackStartPercent
    {
        get
        {
            // Curve percent of sample 0: the current percent minus node m_nodeToConsiderStart's
            // offset.
            return Evaluator.GetCurrentPercent() - ReferenceNodePercentage;
        }
    }

    public float TrackEndPercent
    {
        get
        {
            return TrackStartPercent + GetViewDistance();
        }
    }

    public float ReferenceNodePercentage
    {
        get
        {
            return GetPercentByNode(m_nodeToConsiderStart);
        }
    }

    public List<Vector3> CurrentEvaluation
    {
        get { return m_currentEvaluation; }
    }

    public List<Vector3> CurrentRelativeEvaluation
    {
        get { return m_currentRelativeEvaluation; }
    }

    public ICurveEvaluator Evaluator
    {
        get { return m_bezierPositionEvaluator; }
    }

    public bool IsActive
    {
        get { return m_active; }
        set { m_active = value; }
    }

    protected virtual void Start()
    {
        Setup();
    }

    protected virtual void Setup()
    {
        JobsManager.Register(this, EUpdateOrder.CurveSampler, Track.PlayerId);
        if (m_bezierPositionEvaluator == null)
        {
            m_bezierPositionEvaluator = (ICurveEvaluator)gameObject.GetComponent(typeof(ICurveEvaluator));
        }

        FillListsWithNull();
        Sample();
    }

    protected virtual void OnGameStartedChange(bool p_param)
    {
        m_active = p_param;
    }

    public void MainUpdate()
    {
    }

    public void WorkerUpdate(float deltaTime)
    {
        if (m_bezierPositionEvaluator == null || !m_bezierPositionEvaluator.IsInitialized)
            return;

        if (m_active)
        {
            if(m_numSamples != m_cachedSamples)
            {
                m_cachedSamples = m_numSamples;
            }
            Sample();
        }
    }
    
    private void FillListsWithNull()
    {
        m_currentEvaluation = new List<Vector3>(m_numSamples);
        m_currentRelativeEvaluation = new List<Vector3>(m_numSamples);
        for (int i = 0; i < m_numSamples; i++)
        {
            m_currentEvaluation.Add(Vector3.zero);
            m_currentRelativeEvaluation.Add(Vector3.zero);
        }
    }
    
    private Vector3 TransformPoint(Vector3 worldPoint, Vector3 pivot, Vector3 forward)
    {
        // Right is the horizontal part of forward turned 90 degrees about world up, and up is
        // forward cross right; the result holds delta's coordinates along right, up and forward.
        // With forward (0,0,1), right is (1,0,0) and up (0,1,0), so delta (2,1,5) stays (2,1,5).
        forward.Normalize();
        Vector3 up = forward;
        up.y = 0;
        Vector3 right = Quaternion.AngleAxis(90, Vector3.up) * up;
        right.Normalize();
        Vector3 deltaUp = Vector3.Cross(forward, right);
        Vector3 delta = worldPoint - pivot;
        return new Vector3(Vector3.Dot(delta, right), Vector3.Dot(delta, deltaUp), Vector3.Dot(delta, forward));
    }

    public virtual void Sample()
    {
        float percentForDraw = GetPercentByNode(m_nodeToConsiderStart);
        for (int i = 0; i < m_numSamples; i++)
        {
            float percent = GetPercentByNode(i);

            // Offset from the current percent: with spacing 0.01 and start node 8, sample 0 sits
            // at -0.08 and sample 8 at 0.
            Vector3 evaluatedPoint = m_bezierPositionEvaluator.GetPointAtCurvePercentOffset(percent - percentForDraw);
            m_currentEvaluation[i] = evaluatedPoint;

            Vector3 relativePoint = TransformPoint(evaluatedPoint, m_bezierPositionEvaluator.ObjectToMovePosition, m_bezierPositionEvaluator.ObjectToMoveForward);

            // Subtracts the evaluator's world x and y from the local point, then scales x and y by
            // the multiplier; z passes through.
            Vector3 centerFix = relativePoint - new Vector3(m_bezierPositionEvaluator.ObjectToMovePosition.x, m_bezierPositionEvaluator.ObjectToMovePosition.y, 0f);
            m_currentRelativeEvaluation[i] = new Vector3(centerFix.x * m_offsetMultiplier.x, centerFix.y * m_offsetMultiplier.y, centerFix.z);
        }
    }

    protected virtual float GetPercentByNode(int p_nodeIndex)
    {
        return 0.1f;
    }

    public virtual float GetViewDistance()
    {
        // Sample count times the spacing returned for index m_numSamples.
        return m_numSamples * GetPercentByNode(m_numSamples);
    }

    public void MainFixedUpdate()
    {
    }

    public void MainLateUpdate()
    {
    }
}
