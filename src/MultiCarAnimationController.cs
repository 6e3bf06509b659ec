/*
 * Fans every ICarAnimationController call out to a list copied from the constructor's argument, so
 * later changes to that sequence do not affect it. Commands run on each controller in list order.
 * IsPlaying and IsPlayingOneOf return true if any controller does, and they stop asking at the
 * first. CurrentAnimation reads only the first controller, so an empty list makes it throw
 * ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using System.Linq;

public class MultiCarAnimationController : ICarAnimationController
{
    private readonly List<ICarAnimationController> _controllers;

    public MultiCarAnimationController (IEnumerable<ICarAnimationController> animationControllers)
    {
        _controllers = new List<ICarAnimationController>(animationControllers);
    }

    public ECarAnimation CurrentAnimation
    {
        get { return _controllers[0].CurrentAnimation; }
    }

    /// <summary>
    /// Members other than CurrentAnimation are explicit interface implementations, reachable only
    /// through an ICarAnimationController reference.
    /// </summary>
    void ICarAnimationController.Enable(bool p_enable)
    {
        foreach (var controller in _controllers)
            controller.Enable(p_enable);
    }

    void ICarAnimationController.Disable()
    {
        foreach (var controller in _controllers)
            controller.Disable();
    }

    void ICarAnimationController.Play(ECarAnimation p_animation)
    {
        foreach (var controller in _controllers)
            controller.Play(p_animation);
    }

    void ICarAnimationController.OverridePlay(ECarAnimation p_animation)
    {
        foreach (var controller in _controllers)
           controller.OverridePlay(p_animation);
    }

    void ICarAnimationController.StopAll()
    {
        foreach (var controller in _controllers)
            controller.StopAll();
    }

    void ICarAnimationController.Stop(ECarAnimation p_animation)
    {
        foreach (var controller in _controllers)
            controller.Stop(p_animation);
    }

    void ICarAnimationController.StopRetro(ECarAnimation p_animation)
    {
        foreach (var controller in _controllers)
            controller.StopRetro(p_animation);
    }

    bool ICarAnimationController.IsPlaying(ECarAnimation p_animation)
    {
        // An empty list gives false.
        return _controllers.Any(controller => controller.IsPlaying(p_animation));
    }

    bool ICarAnimationController.IsPlayingOneOf(params ECarAnimation[] p_animations)
    {
        return _controllers.Any(controller => controller.IsPlayingOneOf(p_animations));
    }
}
