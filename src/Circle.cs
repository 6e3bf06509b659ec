/*
 * Circle given by a center and radius; Project returns its interval along an axis, with the radius
 * scaled by the axis length.
 */
using UnityEngine;

public struct Circle
{
    public Vector3 Center;
    public float Radius;

    public void Project(Vector3 direction, out float min, out float max)
    {
        float center = Vector3.Dot(Center, direction);
        float extents = Radius * direction.magnitude;

        min = center - extents;
        max = center + extents;
    }
}
