/*
 * Plays one optional clip at the animator's position when an animator state is entered and another
 * when it is exited, both at the shared volume.
 */
using UnityEngine;
using EvleNor;


namespace EvleNor
{
    public class PlaySound : StateMachineBehaviour
    {

        public float volume = 0.7f;
        public AudioClip soundEnter, soundExit;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(soundEnter == null)
            {
                return;
            }

            // PlayClipAtPoint creates a temporary source at that point, so the sound stays where
            // it started even if the object moves.
            AudioSource.PlayClipAtPoint(soundEnter, animator.gameObject.transform.position, volume);
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(soundExit == null)
            {
                return;
            }

            AudioSource.PlayClipAtPoint(soundExit, animator.gameObject.transform.position, volume);
        }
    }
}
