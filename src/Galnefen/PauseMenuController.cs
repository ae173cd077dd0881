/*
 * Runs one pause session at a time. ResolvePause zeroes the time scale, opens the view and waits
 * until a button or input sets unpauseRequest, then closes the view and returns that request.
 * Resume sets a Resumed request directly. Main-menu and quit first ask whether to discard unsaved
 * progress, then set a Quit request and wait for ResolvePause to clear the static isActive before
 * leaving. isSubmenuOpen is set while the settings or alert menu is shown, and it stops Update
 * from treating their input as a resume.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen {
    /// <summary>
    /// The outcome handed back by ResolvePause; customType carries a value only when type is
    /// Custom.
    /// </summary>
    public readonly struct UnpauseRequest {
        public readonly UnpauseType type;
        public readonly string customType;
        public UnpauseRequest(UnpauseType type) {
            this.type = type;
            this.customType = null;
        }
        public UnpauseRequest(string customType) {
            this.type = UnpauseType.Custom;
            this.customType = customType;
        }
    }

    public class PauseMenuController : AddressableMonoBehaviour {
        /// <summary>
        /// Static, so every instance shares it; OnDisable clears it.
        /// </summary>
        public static bool isActive { get; private set; }

        public PauseMenuView view;
        public bool hasUnsavedChanges { get; set; }
        public UnpauseRequest unpauseRequest { get; set; }

        public bool setTimeScaleToZero = true;
        [ShowIfBool("setTimeScaleToZero")] public float resumeTimeScaleLerpTime = 0.1f;

        [Header("Strings")]
        public string unsavedAlertHeader = "Unsaved Progress";
        public string unsavedAlertContent = "Any unsaved progress will be lost! Are you sure you want to quit?";
        public string unsavedAlertYes = "Yes";
        public string unsavedAlertNo = "Cancel";

        public bool isSubmenuOpen {get;set;}

        private void OnEnable() {
            view.onClickResume += Resume;
            view.onClickSettings += OpenSettings;
            view.onClickMenu += GotoMainMenu;
            view.onClickQuit += Quit;
        }

        private void OnDisable() {
            view.onClickResume -= Resume;
            view.onClickSettings -= OpenSettings;
            view.onClickMenu -= GotoMainMenu;
            view.onClickQuit -= Quit;
            isActive = false;
        }

        private void Update() {
            if (!view.isOpen) return;

            if (isSubmenuOpen) return;

            // Pressing the view's menu action while the menu is open resumes, and so does cancel
            // below.
            if (!string.IsNullOrEmpty(view.menuAction) && GalnefenInput.I.IsActionTriggered(view.menuAction))
                Resume();

            // Cancel counts only after the frame the view finished opening and when no button
            // group has focus, so the press that opened the menu doesn't immediately resume.
            if (!ToggleButtonGroup.IsAnythingFocused() && Time.frameCount > view.openedOnFrame && GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme))
                Resume();
        }

        public async Task<UnpauseRequest> ResolvePause(bool hasUnsavedChanges = true) {
            // A second call while paused returns a None request at once and leaves the first
            // session running.
            if (isActive) {
                Debug.LogError("Trying to pause, but the pause menu is already active");
                return new UnpauseRequest(UnpauseType.None);
            }
            isActive = true;
            unpauseRequest = new UnpauseRequest(UnpauseType.None);
            this.hasUnsavedChanges = hasUnsavedChanges;
            // The previous scale is kept so resuming can lerp back to it, for example from 0 back
            // to 1.
            float saveTimeScale = Time.timeScale;
            if (setTimeScaleToZero) Time.timeScale = 0;
            try {
                await view.Open();
                await AsyncUtils.WaitUntil(() => unpauseRequest.type != UnpauseType.None, this);
                switch (unpauseRequest.type) {
                    case UnpauseType.Resumed:
                    case UnpauseType.Custom:
                        // Closing and the time-scale lerp run together, and the session ends once
                        // both are done.
                        if (setTimeScaleToZero) await Task.WhenAll(view.Close(), LerpTimescale(saveTimeScale));
                        else await view.Close();
                        isActive = false;
                        break;
                    case UnpauseType.Quit:
                        // For Quit, isActive clears and time resets to 1 without waiting for the
                        // close animation, so GotoMainMenu or Quit can go on at once.
                        isActive = false;
                        Time.timeScale = 1;
                        view.Close();
                        break;
                }
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
            return unpauseRequest;
        }

        public void Resume() {
            // The first request wins: once a type other than None is set, later clicks are
            // ignored.
            if (!isActive || unpauseRequest.type != UnpauseType.None) return;
            unpauseRequest = new UnpauseRequest(UnpauseType.Resumed);
        }

        public async void OpenSettings() {
            isSubmenuOpen = true;
            var settingsMenu = await GalnefenToolbox.I.GetSettingsMenu();
            await settingsMenu.Resolve();
            isSubmenuOpen = false;
        }

        public async void GotoMainMenu() {
            if (!isActive || unpauseRequest.type != UnpauseType.None) return;
            try {
                if (await PromptDiscardUnsavedChanges()) {
                    unpauseRequest = new UnpauseRequest(UnpauseType.Quit);
                    // Waits for ResolvePause to handle the Quit request and restore time before
                    // changing scene.
                    await AsyncUtils.WaitUntil(() => !isActive, this);
                    GalnefenToolbox.I.GotoMainMenu();
                }
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
        }

        public async void Quit() {
            if (!isActive || unpauseRequest.type != UnpauseType.None) return;
            try {
                if (await PromptDiscardUnsavedChanges()) {
                    unpauseRequest = new UnpauseRequest(UnpauseType.Quit);
                    await AsyncUtils.WaitUntil(() => !isActive, this);
                    GalnefenToolbox.I.platform.Quit();
                }
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
        }

        public async Task<bool> PromptDiscardUnsavedChanges() {
            // Without unsaved changes the answer is yes and no alert is shown.
            if (!hasUnsavedChanges) return true;
            isSubmenuOpen = true;
            var alertMenu = await GalnefenToolbox.I.GetAlertMenu();
            var result = await alertMenu.PromptConfirm(unsavedAlertHeader, unsavedAlertContent, unsavedAlertYes, unsavedAlertNo);
            isSubmenuOpen = false;
            return result;
        }

        private async Task LerpTimescale(float goalScale) {
            try {
                float startScale = Time.timeScale;
                float t = 0;
                while (t < resumeTimeScaleLerpTime) {
                    // Unscaled time is needed because the scale being lerped starts at 0. With
                    // resumeTimeScaleLerpTime 0.1 and frames of 0.04 s, t goes 0.04, 0.08, 0.12
                    // and the fractions are 0.4, 0.8 and 1 after clamping. Each fraction passes
                    // through VoHelp.Smooth before the lerp, and the loop stops once t is no
                    // longer below 0.1.
                    t += Time.unscaledDeltaTime;
                    float s = VoHelp.Smooth(Mathf.Clamp01(t / resumeTimeScaleLerpTime), 1);
                    Time.timeScale = Mathf.Lerp(startScale, goalScale, s);
                    await AsyncUtils.WaitOneFrame();
                }
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
        }
    }
}
