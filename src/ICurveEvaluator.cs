/*
 * Evaluates a curve by percent offset to give a point and a tangent. It also reports progress,
 * travelled distance, a reference ghost car and the pose of the object it moves.
 */
using UnityEngine;

public interface ICurveEvaluator
{
	Vector3 GetPointAtCurvePercentOffset(float p_offset);
	Vector3 GetTangentAtCurvePercentOffset(float p_offset);

	Transform GetTransform();

	float GetCurrentPercent();

	float GetCurrentDistanceTravelled();

	GhostCar ReferenceCar
	{
		get;
	}

	bool IsInitialized
	{
		get;
	}

	Vector3 ObjectToMovePosition { get; }

	Vector3 ObjectToMoveForward { get; }
}
