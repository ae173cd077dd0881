/*
 * Holds the UI scale, display mode and resolution, which reset to a scale of 1, fullscreen and the
 * highest resolution the screen reports.
 */
using Unity.Properties;
using UnityEngine;
using UnityEngine.Scripting;

namespace Galnefen
{
    [System.Serializable]
    [GeneratePropertyBag]
    public class BaseGraphicsSettings : SettingsState
    {
        [Preserve]
        public float uiScale;
        [Preserve]
        public DisplayMode displayMode;
        [Tooltip("These only get used if the DisplayMode is windowed.")]
        [Preserve]
        public int resolutionX;
        [Preserve]
        public int resolutionY;

        public override void ResetToDefaults()
        {
            uiScale = 1f;
            displayMode = DisplayMode.Fullscreen;
            
            // Treats the last entry of Screen.resolutions as the highest, so this relies on the
            // order in which Unity returns that array.
            var highestResolution = Screen.resolutions[Screen.resolutions.Length - 1];
            resolutionX = highestResolution.width;
            resolutionY = highestResolution.height;
        }
    }
}
