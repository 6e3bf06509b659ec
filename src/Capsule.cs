/*
 * Capsule given by two end centers and a radius. Its derived center, bounding radius and axes are
 * recomputed on each property read, and it projects onto an axis as an interval for
 * separating-axis overlap tests.
 */
using UnityEngine;

public struct Capsule
{
    public Vector3 CenterA;
    public Vector3 CenterB;

    public float Radius;

    private float _outerRadius;
    private Vector3 _center;
    private Vector3 _baseA;
    private Vector3 _baseB;
    private bool _calculatedBases;

    public float OuterRadius { get { CalculateBases(); return _outerRadius; } }
    public Vector3 Center { get { CalculateBases(); return _center; } }
    public Vector3 BaseA { get { CalculateBases(); return _baseA; } }
    public Vector3 BaseB { get { CalculateBases(); return _baseB; } }

    private void CalculateBases()
    {
        _center = 0.5f * (CenterA + CenterB);
        // Used as the bounding radius for the quick distance check; e.g. ends 4 apart with radius
        // 1 give 4 + 2 = 6.
        _outerRadius = Vector3.Distance(CenterA, CenterB) + 2 * Radius;

        _baseA = CenterB - CenterA;
        // Perpendicular to the segment in the XZ plane with the height dropped; e.g. (1,0,2)
        // becomes (2,0,-1).
        _baseB = new Vector3(_baseA.z, 0.0f, -_baseA.x);
    }

    private static readonly Vector3[] _points = new Vector3[2];

    public void Project(Vector3 direction, out float min, out float max)
    {
        // http://www.geometrictools.com/LibMathematics/Intersection/Wm5IntrSegment3Capsule3.cpp

        _points[0] = CenterA;
        _points[1] = CenterB;

        // Scaling by the axis length keeps the radius in the same units as the unnormalized dot
        // products below.
        float extents = Radius * direction.magnitude;

        min = float.PositiveInfinity;
        max = float.NegativeInfinity;

        for (int i = 0; i < 2; ++i)
        {
            float center = Vector3.Dot(_points[i], direction);

            min = Mathf.Min(min, center - extents);
            max = Mathf.Max(max, center + extents);
        }
    }
}
