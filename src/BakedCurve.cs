/*
 * Stores a closed loop of baked points and answers queries by curve percent. Position, tangent,
 * horizontal curvature and slope are each blended linearly between the two neighbouring points
 * found from the percent. Percents are wrapped into [0, 1) and scaled by the point count minus
 * one, so points are evenly spaced in percent whatever their real distances. Linear length and
 * detected turns are cached, and SetPoints clears both, so any change of points has to go through
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;

[Serializable]
public class BakedCurve
{
    public List<BakedCurvePoint> Points { get; private set; }
    public List<Vector3> PointPositions { get; private set; }

    /// <summary>
    /// Percent spacing between consecutive points and its inverse; 11 points give 0.1 and 10.
    /// </summary>
    private float m_pointToPointRatio;
    private float m_inversePointToPointRatio;
    private float m_cachedLinearLen = 0;

    private List<BakedCurveTurn> m_cachedTurns = null;
    private float m_cachedTurnTolerance;
    private float m_cachedLinearLenXZ;

    public BakedCurve(List<BakedCurvePoint> p_bakedPoints) {
        SetPoints(p_bakedPoints);
    }

    public void SetPoints(List<BakedCurvePoint> p_bakedPoints)
    {
        Points = p_bakedPoints;
        m_cachedLinearLen = 0;
        m_cachedTurns = null;

        // PointPositions mirrors Points by index and is rebuilt only here, so editing Points
        // directly leaves it stale.
        PointPositions = new List<Vector3>(p_bakedPoints.Count);
        for (int i = 0; i < p_bakedPoints.Count; i++)
        {
            PointPositions.Add(p_bakedPoints[i].Point);
        }

        m_pointToPointRatio = 1.0f / (Points.Count - 1);
        m_inversePointToPointRatio = 1.0f / m_pointToPointRatio;
    }

    public float CalculateLinearLength()
    {
        if(m_cachedLinearLen > 0)
        {
            return m_cachedLinearLen;
        }
        float linearLen = 0;
        for (int i = 0; i < Points.Count; i++)
        {
            // The modulo adds a closing segment from the last point back to the first. When the
            // last point is the first one repeated, as MaxCurveBaker bakes it, that segment adds
            // nothing.
            linearLen += Vector3.Distance(Points[i].Point, Points[(i + 1) % Points.Count].Point);
        }
        m_cachedLinearLen = linearLen;
        return linearLen;
    }
        
    public List<BakedCurveTurn> CalculateTurns(float p_tolerance)
    {
        // The same list instance is returned while the tolerance is unchanged. The anticipation
        // methods edit that list, and later callers receive those edits.
        if(m_cachedTurns != null && m_cachedTurnTolerance == p_tolerance) {
            return m_cachedTurns;
        }

        m_cachedTurns = new List<BakedCurveTurn>();
        m_cachedTurnTolerance = p_tolerance;

        BakedCurveTurn currentTurn = null;
        for (int i = 0; i < Points.Count; i++) {
            // Here a point's percent is its index divided by the count: with 100 points, point 25
            // starts at 0.25.
            float startPercent = (float) i / Points.Count;
            BakedCurvePoint point = Points[i];
            // A turn opens where absolute curvature reaches the tolerance and closes where it
            // drops below. A sign flip closes the turn and opens a new one at the same percent.
            // With tolerance 2 and values 0, 3, 5, -4, 1, a positive turn spans points 1 to 3 and
            // a negative one spans points 3 to 4.
            if (currentTurn == null) {
                if (Mathf.Abs(point.CurveValue) >= p_tolerance) {
                    currentTurn = new BakedCurveTurn();
                    currentTurn.TurnStart = startPercent;   
                    currentTurn.Sign = Mathf.Sign(point.CurveValue);
                }
            } else {
                if (Mathf.Abs(point.CurveValue) < p_tolerance) {
                    currentTurn.TurnEnd = startPercent;
                    m_cachedTurns.Add(currentTurn);
                    currentTurn = null;
                } else if (Mathf.Sign(point.CurveValue) != currentTurn.Sign) {
                    currentTurn.TurnEnd = startPercent;
                    m_cachedTurns.Add(currentTurn);
                    currentTurn = new BakedCurveTurn();
                    currentTurn.TurnStart = startPercent;
                    currentTurn.Sign = Mathf.Sign(point.CurveValue);
                }
            }
        }

        if(currentTurn != null) {
            currentTurn.TurnEnd = 1.0f;
            m_cachedTurns.Add(currentTurn);
        }

        ClampTurnAnticipation(m_cachedTurns);
        return  m_cachedTurns;
    }

    public List<BakedCurveTurn> CalculateTurnsWithAnticipation(float p_tolerance, float p_startAnticipation, float p_endAnticipation)
    {
        // turns is the cached list, so the custom bounds set here and the removals below edit the
        // cache.
        List<BakedCurveTurn> turns = CalculateTurns(p_tolerance);

        for (int i = 0; i < turns.Count; i++)
        {
            BakedCurveTurn turn = turns[i];
            // Both bounds move earlier by the anticipation amounts: start 0.40 and end 0.50 with
            // anticipations 0.02 and 0.01 give 0.38 and 0.49.
            turn.CustomTurnStart = turn.TurnStart - p_startAnticipation;
            turn.CustomTurnEnd = turn.TurnEnd - p_endAnticipation;
        }

        // Clamping runs again because anticipation can pull a start back into the previous turn.
        ClampTurnAnticipation(turns);
        RemoveZeroLengthTurns(turns);

        return turns;
    }

    public List<BakedCurveTurn> CalculateTurnsWithLength(float p_tolerance, float p_startAnticipation, float p_length)
    {
        List<BakedCurveTurn> turns = CalculateTurns(p_tolerance);

        for (int i = 0; i < turns.Count; i++)
        {
            BakedCurveTurn turn = turns[i];
            turn.CustomTurnStart = turn.TurnStart - p_startAnticipation;
            // The end is measured from the anticipated start, so each turn spans exactly p_length
            // before clamping; a clamped start then shortens it.
            turn.CustomTurnEnd = turn.CustomTurnStart + p_length;
        }

        ClampTurnAnticipation(turns);
        RemoveZeroLengthTurns(turns);

        return turns;
    }

    private void RemoveZeroLengthTurns(List<BakedCurveTurn> p_turns)
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited. TurnDistance is
        // floored at zero, so this drops turns whose custom end is not after their custom start.
        for (int i = p_turns.Count - 1; i > -1; i--)
        {
            if(p_turns[i].TurnDistance <= 0)
            {
                p_turns.RemoveAt(i);
            }
        }
    }

    private void ClampTurnAnticipation(IList<BakedCurveTurn> p_turns)
    {
        for (int i = 0; i < p_turns.Count; i++) {
            BakedCurveTurn turn = p_turns[i];
            BakedCurveTurn prevTurn = ListUtils.GetPrevious(i, p_turns);

            // A custom start inside the previous turn's raw span, as PercentageUtils.IsInBetween
            // judges it, is moved to that turn's raw end.
            if (PercentageUtils.IsInBetween(turn.CustomTurnStart, prevTurn.TurnStart, prevTurn.TurnEnd)) {
                turn.CustomTurnStart = prevTurn.TurnEnd;
            }

        }
    }

    public Vector3 GetPositionAt(float p_percent)
    {
        return Interpolate(Points, p_percent, false);
    }

    public Vector3 GetTangentAt(float p_percent)
    {
        return Interpolate(Points, p_percent, true);
    }

    public float GetCurvatureAt(float p_percent)
    {
        return InterpolateCurvature(Points, p_percent);
    }

    public float GetSlopeAt(float p_percent)
    {
        return InterpolateSlope(Points, p_percent);
    }

    private float InterpolateSlope(List<BakedCurvePoint> p_targetList, float p_ratio)
    {
        int fromIdx, toIdx;
        GetInterpolationIndices(p_ratio, out fromIdx, out toIdx);
        p_ratio = NormalizeRatio(p_ratio);

        float fromValue = p_targetList[fromIdx].VerticalCurveValue;
        float toValue = p_targetList[toIdx].VerticalCurveValue;
        float normalized = (p_ratio - fromIdx * m_pointToPointRatio) * m_inversePointToPointRatio;

        return Mathf.Lerp(fromValue, toValue, normalized);
    }

    private float InterpolateCurvature(List<BakedCurvePoint> p_targetList, float p_ratio)
    {
        int fromIdx, toIdx;
        GetInterpolationIndices(p_ratio, out fromIdx, out toIdx);
        p_ratio = NormalizeRatio(p_ratio);

        return Mathf.LerpAngle(
            p_targetList[fromIdx].CurveValue,
            p_targetList[toIdx].CurveValue,
            (p_ratio - fromIdx * m_pointToPointRatio) * m_inversePointToPointRatio);
    }
		
    private Vector3 Interpolate(List<BakedCurvePoint> p_targetList, float p_ratio, bool p_tangent)
    {		
        int fromIdx, toIdx;
        GetInterpolationIndices(p_ratio, out fromIdx, out toIdx);
        p_ratio = NormalizeRatio(p_ratio);

        if(p_tangent)
        {
            return Vector3.Lerp(
                p_targetList[fromIdx].TangentDirection,
                p_targetList[toIdx].TangentDirection,
                (p_ratio - fromIdx * m_pointToPointRatio) *  m_inversePointToPointRatio);
        }

        return Vector3.Lerp(
            p_targetList[fromIdx].Point, 
            p_targetList[toIdx].Point, 
            (p_ratio - fromIdx * m_pointToPointRatio) * m_inversePointToPointRatio);
    }

    private void GetInterpolationIndices(float p_ratio, out int p_fromIdx, out int p_toIdx)
    {
        // With 11 points and ratio 0.35 this gives 3.5, so the indices are 3 and 4 and the blend
        // factor is (0.35 - 0.3) * 10 = 0.5. A ratio exactly on a point yields that index twice.
        float normalized = NormalizeRatio(p_ratio) * (Points.Count - 1);
        p_fromIdx = Mathf.FloorToInt(normalized);
        p_toIdx = Mathf.CeilToInt(normalized);

        if (p_toIdx >= Points.Count) {
            p_toIdx = 0;
        }
    }

    private float NormalizeRatio(float p_ratio)
    {
        // Keeps only the fractional part: 1.25 becomes 0.25 and -0.25 becomes 0.75.
        float normalized = p_ratio - Mathf.FloorToInt(p_ratio);
        if (normalized < 0) {
            normalized = (1.0f - Mathf.Abs(normalized));
        }
        return normalized;
    }
}
