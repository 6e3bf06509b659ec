/*
 * Describes a non-player car view that is told when it appears or vanishes on a track, and where
 * it is.
 */
using UnityEngine;

public interface INonPlayerCarTrackView : ICarTrackView
{
	void Vanished(TrackManager track);

	void Appeared(TrackManager track);

	void SetPositionInfo(TrackManager track, float pPercent, float pViewDistance, float getCarPercent);

	bool IsInSight { get; }
}
