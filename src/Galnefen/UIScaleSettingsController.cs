/*
 * Copies uiScale from the graphics settings object to the shared canvas scale factor whenever the
 * settings state changes, including its first load and each change a registered menu reports.
 */
using UnityEngine;
using Galnefen.Attributes;

namespace Galnefen
{
    public class UIScaleSettingsController : MonoBehaviour
    {
        [Cached] public SettingsController settingsController;
        public string categoryKey = "graphics";

        void OnEnable()
        {
            settingsController.onChangedState += OnSettingsUpdated;
        }

        void OnDisable()
        {
            settingsController.onChangedState -= OnSettingsUpdated;
        }

        void OnSettingsUpdated(SettingsState settings)
        {
            GalnefenCanvas.scaleFactor = settings.GetObject<BaseGraphicsSettings>(categoryKey).uiScale;
        }
    }
}
