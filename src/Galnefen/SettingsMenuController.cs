/*
 * Runs the settings menu over the shared SettingsController state. Resolve opens the view, waits
 * until the view reports completion, then closes it. For each category the controller keeps a
 * separate copy of the last applied values: cancelling puts that copy back, while applying or
 * resetting to defaults takes a new copy. Each of these raises onSettingsChanged, which saves the
 * settings, and leaving a dirty category prompts to apply, discard or stay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.AssetManagement;
using Galnefen.SaveSystem;

namespace Galnefen {
    public class SettingsMenuController : AddressableMonoBehaviour {
        public SettingsMenuView view;
        /// <summary>
        /// Optional check run before a category is applied; a false result reverts the category
        /// instead.
        /// </summary>
        public Func<SettingsState, string, Task<bool>> onTryApplySettings;
        public Action onSettingsChanged;

        [Header("Prompt Strings")]
        public string changesPromptHeader = "Unsaved Changes";
        public string changesPromptContent = "This category has unsaved changes.";
        public string changesPromptCancel = "Cancel";
        public string changesPromptApply = "Apply";
        public string changesPromptDiscard = "Discard";

        public ToggleButton[] tabsToHideOnSwitch;
        public SettingsState state => SettingsController.I.state;

        bool isDone;
        bool resolvingGoto;
        /// <summary>
        /// Snapshots keyed by category, filled in OnEnable from every SettingsState child of the
        /// state.
        /// </summary>
        Dictionary<string, SettingsState> categoryResetStates;

        void OnEnable() {
            SettingsController.I.RegisterMenu(this);
            view.SetState(SettingsController.I.state);
            SetupResetStates();
            view.onComplete += OnComplete;
            view.onTryLeaveCategory += OnTryLeaveCategory;
            view.onCancelChanges += OnCancelChanges;
            view.onApplyChanges += OnApplyChanges;
            view.onApplyDefaults += OnApplyDefaults;
            onSettingsChanged += SaveSettings;
        }

        void OnDisable() {
            SettingsController.I?.UnregisterMenu(this);
            view.onComplete -= OnComplete;
            view.onTryLeaveCategory -= OnTryLeaveCategory;
            view.onCancelChanges -= OnCancelChanges;
            view.onApplyChanges -= OnApplyChanges;
            view.onApplyDefaults -= OnApplyDefaults;
            onSettingsChanged -= SaveSettings;
        }

        public async Task<SettingsState> Resolve() {
            try {
                // Input is disabled only during the open and close animations, and each Add is
                // paired with a Remove.
                GalnefenInput.I.AddDisableRequest();
                await view.Open();
                GalnefenInput.I.RemoveDisableRequest();
                // Reset after opening so an earlier session's completion doesn't end this one.
                isDone = false;
                await AsyncUtils.WaitUntil(() => isDone, this);
                GalnefenInput.I.AddDisableRequest();
                await view.Close();
                GalnefenInput.I.RemoveDisableRequest();
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
            return SettingsController.I.state;
        }

        // SETUP VIEW DATA

        void SetupResetStates() {
            categoryResetStates = new Dictionary<string, SettingsState>();
            foreach (var key in state.GetAllObjectKeys<SettingsState>()) {
                SaveResetState(key);
            }
        }

        void SaveResetState(string categoryKey) {
            object target = state.GetValue(categoryKey);
            string json = state.GetObject<SettingsState>(categoryKey).ToJson();
            // The JSON round trip with the runtime type of the stored object gives a separate
            // instance of the same subclass, so later edits to the live category don't change the
            // snapshot.
            categoryResetStates[categoryKey] = SerializableState.FromJson(json, target.GetType()) as SettingsState;
        }

        async Task<bool> ConfirmChanges(string categoryKey) {
            var alertMenu = await GalnefenToolbox.I.GetAlertMenu();
            int result = await alertMenu.PromptOptions(changesPromptHeader, changesPromptContent, changesPromptCancel, changesPromptApply, changesPromptDiscard);
            switch (result) {
                // Results 1 and 2 map to Apply and Discard; any other result keeps the user in the
                // category by returning false.
                case 1:
                OnApplyChanges(categoryKey);
                return true;
                case 2:
                OnCancelChanges(categoryKey);
                return true;
                default:
                return false;
            }
        }

        async Task<bool> OnTryLeaveCategory(string categoryKey) {
            if (GetCategoryState(categoryKey).isDirty) return await ConfirmChanges(categoryKey);
            return true;
        }

        void OnCancelChanges(string categoryKey) {
            // The snapshot object itself becomes the live category, so a fresh snapshot is taken
            // right after to keep the two from being the same instance.
            state.SetObject(categoryKey, GetResetState(categoryKey));
            SaveResetState(categoryKey);
            view.RefreshCategory(categoryKey);
            onSettingsChanged?.Invoke();
        }

        async void OnApplyChanges(string categoryKey) {
            if (onTryApplySettings != null) {
                // A rejected apply is handled as a cancel, reverting to the last applied values.
                bool result = await onTryApplySettings.Invoke(state, categoryKey);
                if (!result) {
                    OnCancelChanges(categoryKey);
                    return;
                }
            }
            SaveResetState(categoryKey);
            GetCategoryState(categoryKey).isDirty = false;
            onSettingsChanged?.Invoke();
        }

        void OnApplyDefaults(string categoryKey) {
            GetCategoryState(categoryKey).ResetToDefaults();
            GetCategoryState(categoryKey).isDirty = false;
            SaveResetState(categoryKey);
            view.RefreshCategory(categoryKey);
            onSettingsChanged?.Invoke();
        }

        async void OnComplete() {
            // Starts closing here; Resolve's own Close then finds the view closing and waits for
            // it.
            view.Close();
            isDone = true;
        }

        public SettingsState GetCategoryState(string categoryKey) {
            return state.GetObject<SettingsState>(categoryKey);
        }

        SettingsState GetResetState(string categoryKey) {
            // Throws KeyNotFoundException for a key that was never snapshotted.
            return categoryResetStates[categoryKey];
        }

        public async void SaveSettings() {
            await VoSaveSystem.I.SaveSettings(state);
        }
    }
}
