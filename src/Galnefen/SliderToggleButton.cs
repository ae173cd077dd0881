/*
 * Extends a toggle button with a Unity slider that shows floats to a fixed number of decimals,
 * whole numbers, or an index into a list of labels. Floats are stored on the slider as whole
 * numbers scaled by ten to the power of decimalPlaces, and value converts back. Changing any
 * setting reruns UpdateSlider, which resets the slider range, value and label and refits the
 * handle; a slider change from outside does the same and raises onNewValue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Galnefen
{
    public class SliderToggleButton : ToggleButton
    {
        public enum SliderBehavior
        {
            Floats,
            Ints,
            Strings
        }
        public enum Axis
        {
            Horizontal,
            Vertical
        }
        public Action<float> onNewValue;
        public string navScheme = "Default";
        public Slider slider;
        public TMP_Text labelField;
        public RectTransform handleSizeRect;
        public RectTransform handleContainer;
        public Axis axis;

        [SerializeField]
        private SliderBehavior _sliderBehavior;
        [SerializeField]
        [ShowIfEnum("_sliderBehavior", "Floats")]
        private int _decimalPlaces = 2;
        [SerializeField]
        [HideIfEnum("_sliderBehavior", "Strings")]
        private float _minValue;
        [SerializeField]
        [HideIfEnum("_sliderBehavior", "Strings")]
        private float _maxValue;
        [SerializeField]
        private string[] _options;

        public SliderBehavior sliderBehavior
        {
            get => _sliderBehavior;
            set
            {
                _sliderBehavior = value;
                UpdateSlider();
            }
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                UpdateSlider();
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                UpdateSlider();
            }
        }

        /// <summary>
        /// In Floats mode the slider number is rescaled to the new step, so the chosen value stays,
        /// cut to the new number of decimals; no onNewValue is raised.
        /// </summary>
        public int decimalPlaces
        {
            get => _decimalPlaces;
            set
            {
                float oldValue = this.value;
                _decimalPlaces = value;
                UpdateSlider();
                // The value setter's UpdateSlider clears the flag again.
                suppressEvents = true;
                this.value = oldValue;
            }
        }

        public string[] options
        {
            get => _options;
            set
            {
                _options = value;
                UpdateSlider();
            }
        }

        /// <summary>
        /// In Floats mode the getter divides the slider number by the step, e.g. decimalPlaces 2
        /// and slider 125 give 1.25, and the setter multiplies and truncates, so 1.257 becomes 125.
        /// Ints and Strings pass the number through, in Strings as the option index.
        /// </summary>
        public float value
        {
            get
            {
                float sliderValue = slider.value;
                switch (sliderBehavior)
                {
                    case SliderBehavior.Floats:
                        sliderValue = GetRoundedFloatValue((int)sliderValue);
                        break;
                    case SliderBehavior.Ints:
                        break;
                    case SliderBehavior.Strings:
                        break;
                }
                return sliderValue;
            }
            set
            {
                float sliderValue = value;
                switch (sliderBehavior)
                {
                    case SliderBehavior.Floats:
                        sliderValue = GetSliderIntValue(sliderValue);
                        break;
                    case SliderBehavior.Ints:
                        break;
                    case SliderBehavior.Strings:
                        break;
                }
                // This assignment is outside the suppress flag, so a changed number raises
                // onValueChanged and OnNewSliderValue fires onNewValue before UpdateSlider runs
                // again below.
                slider.value = sliderValue;
                UpdateSlider();
            }
        }

        int velocity = 1;
        /// <summary>
        /// One tenth of the slider's span, at least 1; e.g. a Floats range 0 to 2 at two decimals
        /// spans 200 units, so steps can grow to 20, while an Ints range 0 to 5 stays at 1.
        /// </summary>
        int maxVelocity => Mathf.Max(1, (int)Mathf.Abs(slider.maxValue - slider.minValue) / 10);

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateSlider();
            if (Application.isPlaying)
            {
                slider.onValueChanged.AddListener(OnNewSliderValue);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (Application.isPlaying)
            {
                slider.onValueChanged.RemoveListener(OnNewSliderValue);
            }
        }

        void Update()
        {
            if (isOn == false)
            {
                return;
            }

            bool keyDown;
            bool keyRepeat;
            bool antikeyDown;
            bool antikeyRepeat;

            // Horizontal sliders grow with right and shrink with left; vertical ones grow with
            // down and shrink with up.
            if (axis == Axis.Horizontal)
            {
                keyDown = GalnefenInput.I.IsRightButtonDown(navScheme);
                keyRepeat = GalnefenInput.I.IsRightButtonRepeating(navScheme);
                antikeyDown = GalnefenInput.I.IsLeftButtonDown(navScheme);
                antikeyRepeat = GalnefenInput.I.IsLeftButtonRepeating(navScheme);
            }
            else
            {
                keyDown = GalnefenInput.I.IsDownButtonDown(navScheme);
                keyRepeat = GalnefenInput.I.IsDownButtonRepeating(navScheme);
                antikeyDown = GalnefenInput.I.IsUpButtonDown(navScheme);
                antikeyRepeat = GalnefenInput.I.IsUpButtonRepeating(navScheme);
            }

            // A fresh press restarts stepping at 1 slider unit, which is 0.01 in Floats mode at
            // two decimals.
            if (keyDown || antikeyDown)
            {
                velocity = 1;
            }

            // Each repeat moves by the current velocity, then raises it by one up to maxVelocity,
            // giving steps 1, 2, 3 and so on; if both directions repeat, the decreasing one wins.
            if (antikeyRepeat)
            {
                slider.value -= velocity;
                velocity = Mathf.Min(velocity + 1, maxVelocity);
            }
            else if (keyRepeat)
            {
                slider.value += velocity;
                velocity = Mathf.Min(velocity + 1, maxVelocity);
            }
        }

        bool suppressEvents = false;
        void UpdateSlider()
        {
            // Setting the slider's range and value raises onValueChanged; with this flag
            // OnNewSliderValue ignores those calls, so UpdateSlider doesn't recurse and onNewValue
            // isn't raised for them.
            suppressEvents = true;
            switch (sliderBehavior)
            {
                case SliderBehavior.Floats:
                    float scale = Mathf.Pow(10, decimalPlaces);
                    // E.g. minValue 0.5 and maxValue 2 at two decimals give a slider range of 50
                    // to 200, stepped in whole units.
                    slider.minValue = minValue * scale;
                    slider.maxValue = maxValue * scale;
                    slider.wholeNumbers = true;
                    slider.value = value * scale;
                    labelField.text = VoHelp.ShowDecimals(value, decimalPlaces);
                    break;
                case SliderBehavior.Ints:
                    slider.minValue = minValue;
                    slider.maxValue = maxValue;
                    slider.wholeNumbers = true;
                    slider.value = value;
                    labelField.text = ((int)value).ToString();
                    break;
                case SliderBehavior.Strings:
                    slider.minValue = 0f;
                    // The slider runs over option indices, 0 to Length minus 1, and the label
                    // shows the option at the current index.
                    slider.maxValue = options.Length - 1;
                    slider.wholeNumbers = true;
                    slider.value = value;
                    labelField.text = options[(int)value];
                    break;
            }
            suppressEvents = false;

            // Rebuilding first makes the handle's size match the current label; the handle area is
            // then inset by half the handle width on each side, e.g. 20 units each for a 40-wide
            // handle. The width is read on x whatever the axis.
            LayoutRebuilder.ForceRebuildLayoutImmediate(handleSizeRect);
            float handleWidth = handleSizeRect.sizeDelta.x;
            handleContainer.offsetMin = new Vector2(handleWidth * 0.5f, handleContainer.offsetMin.y);
            handleContainer.offsetMax = new Vector2(-handleWidth * 0.5f, handleContainer.offsetMax.y);
        }

        float GetRoundedFloatValue(int sliderValue)
        {
            float scale = Mathf.Pow(10, decimalPlaces);
            return sliderValue / scale;
        }

        int GetSliderIntValue(float floatValue)
        {
            float scale = Mathf.Pow(10, decimalPlaces);
            return (int)(floatValue * scale);
        }

        void OnNewSliderValue(float sliderValue)
        {
            if (suppressEvents)
            {
                return;
            }
            UpdateSlider();
            onNewValue?.Invoke(value);
        }
    }
}
