/*
 * An Animator state behaviour that sends the message named in signal to the animator's GameObject
 * once per entry into the state. It sends when normalized time first reaches 1, which is the end
 * of the first play-through. Entering the state re-arms it. An update or the exit then sends the
 * message.
 */
using UnityEngine;

namespace Galnefen
{
    public class SignalAnimationComplete : StateMachineBehaviour
    {
        public string signal = "Signal_OnAnimationComplete";
        public SendMessageOptions sendOptions;

        /// <summary>
        /// Set after sending and cleared on entry, so looping states send only once per entry.
        /// </summary>
        private bool signaled;

        //- INTERNAL -//

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            signaled = false;
        }

        public override void OnStateUpdate(Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex)
        {
            if (!signaled && stateInfo.normalizedTime >= 1)
            {
                Signal(animator, layerIndex);
            }
        }

        public override void OnStateExit(Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex)
        {
            // Exit checks again in case the end was reached without an update sending the message.
            // A state left before normalized time reaches 1 sends nothing.
            if (!signaled && stateInfo.normalizedTime >= 1)
            {
                Signal(animator, layerIndex);
            }
        }

        private void Signal(Animator animator, int layerIndex)
        {
            animator.gameObject.SendMessage(signal, sendOptions);
            signaled = true;
        }
    }
}
