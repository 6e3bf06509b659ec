using UnityEngine;

namespace Branevia.Animation
{
    /// <summary>
    /// Placed on animator controller states: hands their enter and exit to the IAnimatorStateEnterHandler /
    /// IAnimatorStateExitHandler components on the animator's object.
    /// </summary>
    public class AnimatorStateHandlerBehaviour : StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (IAnimatorStateEnterHandler handler in animator.GetComponents<IAnimatorStateEnterHandler>())
            {
                handler.OnStateEnter(animator, stateInfo, layerIndex);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (IAnimatorStateExitHandler handler in animator.GetComponents<IAnimatorStateExitHandler>())
            {
                handler.OnStateExit(animator, stateInfo, layerIndex);
            }
        }
    }
}
