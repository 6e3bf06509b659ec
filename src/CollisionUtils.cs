using System;
using UnityEngine;

/// <summary>
/// Utility class for when we need to collide shapes on the XZ plane (seen from above), because:
///     1. Unity's 3D collider doesn't always work properly for axis-aligned boxes
///     2. Unity's 2D collider only works on the XY plane
/// </summary>
public static class CollisionUtils
{
    /// <summary>
    /// One axis buffer shared by all overloads. Calls must not overlap, and each overload refills
    /// only the slots it reads.
    /// </summary>
    private static readonly Vector3[] _axes = new Vector3[4];

    /// <summary>
    /// Detect collisions between two OOBs on the XZ plane (from above)
    /// http://www.geometrictools.com/Documentation/MethodOfSeparatingAxes.pdf
    /// </summary>
    public static bool OverlapsXZ(Obb a, Obb b)
    {
        Vector3 delta = a.Center - b.Center;
        // Height is ignored, so shapes at different y still collide when they overlap as seen from
        // above.
        delta.y = 0.0f;

        // Compared squared to avoid a square root. For example, outer radii 2.5 and 1 give 12.25.
        float maxSqrDist = (a.OuterRadius + b.OuterRadius);
        maxSqrDist *= maxSqrDist;

        if (Vector3.SqrMagnitude(delta) > maxSqrDist)
            return false;

        // For two rectangles, each one's two edge directions are enough. If none of these four
        // axes separates them, they overlap.
        _axes[0] = a.BaseA;
        _axes[1] = a.BaseB;
        _axes[2] = b.BaseB;
        _axes[3] = b.BaseA;

        for (int i = 0; i < 4; ++i)
        {
            float minA, maxA;
            a.Project(_axes[i], out minA, out maxA);

            float minB, maxB;
            b.Project(_axes[i], out minB, out maxB);

            // A gap on any single axis proves the shapes are apart, so the loop stops early.
            if (maxA < minB || maxB < minA)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Detect collisions between an OBB and a circle on the XZ plane (from above)
    /// http://www.geometrictools.com/Documentation/MethodOfSeparatingAxes.pdf
    /// </summary>
    public static bool OverlapsXZ(Obb a, Circle b)
    {
        Vector3 delta = a.Center - b.Center;
        delta.y = 0.0f;

        float maxSqrDist = (a.OuterRadius + b.Radius);
        maxSqrDist *= maxSqrDist;

        if (Vector3.SqrMagnitude(delta) > maxSqrDist)
            return false;

        _axes[0] = a.BaseA;
        _axes[1] = a.BaseB;

        for (int i = 0; i < 2; ++i)
        {
            float minA, maxA;
            a.Project(_axes[i], out minA, out maxA);

            float minB, maxB;
            b.Project(_axes[i], out minB, out maxB);

            if (maxA < minB || maxB < minA)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Detect collisions between an OBB and a capsule on the XZ plane (from above)
    /// http://www.geometrictools.com/Documentation/MethodOfSeparatingAxes.pdf
    /// </summary>
    public static bool OverlapsXZ(Obb a, Capsule b)
    {
        // Quick dirty check
        Vector3 delta = a.Center - b.Center;
        delta.y = 0.0f;

        float maxSqrDist = (a.OuterRadius + b.OuterRadius);
        maxSqrDist *= maxSqrDist;

        if (Vector3.SqrMagnitude(delta) > maxSqrDist)
            return false;

        // The box edges, then the capsule's length and cross axes.
        _axes[0] = a.BaseA;
        _axes[1] = a.BaseB;
        _axes[2] = b.BaseA;
        _axes[3] = b.BaseB;

        // Reads _axes when it is called, not when it is created, so refilling slots 0 and 1 below
        // changes what check(0) and check(1) test.
        Predicate<int> check = (i) =>
        {
            float minA, maxA;
            a.Project(_axes[i], out minA, out maxA);

            float minB, maxB;
            b.Project(_axes[i], out minB, out maxB);

            if (maxA < minB || maxB < minA)
                return false;

            return true;
        };
        
        for (int i = 0; i < 4; ++i)
            if (!check(i))
                return false;

        // The axes from the box center to each end circle, which separate near the capsule's
        // rounded ends.
        _axes[0] = a.Center - b.CenterA;
        _axes[1] = a.Center - b.CenterB;

        for (int i = 0; i < 2; ++i)
            if (!check(i))
                return false;

        return true;
    }
}
