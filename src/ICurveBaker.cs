/*
 * Bakes a curve from a parent Transform and exposes the list of baked points.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ICurveBaker
{
    BakedCurve Bake(Transform p_curveParent);

	List<Vector3> GetBakedPoints();
}
