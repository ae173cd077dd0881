/*
 * Binds one setting to a row of UI. Confirming the row toggle moves focus into an inner
 * ToggleButtonGroup that holds the controls, and focus returns to the previously focused group
 * when that inner group loses focus. Input on the controls, whether a list of toggles or a slider,
 * is written straight into the SettingsState under optionKey, shifted by intOffset, and marks the
 * state dirty. ShowSavedValue works the other way, reading the stored value back into the controls
 * with events suppressed. Without SetState, changes reach only the onChange callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Galnefen
{
    [RequireComponent(typeof(ToggleButton))]
    public class SettingsOptionView : MonoBehaviour
    {
        /// <summary>
        /// Custom leaves the option without a standard control; the three int kinds share
        /// intOffset, and the two slider kinds share the slider handling.
        /// </summary>
        public enum ControlType { Custom, BoolToggle, IntToggleList, IntSlider, IntDropdown, FloatSlider }

        public ToggleButtonGroup group;

        [FormerlySerializedAs("controlType")]
        public ControlType controlType;

        [HideIfEnum("controlType", "Custom")]
        public string optionKey;

        [Tooltip("Use this field if you want to offset the int value that you are saving/setting. (For example, if you are setting an enum where the 0 value is invalid)"),
            ShowIfEnum("controlType", "IntToggleList", "IntSlider", "IntDropdown")]
        public int intOffset;

        /// <summary>
        /// Looked up on every access; RequireComponent keeps the component present.
        /// </summary>
        public ToggleButton groupToggle { get { return GetComponent<ToggleButton>(); } }
        public SettingsState saveState { get; private set; }

        public bool isStandardOption => controlType != ControlType.Custom;
        public bool isBool => controlType == ControlType.BoolToggle;
        public bool isInt => controlType == ControlType.IntToggleList || controlType == ControlType.IntSlider || controlType == ControlType.IntDropdown;
        public bool isFloat => controlType == ControlType.FloatSlider;
        private bool isSlider => controlType == ControlType.IntSlider || controlType == ControlType.FloatSlider;

        public Action<string, int> onChangeBool;
        public Action<string, int> onChangeInt;
        public Action<string, float> onChangeFloat;

        /// <summary>
        /// Whether the row toggle was already selected on the previous frame; Update uses it to
        /// skip the first selected frame.
        /// </summary>
        private bool wasSelected;
        /// <summary>
        /// The group that held focus before FocusGroup took it, restored and cleared by
        /// OnGroupLoseFocus.
        /// </summary>
        private ToggleButtonGroup saveGroup;
        private List<ToggleButton> watchingToggles;
        private SliderToggleButton watchingSlider;
        private DropdownToggleButton watchingDropdown;
        private bool savedDirty;
        private bool savedBool;
        private int savedInt;
        private float savedFloat;
        /// <summary>
        /// Raised while ShowSavedValue writes into the controls, so any callbacks those writes
        /// raise return early in OnClick and OnNewSliderValue instead of storing the value again
        /// and marking the state dirty.
        /// </summary>
        private bool suppressEvents;

        void OnEnable()
        {
            groupToggle.onConfirm += FocusGroup;
            group.onLoseFocus += OnGroupLoseFocus;
            group.onConfirm += OnGroupConfirm;
            group.onCancel += OnGroupCancel;

            if (isStandardOption)
            {
                watchingToggles = GetChildToggleButtons();
                foreach (var toggle in watchingToggles)
                {
                    // Assigned rather than added, replacing any handler the toggle had; OnDisable
                    // sets it back to null. The lambda captures this iteration's toggle.
                    toggle.onConfirm = () => OnClick(toggle);
                }
                if (isSlider)
                {
                    // Slider kinds expect a SliderToggleButton somewhere among their children.
                    watchingSlider = GetComponentInChildren<SliderToggleButton>();
                    watchingSlider.onNewValue += OnNewSliderValue;
                }
                if (controlType == ControlType.IntDropdown)
                {
                    // The dropdown's choices are given by the game through SetChoices.
                    watchingDropdown = GetComponentInChildren<DropdownToggleButton>();
                    watchingDropdown.onChoice += OnDropdownChoice;
                }

                // Only when a state is already assigned; otherwise the values appear when SetState
                // is called.
                if(saveState != null)
                {
                    StartCoroutine(ShowSavedValueNextFrame()); //need to wait until the next frame, because the SliderToggleButtons need to reposition themselves
                }
            }
        }

        void OnDisable()
        {
            groupToggle.onConfirm -= FocusGroup;
            group.onLoseFocus -= OnGroupLoseFocus;
            group.onConfirm -= OnGroupConfirm;
            group.onCancel -= OnGroupCancel;

            if (isStandardOption)
            {
                foreach (var toggle in watchingToggles)
                {
                    toggle.onConfirm = null;
                }
                if (isSlider)
                {
                    watchingSlider.onNewValue -= OnNewSliderValue;
                    watchingSlider = null;
                }
                if (controlType == ControlType.IntDropdown)
                {
                    watchingDropdown.onChoice -= OnDropdownChoice;
                    watchingDropdown = null;
                }
            }
        }

        void Update()
        {
            // Up or down while this option's group is focused makes it lose focus;
            // OnGroupLoseFocus then refocuses the group saved in FocusGroup.
            if (group.isFocused)
            {
                var navScheme = "Default";
                if (GalnefenInput.I.IsUpButtonDown(navScheme) || GalnefenInput.I.IsDownButtonDown(navScheme))
                {
                    group.LoseFocus();
                }
            }

            // Only open / close when the element is being navigated
            if (!groupToggle.isSelected)
            {
                wasSelected = false;
                return;
            }

            // Left or right is ignored on the frame the row toggle first becomes selected; from
            // the next frame on, either one switches the row toggle on.
            if (!wasSelected)
            {
                wasSelected = true;
                return;
            }

            bool cyclePrevious = GalnefenInput.I.IsLeftButtonDown();
            bool cycleNext = GalnefenInput.I.IsRightButtonDown();

            if (cyclePrevious || cycleNext)
            {
                groupToggle.isOn = true;
            }
        }

        void FocusGroup()
        {
            // Temporarily lose focus on whatever option was focused
            var navScheme = "Default";
            // The currently focused group under the "Default" scheme is remembered and focus is
            // cleared before the option's own group takes it.
            saveGroup = ToggleButtonGroup.GetFocusedGroup(navScheme);
            ToggleButtonGroup.LoseFocusAll(navScheme);

            if(controlType == ControlType.IntToggleList)
            {
                // A toggle list starts focus on its selected toggle, or on null when none is on.
                group.Focus(group.sortedToggles.FirstOrDefault(t => t.isOn));
            }
            else
            {
                group.Focus();
            }

            if(saveState != null)
            {
                savedDirty = saveState.isDirty;
            }
        }

        void OnGroupLoseFocus()
        {
            // Outside play mode, no focus is restored.
            if (!Application.isPlaying)
            {
                return;
            }

            // Resume focusing on whatever option was focused
            if(saveGroup != null)
            {
                saveGroup.Focus();
                saveGroup = null;
            }
        }

        /// <summary>
        /// Confirm and cancel both redraw the controls from the values stored in the state; neither
        /// one rolls back stored values here.
        /// </summary>
        void OnGroupConfirm()
        {
            if(saveState != null)
            {
                ShowSavedValue();
            }
        }

        void OnGroupCancel()
        {
            OnGroupConfirm();
        }

        public void SetState(SettingsState saveState)
        {
            this.saveState = saveState;

            if(string.IsNullOrEmpty(optionKey))
            {
                Debug.LogError($"{name}: setting a state, but no SettingKey has been assigned.");
            }

            // An inactive view instead picks the values up in OnEnable, a frame later.
            if(isActiveAndEnabled)
            {
                ShowSavedValue();
            }
        }

        public void ClearState()
        {
            saveState = null;
        }

        void OnClick(ToggleButton toggleButton)
        {
            if (suppressEvents)
            {
                return;
            }

            if (controlType == ControlType.IntToggleList)
            {
                // The list is rebuilt before each lookup, so the index follows the toggles'
                // current order. With intOffset 1, clicking the third toggle (index 2) stores 3.
                group.BuildSortedToggleList(group.GetComponent<RectTransform>());
                var index = group.sortedToggles.IndexOf(toggleButton) + intOffset;
                onChangeInt?.Invoke(optionKey, index);
                // The callback fires before the state is written, and it fires whether or not a
                // state is assigned.
                saveState?.SetInt(optionKey, index);
            }
            else if (controlType == ControlType.BoolToggle)
            {
                // A bool is a list of two toggles: the first is off, the second on.
                group.BuildSortedToggleList(group.GetComponent<RectTransform>());
                var index = group.sortedToggles.IndexOf(toggleButton);
                onChangeBool?.Invoke(optionKey, index);
                saveState?.SetBool(optionKey, index == 1);
            }

            if (saveState != null)
            {
                // Any click on a standard option marks the state dirty, including control kinds
                // that store no value in this method.
                saveState.isDirty = true;
            }
        }

        void OnNewSliderValue(float value)
        {
            if (suppressEvents)
            {
                return;
            }

            if (isFloat)
            {
                onChangeFloat?.Invoke(optionKey, value);
                saveState?.SetFloat(optionKey, value);
            }
            else if (isInt)
            {
                // The cast truncates toward zero, so a slider value of 4.7 with intOffset 1 stores
                // 5.
                int intValue = (int)value + intOffset;
                onChangeInt?.Invoke(optionKey, intValue);
                saveState?.SetInt(optionKey, intValue);
            }

            if (saveState != null)
            {
                saveState.isDirty = true;
            }
        }

        /// <summary>
        /// A chosen index is stored as an int slider value is: plus intOffset, then marked dirty.
        /// </summary>
        void OnDropdownChoice(int index)
        {
            OnNewSliderValue(index);
        }

        List<ToggleButton> GetChildToggleButtons()
        {
            // Only controls in this option's own group are watched; toggles belonging to other
            // groups are left out.
            return GetComponentsInChildren<ToggleButton>().Where(tb => tb.group == group).ToList();
        }

        IEnumerator ShowSavedValueNextFrame()
        {
            yield return null;
            ShowSavedValue();
        }

        void ShowSavedValue()
        {
            if (saveState == null)
            {
                Debug.LogError($"{name}: Trying to update save value, but we have not been assigned a dictionary.");
                return;
            }

            suppressEvents = true;

            // Only the field matching the control kind is read; the others keep their last values.
            if (isInt)
            {
                savedInt = saveState.GetInt(optionKey);
            }
            else if (isBool)
            {
                savedBool = saveState.GetBool(optionKey);
            }
            else if (isFloat)
            {
                savedFloat = saveState.GetFloat(optionKey);
            }

            switch (controlType)
            {
                case ControlType.BoolToggle:
                    if (group.sortedToggles == null)
                    {
                        group.BuildSortedToggleList(group.GetComponent<RectTransform>());
                    }
                    group.sortedToggles[savedBool ? 1 : 0].isOn = true;
                    break;
                case ControlType.IntSlider:
                    // Subtracting intOffset undoes the offset added on input: a stored 5 with
                    // intOffset 1 puts the slider at 4.
                    GetComponentInChildren<SliderToggleButton>().value = savedInt - intOffset;
                    break;
                case ControlType.FloatSlider:
                    GetComponentInChildren<SliderToggleButton>().value = savedFloat;
                    break;
                case ControlType.IntToggleList:
                    // The sorted list can be missing when values are shown before anything has
                    // built it.
                    if (group.sortedToggles == null)
                    {
                        group.BuildSortedToggleList(group.GetComponent<RectTransform>());
                    }

                    try
                    {
                        // A stored value outside the list makes the List indexer throw, and the
                        // catch logs the index and count, leaving the toggles as they were. For
                        // example, a stored 0 with intOffset 1 asks for index -1.
                        group.sortedToggles[savedInt - intOffset].isOn = true;
                    }
                    catch
                    {
                        Debug.LogError($"SettingsOptionView {name}: ToggleList index mismatch. Index: {savedInt - intOffset}. Array Length: {group.sortedToggles.Count}.", this);
                    }
                    break;
                case ControlType.IntDropdown:
                    var dropdown = GetComponentInChildren<DropdownToggleButton>();
                    try
                    {
                        // The choices already given are kept; only the selected one changes.
                        dropdown.SetChoices(dropdown.choiceList.ToList(), savedInt - intOffset);
                    }
                    catch
                    {
                        Debug.LogError($"SettingsOptionView {name}: Dropdown index mismatch. Index: {savedInt - intOffset}.", this);
                    }
                    break;
                case ControlType.Custom:
                    Debug.LogWarning($"{name}: Trying to set a dictionary, but the ControlType is set to Custom", this);
                    break;
            }

            // Cleared only after every control write has been made.
            suppressEvents = false;
        }
    }
}
