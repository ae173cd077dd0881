/*
 * Turns the four pause buttons into Actions for PauseMenuController and, while enabled, claims
 * input focus for its button group.
 */
using System;
using UnityEngine;

namespace Galnefen {
    public class PauseMenuView : OpenCloseView {
        public Action onClickResume;
        public Action onClickSettings;
        public Action onClickMenu;
        public Action onClickQuit;
        
        public ToggleButton resumeButton;
        public ToggleButton settingsButton;
        public ToggleButton menuButton;
        public ToggleButton quitButton;
        public ToggleButtonGroup buttonGroup;

        public string menuAction = "UI/Menu";

        public event Action onOpened;

        protected override void OnEnable() {
            base.OnEnable();
            // Assigning with = replaces any other handler on these buttons; OnDisable sets them
            // back to null.
            resumeButton.onConfirm = () => onClickResume?.Invoke();
            settingsButton.onConfirm = () => onClickSettings?.Invoke();
            menuButton.onConfirm = () => onClickMenu?.Invoke();
            quitButton.onConfirm = () => onClickQuit?.Invoke();
            ToggleButtonGroup.LoseFocusAll("Default");
            // With priority 9999 this group outranks pending groups registered with lower values,
            // such as settings categories at their default of 0.
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 9999);
        }

        protected override void OnDisable() {
            base.OnDisable();
            resumeButton.onConfirm = null;
            settingsButton.onConfirm = null;
            menuButton.onConfirm = null;
            quitButton.onConfirm = null;
            buttonGroup.LoseFocus(true);
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
        }

        public override void OnOpenStart() {
            base.OnOpenStart();
            // Raised at the start of opening, before the animation runs.
            onOpened?.Invoke();
        }
    }
}
