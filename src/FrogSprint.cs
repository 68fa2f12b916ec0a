/*
 * Animator state behaviour that turns gravity on for the parent Frog's controller both on entering
 * and on exiting the state.
 */
using UnityEngine;

public class FrogSprint : StateMachineBehaviour
{
    [SerializeField] Frog frog;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (frog == null)
        {
            // Found on the first entry and cached in the field, so later calls skip the search.
            frog = animator.GetComponentInParent<Frog>();
        }

        if (frog != null)
        {
            frog.controller.useGravity = true;
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (frog != null)
        {
            frog.controller.useGravity = true;
        }
    }
}
