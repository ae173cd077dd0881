/*
 * Subscribes to Unity's log callback and keeps a rolling record of recent log lines. On the first
 * error, assert or exception log, it opens an error screen showing that message, its stack trace,
 * the recorded lines newest-first and a short system summary. Awake starts loading the screen
 * asset, and Log awaits that same task before creating the screen, so an early error waits for the
 * load to finish. After the first such log, errorOccurred makes every later call return at once.
 * Two known Addressables messages are filtered out instead of opening the screen.
 */
using System.Collections.Generic;
using Galnefen.AssetManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Galnefen
{
    /// <summary>
    /// The beginnings of an error handler. This class provides a central spot for processing
    /// Unity logs.
    /// </summary>
    public class ErrorController : AddressableMonoBehaviour
    {
        /// <summary>
        /// Once a 401st line is enqueued, the oldest is dequeued, so at most 400 lines are kept.
        /// </summary>
        private static readonly int MAX_LOG_LINES_RECORDED = 400;
        
        /// <summary>
        /// A reference to a <see cref="ErrorDisplayController"/> that should be loaded and displayed
        /// when an exception is encountered.
        /// </summary>
        public AssetReferenceErrorMenu errorMenuReference;

        /// <summary>
        /// A task representing the loading of <see cref="errorMenuReference"/>. This is provided
        /// as a class member (and actively awaited) to represent the loading that might occur
        /// (because it can take a while according to playtest logs).
        /// </summary>
        private Task<ErrorDisplayController> loadingErrorMenu;

        /// <summary>
        /// Tracks whether or not an error occurred (we only need to show the menu once, no
        /// matter how many errors occurred). This is marked as true when <see cref="Log"/> receives
        /// certain message types.
        /// </summary>
        private bool errorOccurred = false;

        /// <summary>
        /// Turned off for good the first time enqueuing a line throws. Later calls then skip
        /// recording but still reach the error check.
        /// </summary>
        private bool shouldAutomaticallyRecordLogs = true;

        /// <summary>
        /// Oldest line is at the front; each entry is prefixed with its LogType in brackets, e.g.
        /// "[Warning] text".
        /// </summary>
        private Queue<string> logs = new Queue<string>();

        private async void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
            
            if (errorMenuReference == null)
            {
                Debug.LogWarning("ErrorController has a null asset reference to the ErrorDisplayController, it's probably misconfigured");
            }

            // The task is stored before the log subscription below, so any Log call that reaches
            // the error branch has a task to await.
            loadingErrorMenu = errorMenuReference.LoadAssetAsync().Task;
           
            Application.logMessageReceived += Log;
            
            await loadingErrorMenu;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= Log;
        }
        
        /// <summary>
        /// Matches the signature of Application.logMessageReceived. Recording happens synchronously
        /// before the first await, and as async void the caller never waits for the screen to load.
        /// </summary>
        public async void Log(string logString, string stackTrace, LogType type)
        {
            // Also stops re-entry: the Debug.Log and Debug.LogWarning calls further down fire this
            // callback again and return here.
            if (errorOccurred)
            {
                return;
            }

            if (shouldAutomaticallyRecordLogs)
            {
                try
                {
                    logs.Enqueue($"[{type}] {(logString == null ? "<null log string>" : logString)}");
                    // Example: with 400 lines stored, the new line makes 401, so the oldest is
                    // dropped to return to 400.
                    if (logs.Count > MAX_LOG_LINES_RECORDED)
                    {
                        logs.Dequeue();
                    }
                }
                catch (System.Exception e)
                {
                    // Turned off before the warning is logged, because that warning re-enters Log
                    // through the callback and would otherwise try to record again.
                    shouldAutomaticallyRecordLogs = false;
                    LogAndRecordWarning("Exception encountered while recording logs: " + e?.Message);
                    
                    try
                    {
                        logs.Enqueue("[Exception] " + e?.Message);
                    }
                    catch
                    {
                        // ignored
                    }
                    
                    throw;
                }
            }

            // Only these three types can open the error screen; Log and Warning messages are only
            // recorded.
            if (type == LogType.Error ||
                type == LogType.Assert ||
                type == LogType.Exception)
            {
                // We want to ignore addressable InvalidKeyException errors. When an exception occurs inside certain
                // addressable callbacks (or certain 'inner' asynchronous functions), getting a Task result or awaiting
                // a Task doesn't work as intended - the thread simply fails to resume, and the runtime throws an
                // InvalidKeyException. The exception and its wretched message are exceedingly unhelpful (and shouldn't
                // ever cause a problem during development but may show up in a customer log - and in playtests) and we
                // want to avoid it, and avoid displaying it in the error screen.
                // Unfortunately, this is somewhat tricky to pin down directly, so this statement is responsible
                // for preventing the log from being shown. The log itself begins with:
                // "Exception encountered in operation ...CompletedOperation, status=Failed"
                // and contains the text:
                // "Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown."
                // There's another error that can occur in this scenario, "attempting to load AssetReference that has
                // already been loaded", which also hangs the thread (and so crashes the game, substantially later on).
                // These are known to occur together, and both are detected here.
                // NB: These messages may be language-specific. We have a bit of a catch-all, just to be safe.
                if (logString != null && 
                    logString.StartsWith("Exception encountered in operation CompletedOperation, status=Failed") &&
                    logString.Contains("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown."))
                {
                    Debug.LogWarning("An InvalidKeyException was thrown, likely due to a missing asset or invalid address. ErrorController will ignore the error log under the assumption that it will be properly caught or propagated");
                    // Returns before errorOccurred is set, so a later error can still open the
                    // screen.
                    return;
                }
                if (logString != null &&
                    logString.StartsWith("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle"))
                {
                    Debug.LogWarning("Attempt to load an AssetReference that has already been loaded. ErrorController will ignore the error log under the assumption that it will be properly caught or propagated");
                    return;
                }
                
                // Set before the first await, so errors logged while the screen loads return early
                // instead of opening a second screen.
                errorOccurred = true;
                Debug.Log("Attempting to open error display for exception log: " + logString);
                
                // Disable input while the error display loads and starts up
                try
                {
                    // Input stays disabled only during the await below; this request is matched by
                    // the RemoveDisableRequest before the screen is instantiated.
                    GalnefenInput.I.AddDisableRequest();
                }
                catch (System.Exception e)
                {
                    LogAndRecordWarning("Exception encountered when disabling input while the error display loads: " + e?.Message);
                    // Continue anyways
                }

                await loadingErrorMenu;
                if (loadingErrorMenu?.Result == null)
                {
                    LogAndRecordWarning("Failed to load error display prefab: result from async task is null");
                }
                // It's not a huge problem if we ^^ don't manage to disable input, so just warn instead of stopping
                
                try
                {
                    GalnefenInput.I.RemoveDisableRequest();
                }
                catch (System.Exception e)
                {
                    LogAndRecordWarning("Exception encountered when re-enabling input after the error display has loaded: " + e?.Message);
                    // Still continue, the input system is probably already broken
                }

                // Without a prefab there is no screen to show.
                if (loadingErrorMenu?.Result == null) return;
                var errorDisplay = Instantiate(loadingErrorMenu.Result);
                
                if (errorDisplay == null)
                {
                    LogAndRecordWarning("Failed to instantiate error display prefab: game object returned from Instantiate call is null");
                }
                
                string fullLog;
                try
                {
                    // Reverse puts the newest line first. Any warnings recorded while the screen
                    // was being set up therefore appear above the triggering message.
                    fullLog = string.Join("\n", logs.Reverse());
                }
                catch (System.Exception e)
                {
                    LogAndRecordWarning("Exception encountered while stringifying logs in error display: " + e?.Message);

                    fullLog = "Exception encountered while stringifying logs in error display: " + e?.Message;
                }

                string systemInfo;
                try
                {
                    // All fields are read inside the try, so a failure while reading system
                    // information still leaves a string for the screen.
                    systemInfo = string.Join("\n", new List<string> 
                    { 
                        "Operating System: " + SystemInfo.operatingSystem,
                        $"Graphics Device: {SystemInfo.graphicsDeviceName} ({SystemInfo.graphicsDeviceID}; {SystemInfo.graphicsMemorySize} MB)",
                        $"Device: {SystemInfo.deviceModel} ({SystemInfo.deviceType})",
                    });
                }
                catch (System.Exception e)
                {
                    LogAndRecordWarning("Exception encountered while gathering system info in error display: " + e?.Message);
                    
                    systemInfo = "Exception encountered while gathering system info in error display: " + e?.Message;
                }
                
                errorDisplay.ShowError(logString, stackTrace, fullLog, systemInfo);
            }
        }

        /// <summary>
        /// Writes straight into the queue instead of going through the callback, so the warning is
        /// kept after errorOccurred or a recording failure stops Log from recording.
        /// </summary>
        private void LogAndRecordWarning(string message)
        {
            Debug.LogWarning(message);
            // Any enqueue exception is swallowed, so recording a warning cannot itself break the
            // error handling.
            try { logs.Enqueue("[Warning] " + message); } catch { }
        }
    }
}
