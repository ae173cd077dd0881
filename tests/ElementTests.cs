/*
 * UI element jobs: a toggle group's navigation, wrapping and focus, usable and unusable toggle
 * buttons, and objects shown only in their input context.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Galnefen.Tests
{
    public class ElementTests : HostTest
    {
        /// <summary>Boots with a gamepad as the primary input and no mouse, so the keyboard's arrows navigate.</summary>
        ToggleButtonGroup BootWithGamepad()
        {
            MainMenuView menu = BootToMainMenu();
            InputSystem.RemoveDevice(Mouse.current);
            Gamepad pad = InputSystem.AddDevice<Gamepad>();
            InputSystem.Press(pad.buttonSouth);
            RunFrames(3);
            return menu.buttonGroup;
        }

        void Hold(string key, int frames)
        {
            InputSystem.Press(keyboard[key]);
            RunFrames(frames);
            InputSystem.Release(keyboard[key]);
            RunFrames(3);
        }

        [Fact]
        public void ArrowsMoveThroughTheGroupAndOnlyAFreshPressWraps()
        {
            ToggleButtonGroup group = BootWithGamepad();
            Assert.True(group.isFocused);
            Assert.Equal(0, group.selectedIndex);
            Hold("downArrow", 1);
            Assert.Equal(1, group.selectedIndex);
            Hold("upArrow", 1);
            Hold("upArrow", 1);
            int last = group.selectedIndex;
            Assert.True(last > 1);
            // A fresh press wraps; held from the top, repeats walk down to the last and stop there.
            Hold("downArrow", 1);
            Assert.Equal(0, group.selectedIndex);
            Hold("downArrow", 200);
            Assert.Equal(last, group.selectedIndex);

            // Across the column, a linked group that is inactive and links nowhere keeps the focus here.
            GameObject side = new GameObject("Side");
            side.SetActive(false);
            group.groupNavigation.selectOnRight = side.AddComponent<ToggleButtonGroup>();
            Hold("rightArrow", 1);
            Assert.Empty(exceptions);
            Assert.True(group.isFocused);
        }

        [Fact]
        public void AGroupPendingAtANegativePriorityIsStillFound()
        {
            BootToMainMenu();
            ToggleButtonGroup group = new GameObject("Hud").AddComponent<ToggleButtonGroup>();
            group.navScheme = "Hud";
            ToggleButtonGroup.RegisterPendingFocus(group, -5);
            Assert.Same(group, ToggleButtonGroup.GetPendingFocusGroup("Hud"));
        }

        [Fact]
        public void LosingFocusQuietlyRaisesNoEvent()
        {
            ToggleButtonGroup group = BootWithGamepad();
            int lost = 0;
            group.onLoseFocus += () => lost++;
            group.LoseFocus(false);
            Assert.False(group.isFocused);
            Assert.Equal(0, lost);
            group.Focus();
            group.LoseFocus();
            Assert.Equal(1, lost);
        }

        [Fact]
        public void ContextuallyActiveObjectsFollowTheInputInUse()
        {
            BootToMainMenu();
            RunFrames(2);
            // Built as a scene holds it: its fields are set before it wakes.
            GameObject padHint = new GameObject("PadHint");
            padHint.SetActive(false);
            ContextuallyActive context = padHint.AddComponent<ContextuallyActive>();
            context.inputContext = ContextuallyActive.InputContext.ControllerActive;
            padHint.SetActive(true);
            Assert.False(padHint.activeSelf);

            Gamepad pad = InputSystem.AddDevice<Gamepad>();
            InputSystem.Press(pad.buttonNorth);
            RunFrames(2);
            Assert.True(padHint.activeSelf);
            InputSystem.Set(Mouse.current.position, new Vector2(5, 5));
            RunFrames(2);
            Assert.False(padHint.activeSelf);

            context.inputConditions = ContextuallyActive.ConditionMode.Or;
            context.inputContext |= ContextuallyActive.InputContext.MouseActive;
            padHint.SetActive(true);
            Assert.True(padHint.activeSelf);
        }

        [Fact]
        public void UnusableButtonsSwapTheirAnimatorLayerAndPlainOnesJustKeepTheFlag()
        {
            MainMenuView menu = BootToMainMenu();
            menu.quitButton.isUsable = false;
            Assert.False(menu.quitButton.isUsable);

            // Built as a scene holds it: an animated button with its two layers.
            GameObject go = new GameObject("Animated", typeof(RectTransform));
            go.SetActive(false);
            Animator animator = go.AddComponent<Animator>();
            animator.layers.AddRange(new[] { "Default", "Cannot Use" });
            ToggleButton button = go.AddComponent<ToggleButton>();
            button.transition = UnityEngine.UI.Selectable.Transition.Animation;
            go.SetActive(true);
            button.isUsable = false;
            Assert.Equal(0f, animator.GetLayerWeight(1));
            Assert.Equal(1f, animator.GetLayerWeight(2));
            button.isUsable = true;
            Assert.Equal(1f, animator.GetLayerWeight(1));
            Assert.Equal(0f, animator.GetLayerWeight(2));
        }
    }
}
