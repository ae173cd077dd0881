/*
 * UI element jobs: a toggle group's navigation, wrapping and focus, and toggle buttons without
 * an animator.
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
    }
}
