/*
 * Controls a car's animations. It enables or disables them, plays or overrides one, stops one or
 * all, and reports which are playing. IsPlayingOneOf takes params, so callers can pass several
 * animations inline.
 */
using UnityEngine;
using UnityEngine.UI;

public interface ICarAnimationController
{
	ECarAnimation CurrentAnimation {get;}

	void Enable(bool p_enable = true);
	void Disable();

	void Play(ECarAnimation p_animation);
    void OverridePlay(ECarAnimation p_animation);

    void StopAll();
    
    void Stop(ECarAnimation p_animation);

    void StopRetro(ECarAnimation p_animation);

    bool IsPlaying(ECarAnimation p_animation);

    bool IsPlayingOneOf(params ECarAnimation[] p_animations);
}
