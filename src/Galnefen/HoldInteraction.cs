/*
 * Turns holding an input action, a toggle button, or both into a progress value from 0 to 1 that
 * drives the animator's Progress float. Progress fills over holdTime seconds while held and drains
 * over releaseTime after an early release; reaching 1 raises onCompleteHold once, and the first
 * released frame after that raises onReleaseCompletedHold and resets. With stayCompleted set, a
 * finished hold stays frozen until the component is re-enabled with resetProgressOnEnable.
 */
using UnityEngine;
using Galnefen.Attributes;
using System;

namespace Galnefen
{
    public class HoldInteraction : MonoBehaviour
    {
        private static readonly int PROGRESS_HASH = Animator.StringToHash("Progress");

        public Action onStartHold;
        public Action onCancelHold;
        public Action onCompleteHold;
        public Action onReleaseCompletedHold;

        public float holdTime = 1f;
        public float releaseTime = 0.25f;
        public bool stayCompleted = false;
        public bool resetProgressOnEnable = true;

        [Cached] public Animator animator;

        [Header("Hold Targets")]
        public string holdAction;
        public ToggleButton holdButton;

        public float progress { get; private set; }
        public bool didComplete { get; private set; }

        public bool isHolding => isHoldingButton || isHoldingAction;
        public bool hasButton => holdButton != null;
        public bool hasAction => !string.IsNullOrEmpty(holdAction);

        bool isHoldingButton = false;
        bool isHoldingAction = false;
        bool wasHolding = false;

        void OnEnable()
        {
            if (hasAction)
            {
                // The stop call in OnDisable uses holdAction as it stands then, so starts and
                // stops pair only if the name is unchanged in between.
                GalnefenInput.I.StartProcessingAction(holdAction);
            }
            
            if (resetProgressOnEnable)
            {
                progress = 0f;
                didComplete = false;
                UpdateProgress();
            }
        }

        void OnDisable()
        {
            if (hasAction)
            {
                GalnefenInput.I.StopProcessingAction(holdAction);
            }
        }

        void Update()
        {
            if (didComplete && stayCompleted)
            {
                return;
            }

            isHoldingAction = hasAction && GalnefenInput.I.IsActionOn(holdAction);
            isHoldingButton = hasButton && holdButton.isHoldActive;
            if (isHolding)
            {
                if (wasHolding == false)
                {
                    onStartHold?.Invoke();
                }

                // E.g. holdTime 1 at 60 fps adds about 0.017 a frame, filling in about 60 frames;
                // a holdTime of 0 gives an infinite step, clamped to 1 on the first held frame.
                float speed = 1f / holdTime;
                float change = speed * Time.deltaTime;
                progress = Mathf.Clamp01(progress + change);

                if (didComplete == false && progress >= 1f)
                {
                    didComplete = true;
                    onCompleteHold?.Invoke();
                }

                UpdateProgress();
            }
            else if (didComplete == false && progress > 0f)
            {
                // Cancel fires only on the first frame after release while progress drains; e.g.
                // releaseTime 0.25 empties a half-filled bar in 0.125 seconds.
                if (wasHolding == true)
                {
                    onCancelHold?.Invoke();
                }

                float speed = 1f / releaseTime;
                float change = speed * Time.deltaTime;
                progress = Mathf.Clamp01(progress - change);
                UpdateProgress();
            }
            else if (didComplete == true)
            {
                onReleaseCompletedHold?.Invoke();

                progress = 0f;
                didComplete = false;
                UpdateProgress();
            }
            wasHolding = isHolding;
        }

        void UpdateProgress()
        {
            animator.SetFloat(PROGRESS_HASH, progress);
        }
    }
}
