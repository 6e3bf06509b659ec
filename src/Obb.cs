/*
 * Oriented box on the XZ plane given by its center, full size and a yaw in degrees about Y. Its
 * edge vectors and bounding radius are computed on first read and then cached, so changing Size or
 * Rotation afterwards leaves them stale. Project returns the smallest and largest dot products of
 * its four corners with an axis for separating-axis tests.
 */
using UnityEngine;

/// <summary>
/// Oriented bounding box, used for collision utils in OverlapsXZ
/// </summary>
public struct Obb
{
    public Vector3 Center;
    public Vector3 Size;
    public float Rotation;

    private Vector3 _baseA;
    private Vector3 _baseB;
    private float _radius;
    private bool _calculatedBases;

    private void CalculateBases()
    {
        if (!_calculatedBases)
        {
            Quaternion rotation = Quaternion.AngleAxis(Rotation, Vector3.up);
            _baseA = rotation * Vector3.forward * Size.z;
            _baseB = rotation * Vector3.right * Size.x;
            // Half the XZ diagonal; e.g. a 3 by 4 size gives 0.5 * 5 = 2.5. Size.y plays no part.
            _radius = 0.5f * Mathf.Sqrt(Size.x * Size.x + Size.z * Size.z);

            _calculatedBases = true;
        }
    }

    public Vector3 BaseA { get { CalculateBases(); return _baseA; } }
    public Vector3 BaseB { get { CalculateBases(); return _baseB; } }
    public float OuterRadius { get { CalculateBases(); return _radius; } }

    private static readonly Vector3[] _points = new Vector3[4];

    public void Project(Vector3 direction, out float min, out float max)
    {
        // Each corner is the center plus or minus half of each full-length edge vector.
        _points[0] = Center + 0.5f * (BaseA + BaseB);
        _points[1] = Center + 0.5f * (BaseA - BaseB);
        _points[2] = Center - 0.5f * (BaseA + BaseB);
        _points[3] = Center - 0.5f * (BaseA - BaseB);

        min = float.PositiveInfinity;
        max = float.NegativeInfinity;

        for (int i = 0; i < 4; ++i)
        {
            float projected = Vector3.Dot(_points[i], direction);
            min = Mathf.Min(min, projected);
            max = Mathf.Max(max, projected);
        }
    }
}
