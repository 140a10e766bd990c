using UnityEngine;
using TextFx;

namespace EvleNor
{
    /// <summary>
    /// Plays the child TextFx animation when the animator enters the state and resets it when the
    /// animator leaves the state.
    /// </summary>
    public class PlayTextFx : StateMachineBehaviour {

        protected TextFxTextMeshProUGUI textRenderer;

        // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The renderer is cached on first entry, so every later entry reuses it.
            if(textRenderer == null) { textRenderer = animator.gameObject.GetComponentInChildren<TextFxTextMeshProUGUI>(); }
            if (textRenderer != null ) { textRenderer.AnimationManager.PlayAnimation(); }
        }

        // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (textRenderer != null) { textRenderer.AnimationManager.ResetAnimation(); }
        }
    }
}
