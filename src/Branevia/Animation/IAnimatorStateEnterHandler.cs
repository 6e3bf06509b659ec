using UnityEngine;

namespace Branevia.Animation
{
    /// <summary>
    /// Told when an animator state is entered; same signature as StateMachineBehaviour.OnStateEnter.
    /// </summary>
    public interface IAnimatorStateEnterHandler
    {
        void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    }
}
