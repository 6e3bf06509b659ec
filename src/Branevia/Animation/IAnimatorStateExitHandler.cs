using UnityEngine;

namespace Branevia.Animation
{
    /// <summary>
    /// Told when an animator state is left; same signature as StateMachineBehaviour.OnStateExit.
    /// </summary>
    public interface IAnimatorStateExitHandler
    {
        void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    }
}
