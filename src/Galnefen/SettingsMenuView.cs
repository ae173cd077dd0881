/*
 * Drives a settings menu made of category views, with one category open at a time, and leaves the
 * actual saving to whoever subscribes to its callbacks. A SettingsState is handed in through
 * SetState and shared with every category. Each frame, the current category's nested state decides
 * whether the apply and cancel buttons can be clicked. Switching categories or going back first
 * awaits onTryLeaveCategory, and a switch goes ahead only when that returns true. While enabled,
 * the menu raises the global focus priority floor and restores the previous floor when disabled.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;

namespace Galnefen
{
    public class SettingsMenuView : OpenCloseView
    {
        /// <summary>
        /// Pushed as the global minimum ToggleButtonGroup focus priority while enabled, and copied
        /// to every category in SetState.
        /// </summary>
        public int focusGroupPriority = 99999;

        /// <summary>
        /// Receives the key of the category being left and resolves to whether leaving is allowed;
        /// when it is null, leaving is always allowed.
        /// </summary>
        public Func<string, Task<bool>> onTryLeaveCategory;
        public Action onComplete;
        public Action<string> onCancelChanges;
        public Action<string> onApplyChanges;
        public Action<string> onApplyDefaults;

        public string closeAction = "UI/Cancel";
        public ToggleButton backButton;

        public List<SettingsCategoryView> categoryViews;

        [Header("Apply Changes")]
        public ToggleButton applyChangesButton;
        public ToggleButton applyDefaultsButton;
        public ToggleButton cancelChangesButton;
        public SettingsOptionView applyOptionGroup;

        public SettingsCategoryView currentCategoryView { get; private set; }
        public string currentCategory => currentCategoryView != null ? currentCategoryView.categoryKey : null;
        public SettingsState state { get; private set; }

        /// <summary>
        /// The floor that was in force before OnEnable raised it, put back in OnDisable.
        /// </summary>
        private int savedMinimumFocus;
        /// <summary>
        /// These two flags are shared between two header toggle events: the event that closes the
        /// old category sets them, and the event that opens the new one waits on and reads them.
        /// succeededLeavingCategory starts true so the first opening isn't blocked.
        /// </summary>
        private bool isResolvingLeavingCategory;
        private bool succeededLeavingCategory;

        protected override void OnEnable()
        {
            base.OnEnable();

            backButton.onConfirm += OnGoBack;
            cancelChangesButton.onConfirm += OnCancelChanges;
            applyChangesButton.onConfirm += OnApplyChanges;
            applyDefaultsButton.onConfirm += OnApplyDefaults;

            foreach (var catView in categoryViews)
            {
                // Assigned rather than added, so re-enabling replaces the handler instead of
                // stacking another; the lambda captures this iteration's view.
                catView.headerToggle.onToggle = (bool toggleOn) => OnToggleHeader(catView, toggleOn);
            }

            savedMinimumFocus = ToggleButtonGroup.GetMinimumFocusPriority();
            ToggleButtonGroup.SetMinimumFocusPriority(focusGroupPriority);
            isResolvingLeavingCategory = false;
            succeededLeavingCategory = true;

            if(categoryViews.Count == 0)
            {
                Debug.LogError("No category views have been assigned! Did you build addressables?", this);
            }

            // On the first enable, the first category is opened and its header switched on; later
            // enables reopen whichever category was current when the menu was disabled.
            if(currentCategoryView == null )
            {
                categoryViews[0].headerToggle.isOn = true;
                OpenCategoryView(categoryViews[0]);
            }
            else
            {
                OpenCategoryView(currentCategoryView);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            backButton.onConfirm -= OnGoBack;
            cancelChangesButton.onConfirm -= OnCancelChanges;
            applyChangesButton.onConfirm -= OnApplyChanges;
            applyDefaultsButton.onConfirm -= OnApplyDefaults;

            ToggleButtonGroup.SetMinimumFocusPriority(savedMinimumFocus);
        }

        private void Update()
        {
            // Only send close when it's safe
            if(isOpen == false)
            {
                return;
            }

            // Update dirty prompts
            if(string.IsNullOrEmpty(currentCategory) == false)
            {
                // Each category's values live in a nested SettingsState under its key, and that
                // state's dirty flag alone decides whether apply and cancel are available; once an
                // option change sets isDirty, both buttons become interactable on the next frame.
                var saveState = state.GetObject<SettingsState>(currentCategory);
                applyChangesButton.interactable = saveState.isDirty;
                cancelChangesButton.interactable = saveState.isDirty;
            }

            var closePressed = GalnefenInput.I.GetAction(closeAction).triggered;
            // The close action only acts when no option group holds focus and no alert is shown,
            // so those get the press first.
            if(closePressed && ToggleButtonGroup.IsAnythingFocused() == false && AlertMenuController.isActive == false)
            {
                OnGoBack();
            }
        }

        public void SetState(SettingsState state)
        {
            // One state object is shared by every category view; this must run before the menu
            // opens a keyed category, because Update reads from it.
            this.state = state;

            foreach (var catView in categoryViews)
            {
                catView.SetState(state);
                catView.focusGroupPriority = focusGroupPriority;
            }
        }

        public void RefreshCategory(string categoryKey)
        {
            // Single throws unless exactly one category view has this key, so keys must be unique
            // and present.
            var matchingCategoryView = categoryViews.Single(cv => cv.categoryKey == categoryKey);
            matchingCategoryView.SetState(state);
        }

        private async void OpenCategoryView(SettingsCategoryView categoryView)
        {
            // Toggle apply options
            if(categoryView.showApplyOptions)
            {
                // The apply buttons join the category's option group, so they are navigated
                // together with its options.
                applyOptionGroup.groupToggle.group = categoryView.optionGroup;
                applyOptionGroup.gameObject.SetActive(true);
            }
            else
            {
                applyOptionGroup.gameObject.SetActive(false);
            }

            // Set before the open is awaited, so currentCategory already names the new category
            // while it animates in.
            currentCategoryView = categoryView;
            await categoryView.Open();
        }

        private async void OnToggleHeader(SettingsCategoryView categoryView, bool toggleOn)
        {
            // Header toggling drives category switching: turning the open category's header off
            // asks whether it may be left, and turning a closed category's header on opens it once
            // any pending leave question is settled. For example, with Audio open the user picks
            // Video; Audio's off event awaits onTryLeaveCategory and Video's on event waits for
            // that. If it returned false, Video stays closed and Audio's header is switched back
            // on.
            if (toggleOn && categoryView.isClosedOrClosing)
            {
                // Wait for leaving category if we are
                if (isResolvingLeavingCategory)
                {
                    // When no leave question is pending, the outcome of the last one is used
                    // instead.
                    await Await.Until(() => isResolvingLeavingCategory == false);
                }

                // Only open if leaving the previous category succeeded
                if (succeededLeavingCategory)
                {
                    OpenCategoryView(categoryView);
                }
            }
            else if (toggleOn == false && categoryView.isOpenOrOpening)
            {
                isResolvingLeavingCategory = true;
                succeededLeavingCategory = await CanLeaveCurrentCategory();
                isResolvingLeavingCategory = false;

                if (succeededLeavingCategory)
                {
                    categoryView.Close();
                }
                else
                {
                    categoryView.headerToggle.isOn = true;
                }
            }
        }

        private async void OnGoBack()
        {
            // Reached from the back button or the close action; when leaving is refused, nothing
            // happens and the menu stays open.
            var canLeave = await CanLeaveCurrentCategory();

            if (canLeave)
            {
                if (currentCategoryView != null)
                {
                    currentCategoryView.Close();
                }
                // Fires after the current category closes; this method does not hide the menu
                // itself.
                onComplete?.Invoke();
            }
        }

        private async Task<bool> CanLeaveCurrentCategory()
        {
            // No category, an empty key or no callback all count as allowed without asking.
            if (currentCategoryView == null)
            {
                return true;
            }

            if (string.IsNullOrEmpty(currentCategoryView.categoryKey))
            {
                return true;
            }

            if(onTryLeaveCategory == null)
            {
                return true;
            }

            return await onTryLeaveCategory.Invoke(currentCategoryView.categoryKey);
        }

        private void OnCancelChanges()
        {
            // Forwards the open category's key, or null when none is open; what cancel, apply and
            // defaults do with it is up to the subscribers.
            onCancelChanges?.Invoke(currentCategory);
        }

        private void OnApplyChanges()
        {
            onApplyChanges?.Invoke(currentCategory);
        }

        private void OnApplyDefaults()
        {
            onApplyDefaults?.Invoke(currentCategory);
        }
    }
}
