/*
 * Holds one baked curve point. Its index, position and unit tangent are fixed at construction; its
 * target tangent, horizontal turn value and slope are filled in afterwards by the baker.
 */
using System;
using UnityEngine;

[Serializable]
public class BakedCurvePoint
{
    public int Index { get; private set; }
    public Vector3 Point { get; private set; }
    public Vector3 TangentDirection { get; private set; }
    public Vector3 TargetTangent { get; set; }
    public float CurveValue { get; set; }
    public float VerticalCurveValue { get; set; }

    public BakedCurvePoint(int p_idx, Vector3 p_point, Vector3 p_normalizedTangent) {
        Index = p_idx;
        Point = p_point;
        TangentDirection = p_normalizedTangent;
    }
}
