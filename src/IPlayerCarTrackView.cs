/*
 * Describes a player car view that adds collider disabling, vertical offset, sounds, a model
 * transform and turning intangible.
 */
using UnityEngine;

public interface IPlayerCarTrackView : ICarTrackView
{
    void DisableColliders();

	void SetVerticalOffset(float verticalOffset);

	GameObject MainViewObject {get;}

    PlayerCarSound Sounds { get; }

	Transform ModelTransform { get; }

    void TurnIntangible();
}
