/*
 * Shows a crash report that survives scene loads and keeps working when other parts of the game
 * fail. On creation it freezes game time and takes focus from every button group. ShowError
 * assembles one report string and sends it to both a landscape and a portrait view, and Update
 * shows whichever view matches the screen. The views' email, copy and quit buttons call back here,
 * and each risky step sits in its own try so one failure still leaves the rest working.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.AssetManagement;

namespace Galnefen
{
    public class ErrorDisplayController : AddressableMonoBehaviour
    {
        public ErrorDisplayView landscapeView;
        public ErrorDisplayView portraitView;

        /// <summary>
        /// Builds a new two-element array on each read. An unassigned view leaves a null entry,
        /// which the try blocks in OnEnable and OnDisable catch and log.
        /// </summary>
        public ErrorDisplayView[] views
        {
            get
            {
                return new ErrorDisplayView[] { landscapeView, portraitView };
            }
        }
        string fullError;

        void Awake()
        {
            // DontDestroyOnLoad keeps the display alive if a scene change follows the error.
            DontDestroyOnLoad(gameObject);
            try
            {
                // A timeScale of 0 stops time-scaled updates and physics, so gameplay stays halted
                // behind the report.
                Time.timeScale = 0;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting to freeze the game so the error display can be shown: " + e?.Message);
            }
            try
            {
                ToggleButtonGroup.LoseFocusAll();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting to defocus all toggle buttons so the error display can be shown: " + e?.Message);
            }
            if (landscapeView == null) Debug.LogWarning("Error display's landscape view is null, it is probably misconfigured");
            if (portraitView == null) Debug.LogWarning("Error display's portrait view is null, it is probably misconfigured");
        }

        void OnEnable()
        {
            try
            {
                foreach (var view in views)
                {
                    view.onEmail += OnSendEmail;
                    view.onCopy += OnCopyStack;
                    view.onQuit += OnQuit;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting to bind callbacks to all error display views: " + e?.Message);
            }

        }

        void OnDisable()
        {
            try
            {
                foreach (var view in views)
                {
                    view.onEmail -= OnSendEmail;
                    view.onCopy -= OnCopyStack;
                    view.onQuit -= OnQuit;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting to unbind callbacks to all error display views: " + e?.Message);
            }
        }

        void Update()
        {
            // Checked every frame so the layout follows rotation or resizing. A square screen
            // counts as portrait.
            if (Screen.width > Screen.height)
            {
                portraitView.gameObject.SetActive(false);
                landscapeView.gameObject.SetActive(true);
            }
            else
            {
                landscapeView.gameObject.SetActive(false);
                portraitView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The report is the error log followed by the stack trace, console logs and system info
        /// under their own headings, with a placeholder for each null part. If building it throws,
        /// the exception message becomes the report instead. Both views get the same text, so
        /// switching orientation shows the same content.
        /// </summary>
        public void ShowError(string errorLog, string stack, string logs, string systemInfo)
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendLine(errorLog == null ? "null error log" : errorLog);
                builder.AppendLine("\n---STACK TRACE---");
                builder.AppendLine(stack == null ? "null stack trace" : stack);
                builder.AppendLine("---LOGS---");
                builder.AppendLine(logs == null ? "null console logs" : logs);
                builder.AppendLine("\n---SYSTEM INFO---");
                builder.AppendLine(systemInfo == null ? "null system info" : systemInfo);
                fullError = builder.ToString();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting to stringify exception: " + e?.Message);
                fullError = "Exception encountered while attempting to stringify exception: " + e?.Message;
            }
            foreach (var view in views)
            {
                view.ShowError(BuildData.I.buildVersion, fullError);
            }
        }

        /// <summary>
        /// Builds a mailto link whose subject names the product and build version and whose body
        /// asks what the player was doing, followed by the report. Each part is escaped as a URI data component, so '&', '#' and '?' in the report stay in the body.
        /// If one part throws, a note about the failure takes its place, so the system mail handler
        /// still gets a usable link.
        /// </summary>
        void OnSendEmail()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("mailto:bugs@studio.example");
            builder.Append("?subject=");
            try
            {
                builder.Append(Uri.EscapeDataString(Application.productName + " Crash (" + BuildData.I.buildVersion + ")"));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while appending product name and build version to email subject on error display: " + e?.Message);
                try
                {
                    builder.Append(Uri.EscapeDataString("Exception encountered while appending product name and build version to email subject on error display: " + e?.Message));
                }
                catch
                {
                    // nothing you can do 
                }
            }
            builder.Append("&body=");

            try
            {
                builder.Append(Uri.EscapeDataString("Please describe what you were doing when the crash occurred:\n\n\n\nDebug Output:\n"));
                builder.Append(Uri.EscapeDataString(fullError));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while appending stack trace to email body on error display: " + e?.Message);
                try
                {
                    builder.Append(Uri.EscapeDataString("Exception encountered while appending stack trace to email body on error display: " + e?.Message));
                }
                catch
                {
                    // nothing you can do 
                }
            }
            Application.OpenURL(builder.ToString());
        }

        /// <summary>
        /// Copies the build version and the report to the system clipboard. On failure, the
        /// clipboard gets the failure message instead.
        /// </summary>
        void OnCopyStack()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(BuildData.I.buildVersion);
                builder.AppendLine(fullError);
                GUIUtility.systemCopyBuffer = builder.ToString();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception encountered while attempting copy stack trace on error display: " + e?.Message);
                GUIUtility.systemCopyBuffer = "Exception encountered while attempting copy stack trace on error display: " + e?.Message;
            }
        }

        void OnQuit()
        {
            GalnefenToolbox.I.platform.Quit();
        }
    }
}
