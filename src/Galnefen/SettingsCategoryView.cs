/*
 * Shows one settings tab. It looks up its child SettingsState by categoryKey and pushes it into
 * every standard option beneath it, refreshing them whenever the state is set or the tab starts
 * opening. While the tab is open, its option group is registered for focus at focusGroupPriority;
 * closing unregisters the group and drops its focus.
 */
using UnityEngine;

namespace Galnefen {
    public class SettingsCategoryView : OpenCloseView {

        [Header("Category Options")]
        [Tooltip("The key in the main SettingsState that references this category's child SettingState")]
        public string categoryKey;
        [Tooltip("Do we show the apply changes / cancel changes / default settings buttons?")]
        public bool showApplyOptions = true;
        public ToggleButton headerToggle;
        public ToggleButtonGroup optionGroup;

        [Header("Category Text")]
        public string resetPromptHeader =  "Reset to Defaults";
        public string resetPromptContent = "Are you sure you want to reset this category to its default settings? This will discard your changes.";

        public SettingsState settingsState { get; private set; }
        public SettingsState categoryState { get; private set; }
        public int focusGroupPriority { get; set; } = 0;

        public virtual void SetState(SettingsState settingsState) {
            this.settingsState = settingsState;
            // An empty key leaves categoryState null, and ShowCurrentSettings then leaves the
            // options untouched.
            if (string.IsNullOrEmpty(categoryKey)) categoryState = null;
            else {
                categoryState = settingsState.GetObject<SettingsState>(categoryKey);
            }
            ShowCurrentSettings();
        }

        public override void OnOpenStart() {
            ShowCurrentSettings();
            // A tab without an option group still refreshes its options but takes no focus.
            if (optionGroup != null) {
                ToggleButtonGroup.RegisterPendingFocus(optionGroup, focusGroupPriority);
                optionGroup.ResetIndex();
            }
        }

        public override void OnCloseStart() {
            if (optionGroup != null) {
                ToggleButtonGroup.UnregisterPendingFocus(optionGroup);
                optionGroup.LoseFocus();
            }
        }

        protected virtual void ShowCurrentSettings() {
            if (categoryState == null) return;
            // includeInactive also reaches options on disabled children; options not marked
            // isStandardOption are skipped here.
            SettingsOptionView[] options = GetComponentsInChildren<SettingsOptionView>(includeInactive: true);
            for (int i = 0; i < options.Length; i++) {
                var option = options[i];
                if (option.isStandardOption)
                    option.SetState(categoryState);
            }
        }
    }
}
