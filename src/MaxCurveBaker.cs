/*
 * Bakes a closed curve from the child transforms of a given object, taken in name order after
 * ListUtils normalizes leading zeros. Neighbours closer than 0.01 are dropped. Each remaining
 * point gets a unit tangent toward the next, a signed horizontal turn angle and a slope, both in
 * degrees, and the turn angles are Gaussian-smoothed. The first point is appended again to close
 * the loop. The result is kept in LastBakedCurve, which GetBakedPoints reads, so Bake must run
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Assertions;

public class MaxCurveBaker : MonoBehaviour, ICurveBaker
{	
    public BakedCurve LastBakedCurve { get; private set; }

    public List<Vector3> GetBakedPoints()
    {
        return LastBakedCurve.PointPositions;
    }

    public BakedCurve Bake(Transform p_originalCurve)
    {
        List<Transform> points = new List<Transform>(p_originalCurve.gameObject.GetComponentsInChildren<Transform>());
        points.Remove(p_originalCurve); //remove the parent transform from enumeration
        ListUtils.NormalizeLeadingZeroesInNames(points);
        points.Sort(delegate(Transform a, Transform b)
        {
            return a.name.CompareTo(b.name);
        });

        List<BakedCurvePoint> bakedPoints = new List<BakedCurvePoint>();

        // Starts at 1, so the first sorted child is never dropped; a point within 0.01 of its next
        // neighbour is removed and the same index is checked again.
        for (int i = 1; i < points.Count; i++)
        {
            Transform currentTransform = points[i];
            Transform next = ListUtils.GetNext(i, points);

            if (Vector3.Distance(currentTransform.position, next.position) < 0.01f)
            {
                points.RemoveAt(i--);
                continue;
            }
        }

        for (int i = 0; i < points.Count; i++)
        {
            Transform currentTransform = points[i];
            Transform next = ListUtils.GetNext(i, points);

            Vector3 point = currentTransform.position;
            Vector3 normTangent = (next.position - point).normalized;

            BakedCurvePoint bakedPoint = new BakedCurvePoint(i, point, normTangent);
            bakedPoints.Add(bakedPoint);
        }

        for (int i = 0; i < bakedPoints.Count; i++)
        {
            BakedCurvePoint prev = ListUtils.GetPrevious(i, bakedPoints);

            BakedCurvePoint currentPoint = bakedPoints[i];
            BakedCurvePoint nextPoint = ListUtils.GetRelativePosition(i, 1, bakedPoints);

            // The turn angle at a point lies between the incoming direction, which is the previous
            // point's tangent, and the outgoing one.
            Vector3 tangentDir = prev.TangentDirection;
            Vector3 targetTangentDir = (nextPoint.Point - currentPoint.Point).normalized;

            currentPoint.TargetTangent = targetTangentDir;
            currentPoint.CurveValue = GetCurvature(tangentDir, targetTangentDir);
            currentPoint.VerticalCurveValue = GetSlope(targetTangentDir);
        }

        ApplyGaussianFunction(bakedPoints, 3.0f);

        // The same first object is appended, so the final segment ends where the loop started.
        bakedPoints.Add(bakedPoints[0]);
        return LastBakedCurve = new BakedCurve(bakedPoints);
    }

    private float Gaussian(float sigma, float x)
    {
        float a = 1.0f / (sigma * Mathf.Sqrt(2.0f * Mathf.PI));
        float b = Mathf.Exp(-(x * x) / (2.0f * sigma * sigma));
        return a * b;
    }

    private float GetCurvature(Vector3 p_baseTangent, Vector3 p_targetTangent)
    {
        // Height is ignored: tangents are flattened and the cross product's y gives the sign, so
        // (0,0,1) to (1,0,0) gives +90. Collinear directions get a plus sign.
        p_baseTangent.y = 0;
        p_targetTangent.y = 0;

        var cross = Vector3.Cross(p_baseTangent, p_targetTangent);
        int sign = (cross.y >= 0) ? 1 : -1;

        float angle = Vector3.Angle(p_baseTangent, p_targetTangent) * sign;
        return angle;
    }

    private float GetSlope(Vector3 p_tangent)
    {
        // Angle of the tangent above the horizontal plane: (0,1,1) normalized gives 45, and
        // downward tangents give negative values.
        float len = p_tangent.x * p_tangent.x + p_tangent.z * p_tangent.z;
        len = Mathf.Sqrt(len);

        float angle = Mathf.Atan2(p_tangent.y, len) * Mathf.Rad2Deg;

        return angle;
    }

    private void ApplyGaussianFunction(IList<BakedCurvePoint> p_list, float p_sigma)
    {
        List<float> weights = new List<float>();
        // The kernel radius is at least 3; sigma 3 gives 9, so each point uses 19 weights. Side
        // weights are counted twice in the normalization, so the applied weights sum to one.
        int size = Mathf.Max(3, (int)(3f * p_sigma));
        float normalization = 0;
        for (int i = 0; i <= size; i++)
        {
            float g = Gaussian(p_sigma, i);
            weights.Add(g);
            normalization += g * (i == 0 ? 1 : 2);
        }

        // Smoothed values go to a separate list and are written back afterwards, so every point is
        // smoothed from unsmoothed neighbours fetched through ListUtils.GetRelativePosition.
        List<float> curveValues = new List<float>();
        for (int i = 0; i < p_list.Count; i++)
        {
            float value = 0;
            for (int j = -size; j <= size; j++)
            {
                int weightIdx = System.Math.Abs(j);
                value += weights[weightIdx] * (ListUtils.GetRelativePosition(i, j, p_list).CurveValue);
            }
            curveValues.Add(value / normalization);
        }

        for (int i = 0; i < p_list.Count; i++)
        {
            var point = p_list[i];
            point.CurveValue = curveValues[i];
        }
    }

    private void ApplyAveraging(IList<BakedCurvePoint> p_list, int p_window, float p_angleThreshold)
    {
        List<float> curveValues = new List<float>();

        for (int i = 0; i < p_list.Count; i++)
        {
            BakedCurvePoint currentPoint = p_list[i];

            // Angles below the threshold are kept. Larger ones become the mean of the neighbours
            // within the window, leaving out the point itself and any nonzero neighbour of
            // opposite sign.
            if (Mathf.Abs(currentPoint.CurveValue) < p_angleThreshold)
            {
                curveValues.Add(currentPoint.CurveValue);
                continue;
            }
            float sign = Mathf.Sign(currentPoint.CurveValue);

            float average = 0;
            int samples = 0;

            for (int j = -p_window; j <= p_window; j++)
            {
                if (j == 0)
                {
                    continue;
                }

                BakedCurvePoint point = ListUtils.GetRelativePosition(i, j, p_list);
                if (point.CurveValue != 0 && Mathf.Sign(point.CurveValue) != sign)
                {
                    continue;
                }

                average += ListUtils.GetRelativePosition(i, j, p_list).CurveValue;
                samples++;
            }
            curveValues.Add(average / samples);
        }

        for (int i = 0; i < p_list.Count; i++)
        {
            var point = p_list[i];
            point.CurveValue = curveValues[i];
        }
    }
}
