/*
 * Runs a skip prompt over a sequence: the overlay fades in when the player presses the intent or
 * cancel button or moves the pointer, and fades out after showTime seconds without such input.
 * Completing the attached hold raises onSkip. Each frame the cursor is hidden if hideCursor is
 * set, otherwise shown unless the platform is hiding it.
 */
using UnityEngine;
using System;

namespace Galnefen
{
    public class SequenceSkipView : MonoBehaviour
    {
        /// <summary>
        /// For this many seconds after enabling, input is ignored and the overlay stays
        /// transparent.
        /// </summary>
        private const float enableFutzBuffer = 1f;
        public Action onSkip;
        public bool hideCursor;
        public float showTime = 4f;
        public HoldInteraction holdInteraction;
        public CanvasGroup canvasGroup;

        public bool isShowing { get; private set; }
        float timeSinceFutz;
        float bufferTimeRemaining;

        void OnEnable()
        {
            isShowing = false;
            canvasGroup.alpha = 0f;
            bufferTimeRemaining = enableFutzBuffer;
            holdInteraction.onCompleteHold += OnCompleteHold;
        }

        void OnDisable()
        {
            canvasGroup.alpha = 0f;
            Cursor.visible = !PlatformController.I.isHidingCursor;
            holdInteraction.onCompleteHold -= OnCompleteHold;
        }

        void Update()
        {
            UpdateCursor();
            UpdateVisibility();
        }

        void UpdateCursor()
        {
            if (hideCursor)
            {
                Cursor.visible = false;
                return;
            }
            Cursor.visible = !PlatformController.I.isHidingCursor;
        }

        void UpdateVisibility()
        {
            if (bufferTimeRemaining > 0f)
            {
                bufferTimeRemaining -= Time.deltaTime;
                return;
            }

            bool isFutzDown = GalnefenInput.I.IsIntentButtonDown("Default") || GalnefenInput.I.IsCancelButtonDown("Default");
            bool isMouseActive = GalnefenInput.I.currentPointer != null ? GalnefenInput.I.currentPointer.Value.delta != Vector2.zero : false;
            bool futzRecommended = isFutzDown || isMouseActive;

            if (futzRecommended && isShowing == false)
            {
                isShowing = true;
            }
            else if (isShowing && timeSinceFutz >= showTime)
            {
                isShowing = false;
            }

            if (futzRecommended)
            {
                timeSinceFutz = 0f;
            }
            else
            {
                timeSinceFutz += Time.deltaTime;
            }
            // At 60 fps the blend factor is about 0.33 a frame, and Lerp clamps it to 1 on frames
            // slower than 0.05 seconds.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, isShowing ? 1f : 0f, Time.deltaTime * 20f);
        }

        void OnCompleteHold()
        {
            onSkip?.Invoke();
        }
    }
}
