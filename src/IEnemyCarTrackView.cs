/*
 * Describes an enemy car's view: a non-player car view that also has a driver, a distance to the
 * player, delayed collisions and a debug box.
 */
using UnityEngine;

public interface IEnemyCarTrackView : INonPlayerCarTrackView, ICarTrackView
{
	void JustCollided();

	EnemyDriver Driver { get; }

	float DistanceToPlayer { get; }

	void ActivateCollisionsAfterDelay();

    Transform ModelTransform { get; }

    void UpdateBoxDebug(Vector3 position, Quaternion rotation, Vector3 scale);

    Quaternion LastLocalTrackOrientation { get; }
}
