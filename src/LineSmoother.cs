using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only a static helper is used here, so no instance is needed.
/// </summary>
public class LineSmoother : MonoBehaviour
{
    /// <summary>
    /// Returns a list of evenly distributed points using a SmoothLine algorithm.
    /// The resulting line will be dense at curves, and sparse in segments.
    /// The missing tangents are calculated using SmoothTangents.
    /// </summary>
    /// <param name="inputPoints">The points in world space.</param>
    /// <param name="inputTangents">The tangents. Use Vector3.zero where the tangents should be calculated.</param>
    /// <param name="segmentSize">The approximate size of the segments.</param>
    /// <returns>An array of evenly distributed world points.</returns>
    public static Vector3[] SmoothLine(Vector3[] inputPoints, Vector3[] inputTangents, float segmentSize)
    {
        // Each point is keyed at time i, so the curves run by point index, not by distance.
        // inputTangents must be at least as long as inputPoints.
        AnimationCurve xc = new AnimationCurve();
        AnimationCurve yc = new AnimationCurve();
        AnimationCurve zc = new AnimationCurve();

        Keyframe[] xKF = new Keyframe[inputPoints.Length];
        Keyframe[] yKF = new Keyframe[inputPoints.Length];
        Keyframe[] zKF = new Keyframe[inputPoints.Length];

        for (int i = 0; i < inputPoints.Length; i++)
        {
            // A tangent with any non-zero component is used as both in and out tangent on all
            // three axes.
            if (inputTangents[i] != Vector3.zero) // do not calculate zero tangents
            {
                xKF[i] = new Keyframe(i, inputPoints[i].x, inputTangents[i].x, inputTangents[i].x);
                yKF[i] = new Keyframe(i, inputPoints[i].y, inputTangents[i].y, inputTangents[i].y);
                zKF[i] = new Keyframe(i, inputPoints[i].z, inputTangents[i].z, inputTangents[i].z);
            }
            else // calculate the tangents
            {
                // Keyframe(time, value) starts with zero tangents, which the smoothing pass below
                // looks for.
                xKF[i] = new Keyframe(i, inputPoints[i].x);
                yKF[i] = new Keyframe(i, inputPoints[i].y);
                zKF[i] = new Keyframe(i, inputPoints[i].z);
            }
        }

        xc.keys = xKF;
        yc.keys = yKF;
        zc.keys = zKF;

        // calculate tangents of the inputPoints using smoothing
        for (int i = 0; i < inputPoints.Length; i++)
        {
            // Tested per axis, so a given tangent with a zero component still has that axis
            // smoothed.
            if (xc.keys[i].inTangent == 0) xc.SmoothTangents(i, 0);
            if (yc.keys[i].inTangent == 0) yc.SmoothTangents(i, 0);
            if (zc.keys[i].inTangent == 0) zc.SmoothTangents(i, 0);
        }

        List<Vector3> smoothPoints = new List<Vector3>();
        for (int i = 0; i < inputPoints.Length; i++)
        {
            // Original points are always kept. A segment's end point is added by the next
            // iteration, and empty input returns an empty array.
            smoothPoints.Add(inputPoints[i]);
            if (i + 1 < inputPoints.Length) //not the last point
            {
                float length = Vector3.Distance(inputPoints[i], inputPoints[i + 1]); // length of segment
                // Truncated. For example, length 5 and segmentSize 2 give 2 pieces and one new
                // point at i + 0.5. Segments shorter than twice segmentSize get no new points.
                int nrPieces = (int)(length / segmentSize); // number of new points on segment

                for (int n = 1; n < nrPieces; n++) // place new points
                {
                    // Curve time is i plus the fraction along the segment.
                    float progression = (float)n / (float)nrPieces + i;
                    Vector3 newPos = new Vector3(xc.Evaluate(progression), yc.Evaluate(progression), zc.Evaluate(progression));
                    smoothPoints.Add(newPos);
                }
            }
        }

        return smoothPoints.ToArray();
    }
}
