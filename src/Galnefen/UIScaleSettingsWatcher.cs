/*
 * Writes each new slider value straight to the shared canvas scale; UIScaleSettingsController
 * writes the stored scale there again on the next settings state change.
 */
using UnityEngine;

namespace Galnefen
{
    /// <summary>
    /// Promotes the slider value for the UI scale setting to a temporary value on the geometry of the game view.
    /// </summary>
    public class UIScaleSettingsWatcher : MonoBehaviour
    {
        public SliderToggleButton scaleSlider;

        void OnEnable()
        {
            scaleSlider.onNewValue += OnNewUISliderValue;
        }

        void OnDisable()
        {
            scaleSlider.onNewValue -= OnNewUISliderValue;
        }

        void OnNewUISliderValue(float value)
        {
            GalnefenCanvas.scaleFactor = value;
        }
    }
}
