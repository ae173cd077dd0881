/*
 * Keeps the screen's resolution and display mode in line with the graphics object of the settings
 * state. On each state change it compares the stored width, height and display mode with the live
 * screen and calls Screen.SetResolution when any differ. While a settings menu is registered it
 * also joins that menu's apply step: for its own category it applies the new values at once, then
 * shows a confirmation alert with a timer and reports false if the alert's answer is no.
 */
using Galnefen.Attributes;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    public class ResolutionSettingsController : MonoBehaviour
    {
        [Cached] public SettingsController settingsController;
        /// <summary>
        /// Names the settings object read by GetGraphicsSettings and the only category whose apply
        /// requests this component handles; others pass straight through as accepted.
        /// </summary>
        public string categoryKey = "graphics";
        public string changePromptHeader = "Display Change";
        public string changePromptContent = "Keep new display settings?";

        void OnEnable()
        {
            settingsController.onSummonMenu += OnSummonMenu;
            settingsController.onDismissMenu += OnDismissMenu;
            settingsController.onChangedState += OnSettingsUpdated;
        }

        void OnDisable()
        {
            settingsController.onSummonMenu -= OnSummonMenu;
            settingsController.onDismissMenu -= OnDismissMenu;
            settingsController.onChangedState -= OnSettingsUpdated;
        }

        void OnSummonMenu(SettingsMenuController settingsMenu)
        {
            // The apply hook is attached only while a menu is registered with the controller and
            // is removed when it is dismissed.
            settingsMenu.onTryApplySettings += OnTryApplySettings;
        }

        void OnDismissMenu(SettingsMenuController settingsMenu)
        {
            settingsMenu.onTryApplySettings -= OnTryApplySettings;
        }

        void OnSettingsUpdated(SettingsState settings)
        {
            BaseGraphicsSettings graphicSettings = GetGraphicsSettings(settings);
            if (IsResolutionChangeDetected(graphicSettings))
            {
                ApplyResolutionSettings(graphicSettings);
            }
        }

        async Task<bool> OnTryApplySettings(SettingsState settings, string categoryKey)
        {
            if (categoryKey != this.categoryKey)
            {
                return true;
            }

            // Where the platform can't change resolution the apply is accepted with no prompt.
            if (PlatformState.canChangeResolution)
            {
                BaseGraphicsSettings graphicSettings = GetGraphicsSettings(settings);
                if (IsResolutionChangeDetected(graphicSettings))
                {
                    // The new values take effect before the alert opens, so the player sees them
                    // while deciding.
                    ApplyResolutionSettings(graphicSettings);

                    AlertMenuController alertMenu = await GalnefenToolbox.I.GetAlertMenu();
                    bool keepChange = await alertMenu.PromptConfirmTimer(changePromptHeader, changePromptContent, 15);
                    if (!keepChange)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        bool IsResolutionChangeDetected(BaseGraphicsSettings graphicSettings)
        {
            int curWidth = Screen.width;
            int curHeight = Screen.height;
            DisplayMode curDisplayMode = PlatformState.GetDisplayMode(Screen.fullScreenMode);

            int newWidth = graphicSettings.resolutionX;
            int newHeight = graphicSettings.resolutionY;

            // One mismatch is enough; e.g. stored 1920x1080 against a live 1280x720 returns true
            // from the width alone, and equal sizes still count as a change if the display mode
            // differs.
            return (graphicSettings.displayMode != curDisplayMode ||
                newWidth != curWidth ||
                newHeight != curHeight);
        }

        void ApplyResolutionSettings(BaseGraphicsSettings graphicSettings)
        {
            Debug.Log($"Changing Resolution: {graphicSettings.resolutionX}x{graphicSettings.resolutionY} / {graphicSettings.displayMode}");
            Screen.SetResolution(graphicSettings.resolutionX, graphicSettings.resolutionY, PlatformState.GetFullScreenMode(graphicSettings.displayMode));
        }

        BaseGraphicsSettings GetGraphicsSettings(SettingsState settings)
        {
            return settings.GetObject<BaseGraphicsSettings>(categoryKey);
        }
    }
}
