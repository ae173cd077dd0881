/*
 * Presents one orientation of the crash report: a header, a scrollable body, and email, copy and
 * quit buttons whose presses are forwarded as onEmail, onCopy and onQuit. Enabling the view
 * registers its button group for focus and binds the buttons, and the first Update afterwards
 * scrolls the body to its start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galnefen
{
    public class ErrorDisplayView : MonoBehaviour
    {
        public Action onEmail;
        public Action onCopy;
        public Action onQuit;

        public ToggleButtonGroup buttonGroup;
        public ToggleButton emailButton;
        public ToggleButton copyButton;
        public ToggleButton quitButton;
        public ScrollRect scrollRect;
        public TMP_Text errorField;
        public TMP_Text stackField;

        bool firstFrame;
        void OnEnable()
        {
            firstFrame = true;
            try
            {
                // Registered with the largest int value, which is above the 999999 the alert menu
                // uses.
                ToggleButtonGroup.RegisterPendingFocus(buttonGroup, int.MaxValue);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while registering toggle group focus in error display: " + e?.Message);
            }
            try
            {
                // The handlers are assigned rather than added, so enabling the view again replaces
                // them instead of stacking them.
                emailButton.onConfirm = () =>
                {
                    onEmail?.Invoke();
                };
                copyButton.onConfirm = () =>
                {
                    onCopy?.Invoke();
                };
                quitButton.onConfirm = () =>
                {
                    onQuit?.Invoke();
                };
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while binding callbacks to UI elements in error display: " + e?.Message);
            }
        }

        void OnDisable()
        {
            try
            {
                ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while unregistering toggle group focus in error display: " + e?.Message);
            }
            emailButton.onConfirm = null;
            copyButton.onConfirm = null;
            quitButton.onConfirm = null;
        }

        void Update()
        {
            // Runs once per enable. The canvases are rebuilt first so the scroll content has its
            // final size, then the position is set to 1, which is the top of a ScrollRect.
            if (firstFrame)
            {
                firstFrame = false;
                try
                {
                    Canvas.ForceUpdateCanvases();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception encountered while forcing canvas update in error display: " + e?.Message);
                }
                try
                {
                    scrollRect.verticalNormalizedPosition = 1;
                    if (scrollRect.verticalScrollbar != null)
                    {
                        scrollRect.verticalScrollbar.value = 1;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception encountered while tweaking vertical scrollbar in error display: " + e?.Message);
                }
            }
        }

        /// <summary>
        /// The controller passes the build version as the header and the full report as the body.
        /// </summary>
        public void ShowError(string header, string body)
        {
            errorField.text = header == null ? "<null error header>" : header;
            stackField.text = body == null ? "<null error body>" : body;
        }
    }
}
