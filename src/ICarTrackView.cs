using UnityEngine;

/// <summary>
/// Shared view contract for every car on the track, player or not.
/// </summary>
public interface ICarTrackView
{
	/// <summary>
	/// Use WidthActual when a stable size is needed, because Width can change between frames.
	/// </summary>
	float Width {get;}										// Physical width of the car. May change at any time.
	float WidthActual {get;}								// Physical width of the car. Never changes.
	float Length {get;}										// Physical depth of the car. Never changes.
	Bounds Bounds {get;}

	BaseCar Controller { get;set; }

	float LateralOffset { get;set; }

	Transform CarTransform {get;}

	CarCollidable ModelCollidable {get;}

	Vector3 LastFramePosition {get;}
	bool Visible {get;}
	
	TireBoundsListener TireListener{get;}

	void InitializeModel(GameObject p_modelPrefab);

	void ApplyLateralImpact(float p_force, float p_sign);
	void SetTurningDirection(float p_direction);

	void SetBrakeLightOn(bool p_on);
	void SetNitroOn(bool p_on);
	bool GetNitroOn();
	void PlayNitroSmoke();
	void PlayStartBoosting(bool p_on, float duration);

	string CarName {get;}

	void SpawnParticle(GameObject particle, Vector3 relativePosition);

    /// <summary>
    /// Queues work to run later in the frame instead of running it at once.
    /// </summary>
    void StoreActionForLateUpdate(System.Action action);

	string CarModelId { get; }

	void DisableView();
	ICarAnimationController AnimController { get; }
	TrackManager Track { get; }
}
