/*
 * Settings page for display mode and resolution, whose two rows are shown only when the platform
 * allows resolution changes. Each SetState rebuilds the dropdown from the screen's supported
 * resolutions and selects the saved one. Picking an entry writes the width and height back into
 * the category state and marks it dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    public class GraphicsCategoryView : SettingsCategoryView
    {
        [Header("Keys")]
        public string resolutionWidthKey = "resolutionX";
        public string resolutionHeightKey = "resolutionY";
        public string displayModeKey = "displayMode";

        [Header("Options")]
        public SettingsOptionView displayModeOption;
        public SettingsOptionView resolutionOption;
        public DropdownToggleButton resolutionDropdown;

        public Action<float> onSetUIScale;
        public Action<int, int> onSetResolution;

        List<(int, int)> availableResolutions;

        protected override void OnEnable()
        {
            base.OnEnable();
            resolutionDropdown.onChoice += OnNewResolutionChoice;

            if (PlatformState.canChangeResolution)
            {
                displayModeOption.gameObject.SetActive(true);
                resolutionOption.gameObject.SetActive(true);
            }
            else
            {
                displayModeOption.gameObject.SetActive(false);
                resolutionOption.gameObject.SetActive(false);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            resolutionDropdown.onChoice -= OnNewResolutionChoice;
        }

        public override void SetState(SettingsState settingsState)
        {
            base.SetState(settingsState);
            ShowCurrentResolution();
        }

        void ShowCurrentResolution()
        {
            var options = SetupResolutionList(out int onIndex);
            resolutionDropdown.SetChoices(options, onIndex);
        }

        private List<string> SetupResolutionList(out int onIndex)
        {
            // Rebuilt together with the labels, so a dropdown index always maps to the matching
            // entry in OnNewResolutionChoice.
            availableResolutions = new List<(int, int)>();

            int currentWidth = categoryState.GetInt(resolutionWidthKey);
            int currentHeight = categoryState.GetInt(resolutionHeightKey);

            // Euclid's algorithm reduces each size to its ratio. For example, 1920 × 1080 gives a
            // divisor of 120 and the label "1920 x 1080 (16:9)".
            int GCD(int a, int b) => (b == 0) ? a : GCD(b, a % b);

            var resolutions = Screen.resolutions;
            // Defaults to the last entry when the saved size isn't listed. If several entries
            // match, the last match wins, and an empty list leaves the index at -1.
            onIndex = resolutions.Length - 1;
            List<string> optionNames = new List<string>();
            for (int i = 0; i < resolutions.Length; ++i)
            {
                var resolution = resolutions[i];
                var gcd = GCD(resolution.width, resolution.height);
                string aspect = string.Format("{0}:{1}", resolution.width / gcd, resolution.height / gcd);
                optionNames.Add(string.Format("{0} x {1} ({2})", resolution.width, resolution.height, aspect));
                availableResolutions.Add((resolution.width, resolution.height));

                if (currentWidth == resolution.width && currentHeight == resolution.height)
                {
                    onIndex = i;
                }
            }
            return optionNames;
        }

        /// <summary>
        /// Only stores the choice and changes nothing on screen. The index must come from the list
        /// built in the latest SetState.
        /// </summary>
        void OnNewResolutionChoice(int index)
        {
            var resolution = availableResolutions[index];
            categoryState.SetInt(resolutionWidthKey, resolution.Item1);
            categoryState.SetInt(resolutionHeightKey, resolution.Item2);
            categoryState.isDirty = true;
        }
    }
}
