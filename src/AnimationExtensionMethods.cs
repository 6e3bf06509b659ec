/*
 * Restarts a named clip on a legacy Animation component from one end, playing forward or in
 * reverse. A coroutine form waits until the clip stops.
 */
using System.Collections;
using UnityEngine;

public static class AnimationExtensionMethods
{
    #region Inner types

    public enum PlayDirection
    {
        Forward,
        Backward
    }

    #endregion

    #region EXTENSION METHODS

    /// <summary>
    /// Backward play negates the speed and starts at normalizedTime 1, so speed 2 becomes -2 and
    /// runs from the end toward 0. A null component or an unknown clip name does nothing.
    /// </summary>
    public static void RewindAndPlay(this Animation p_animation, string p_animationName, PlayDirection p_direction = PlayDirection.Forward, float p_speed = 1.0f)
    {
        if (p_animation == null)
            return;

        var targetAnimation = p_animation[p_animationName];
        if (targetAnimation != null)
        {
            switch (p_direction)
            {
            case PlayDirection.Backward:
                targetAnimation.speed          = -p_speed;
                targetAnimation.normalizedTime =  1.0f;
                break;
                
            default:
                targetAnimation.speed          = p_speed;
                targetAnimation.normalizedTime = 0;
                break;
            }

            p_animation.Play(p_animationName);
        }
    }

    /// <summary>
    /// Yields one frame at a time while IsPlaying reports the clip. A null component or a missing
    /// clip therefore finishes at once.
    /// </summary>
    public static IEnumerator RewindAndWaitPlayCR(this Animation p_animation, string p_animationName, PlayDirection p_direction = PlayDirection.Forward, float p_speed = 1.0f)
    {
        if (p_animation != null)
        {
            RewindAndPlay(p_animation, p_animationName, p_direction, p_speed);
            while (p_animation.IsPlaying(p_animationName))
                yield return null;
        }
    }

    #endregion
}
