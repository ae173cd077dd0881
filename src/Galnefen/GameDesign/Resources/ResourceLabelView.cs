/*
 * Shows a Resource's amount in a TextMeshPro label built from a template, and refreshes it when
 * the resource raises its amount or max events. SetResource subscribes and draws the current
 * value. Each event goes through UpdateDisplay, which acts only when the amount differs from
 * lastUpdatedValue, then either draws at once or starts a count-up coroutine. Animation runs are
 * tagged with animId, so a newer run or SkipAnimation makes older runs quit. With autoActivate the
 * object switches itself on and off by value, so subscriptions are not tied to OnEnable and
 * OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.GameDesign.Resources
{
    public class ResourceLabelView : ResourceView
    {
        #region Interface
        // Callbacks
        public Action onAnimationComplete;
        #endregion

        #region Fields
        // Settings
        public Resource resource { get; private set; }
        public TMP_Text label;
        [Tooltip("{value} = current value\n{max} = max value\n{remaining} = max-value")]
        public string format = "{value}/{max}";
        public AnimationType animationType;

        [HideIfEnum("animationType", "None")] public int defaultAnimStartValue;
        /// <summary>
        /// Units added per second: at 1000 and 60 frames per second the shown value climbs by about
        /// 16.7 per frame.
        /// </summary>
        [ShowIfEnum("animationType", "Speed")] public float animSpeed = 1000;

        [Tooltip("Add commas to numbers larger than 999?")] public bool addCommas;

        [Tooltip(
            "Turn this on to have this GameObject automatically enable/disable if the value is >0")]
        public bool autoActivate;

        public bool changeColor;
        [ShowIfBool(nameof(changeColor))] public Color defaultColor;
        [ShowIfBool(nameof(changeColor))] public Color aboveStartAmntColor;
        [ShowIfBool(nameof(changeColor))] public Color belowStartAmntColor;

        // Status
        public bool isAnimating { get; private set; }

        // Internal
        private int animId;
        /// <summary>
        /// Amount last handled by UpdateDisplay; a count-up starts from here, not from what the
        /// label currently shows.
        /// </summary>
        private int lastUpdatedValue;
        #endregion

        #region Unity Lifecycle
        void Reset()
        {
            label = GetComponent<TMP_Text>();
        }

        /// <summary>
        /// Redraws on enable because UpdateDisplay ignores changes while the object is inactive.
        /// </summary>
        private void OnEnable()
        {
            if (!autoActivate)
            {
                StartListening();
            }

            if (resource != null)
            {
                ShowValue(resource.amount);
                lastUpdatedValue = resource.amount;
            }
        }

        private void OnDisable()
        {
            if (!autoActivate)
            {
                StopListening();
            }
        }
        #endregion

        #region Callbacks
        void StartListening()
        {
            if (resource == null)
            {
                return;
            }

            resource.onChangeAmount += OnChangeAmount;
            resource.onChangeMax += OnChangeMax;
        }

        void StopListening()
        {
            if (resource == null)
            {
                return;
            }

            resource.onChangeAmount -= OnChangeAmount;
            resource.onChangeMax -= OnChangeMax;
        }

        void OnChangeMax(int oldMax, int newMax)
        {
            UpdateDisplay();
        }

        void OnChangeAmount(ResourceChangeRecord record)
        {
            UpdateDisplay();
        }
        #endregion

        #region Display
        void UpdateDisplay()
        {
            if (resource == null)
            {
                return;
            }

            // Coroutines can't be started on an inactive object, and OnEnable redraws the value
            // later anyway. A label that hid itself shows itself again once the amount is above
            // zero.
            if (!gameObject.activeInHierarchy)
            {
                if (autoActivate && resource.amount > 0) gameObject.SetActive(true);
                return;
            }

            // Only a difference from the last handled amount triggers a redraw.
            if (lastUpdatedValue != resource.amount)
            {
                switch (animationType)
                {
                    case AnimationType.None:
                        ShowValue(resource.amount);
                        break;

                    case AnimationType.Speed:
                        StartCoroutine(AnimateSpeedCo());
                        break;

                    default:
                        Debug.LogWarning($"ResourceLabelView animation type {animationType} not implemented!", this);
                        break;
                }

                // Set after StartCoroutine, which has already read the old value before its first
                // yield. A change during an animation therefore restarts from the previous goal.
                lastUpdatedValue = resource.amount;
            }
        }

        /// <summary>
        /// Replaces each placeholder in the template: with "{value}/{max}", value 250 and max 1000,
        /// the text is "250/1000"; "{remaining}" becomes "750", or "∞" when the resource has no
        /// max.
        /// </summary>
        void ShowValue(int value)
        {
            var outputString = format;

            if (addCommas)
            {
                outputString = outputString.Replace("{value}", VoHelp.AddCommas(value));
            }
            else
            {
                outputString = outputString.Replace("{value}", value.ToString());
            }

            outputString = outputString.Replace("{max}", resource.max.ToString());
            outputString = outputString.Replace("{remaining}",
                resource.hasMax ? (resource.max - value).ToString() : "∞");

            label.text = outputString;

            if (autoActivate)
            {
                // Hides the object at zero or below and shows it above zero.
                gameObject.SetActive(value > 0);
            }

            if (changeColor)
            {
                // Colour compares against the resource's starting amount, not the previous value.
                if (value > resource.startAmount)
                {
                    label.color = aboveStartAmntColor;
                }
                else if (value < resource.startAmount)
                {
                    label.color = belowStartAmntColor;
                }
                else
                {
                    label.color = defaultColor;
                }
            }
        }
        #endregion

        #region Animation
        /// <summary>
        /// Counts upward only: if the goal is below the start, the loop is skipped and the goal is
        /// shown at once, so going from 100 to 40 jumps straight to 40.
        /// </summary>
        IEnumerator AnimateSpeedCo()
        {
            animId++;
            var id = animId;
            var showAmount = (float)lastUpdatedValue;
            var goalAmount = resource.amount;
            isAnimating = true;

            while (showAmount < goalAmount)
            {
                showAmount += animSpeed * Time.deltaTime;
                showAmount = Mathf.Min(showAmount, goalAmount);
                ShowValue((int)showAmount);

                yield return null;

                // Checked after each yield so that a newer run or SkipAnimation stops this one
                // before it draws again.
                if (id != animId)
                {
                    yield break;
                }
            }

            ShowValue(goalAmount);
            isAnimating = false;
            onAnimationComplete?.Invoke();
        }

        /// <summary>
        /// Bumping animId makes the running coroutine exit at its next check; the final value and
        /// completion callback are delivered here instead.
        /// </summary>
        public void SkipAnimation()
        {
            if (!isAnimating)
            {
                return;
            }

            animId++;
            isAnimating = false;
            ShowValue(resource.amount);
            onAnimationComplete?.Invoke();
        }
        #endregion

        #region Interface
        /// <summary>
        /// Unsubscribes from the previous resource first so its events no longer reach this view.
        /// resource must not be null, since its amount is read right away.
        /// </summary>
        public override void SetResource(Resource resource)
        {
            if (this.resource != null)
            {
                StopListening();
            }

            this.resource = resource;
            ShowValue(resource.amount);
            lastUpdatedValue = resource.amount;
            // A disabled view without autoActivate starts listening in OnEnable instead.
            if (autoActivate || isActiveAndEnabled) StartListening();
        }

        public override void ClearResource()
        {
            StopListening();
            // Ends a running count-up, which would otherwise go on reading the cleared resource.
            animId++;
            isAnimating = false;
            resource = null;
        }

        public override void DisplayUnknown()
        {
            ClearResource();
            label.text = "?";
        }
        #endregion

        /// <summary>
        /// Lerp has no case in UpdateDisplay and only logs a warning.
        /// </summary>
        public enum AnimationType
        {
            None,
            Speed,
            Lerp,
        }
    }
}
