/*
 * Input, platform and error screen jobs: action watchers, disable requests, waiting for input,
 * pointer clicks, the primary input switch, and the crash screen with its buttons.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// These tests boot the main menu first, because the checks go through GalnefenInput.I and the
    /// menu's canvas.
    /// </summary>
    public class InputTests : HostTest
    {
        [Fact]
        public void HeldActionGoesDownOnRepeatingAndUp()
        {
            BootToMainMenu();
            GalnefenInput input = GalnefenInput.I;
            // Action1 is registered for processing before any of its states are read.
            input.StartProcessingAction("Action1");
            InputSystem.Press(keyboard["space"]);
            RunFrames(1);
            float pressedAt = Time.realtimeSinceStartup;
            // A held key reads as "down" only in its first frame. After that it is "on", and not
            // yet "repeating".
            Assert.True(input.IsActionDown("Action1"));
            RunFrames(1);
            Assert.False(input.IsActionDown("Action1"));
            Assert.True(input.IsActionOn("Action1"));
            Assert.False(input.IsActionRepeating("Action1"));

            // Repeating starts only once defaultRepeatDelay of real time has passed since the
            // press. RunUntil allows up to five seconds.
            Assert.True(RunUntil(() => input.IsActionRepeating("Action1")));
            Assert.True(Time.realtimeSinceStartup - pressedAt >= input.defaultRepeatDelay);
            InputSystem.Release(keyboard["space"]);
            Assert.True(RunUntil(() => input.IsActionUp("Action1")));
            RunFrames(1);
            // "Up" lasts a single frame. One frame later the action is neither on nor up.
            Assert.False(input.IsActionOn("Action1") || input.IsActionUp("Action1"));
        }

        [Fact]
        public void DisableRequestsBlockNavigationUntilTheLastIsRemoved()
        {
            BootToMainMenu();
            GalnefenInput input = GalnefenInput.I;
            input.AddDisableRequest();
            input.AddDisableRequest();
            // Two requests minus one leaves one outstanding, so input stays disabled.
            input.RemoveDisableRequest();
            InputSystem.Press(keyboard["enter"]);
            RunFrames(2);
            // With one request still outstanding, enter does not count as a confirm in this check.
            Assert.False(input.IsConfirmButtonDown(ignoreDisabled: true));
            // The release and two frames let the next press start as a fresh "down".
            InputSystem.Release(keyboard["enter"]);
            RunFrames(2);

            // Removing the last request re-enables input, and the same key now confirms.
            input.RemoveDisableRequest();
            InputSystem.Press(keyboard["enter"]);
            RunFrames(1);
            Assert.True(input.IsConfirmButtonDown());
            InputSystem.Release(keyboard["enter"]);
            RunFrames(2);
        }

        [Fact]
        public void WaitForAnyInputHoldsInputUntilConfirm()
        {
            BootToMainMenu();
            GalnefenInput input = GalnefenInput.I;
            // The wait is a task. While it is pending, input is disabled so the press is caught by
            // the wait rather than the menu.
            var wait = input.WaitForAnyInput();
            RunFrames(3);
            Assert.False(wait.IsCompleted);
            Assert.True(input.isDisabled);
            // Press runs a frame with enter down and one after release. The task then finishes and
            // input is enabled again.
            Press("enter");
            Await(wait);
            Assert.False(input.isDisabled);
        }

        [Fact]
        public void MouseClicksOutsideTheCanvasReachTheClickHandlers()
        {
            MainMenuView menu = BootToMainMenu();
            GalnefenInput input = GalnefenInput.I;
            Mouse mouse = Mouse.current;
            Vector2? clicked = null, rightClicked = null;
            input.onClick += p => clicked = p;
            input.onRightClick += p => rightClicked = p;
            // The top-right corner, 2 px in from each edge, lies off the menu's canvas, so both
            // clicks go to the game handlers with that exact position.
            var spot = new Vector2(Screen.width - 2, Screen.height - 2);
            InputSystem.Set(mouse.position, spot);
            InputSystem.Press(mouse.leftButton);
            RunFrames(1);
            InputSystem.Release(mouse.leftButton);
            InputSystem.Press(mouse.rightButton);
            RunFrames(2);
            InputSystem.Release(mouse.rightButton);
            Assert.True(PlatformState.isUsingMouse);
            Assert.Equal(spot, clicked);
            Assert.Equal(spot, rightClicked);

            // A click on the menu's canvas is the UI's, not the game's.
            clicked = null;
            // The continue button's world position is used as a screen point. The assertion below
            // confirms that this point counts as over the canvas.
            InputSystem.Set(mouse.position, (Vector2)menu.continueButton.transform.position);
            RunFrames(2);
            Assert.True(GalnefenInput.IsOverlappingCanvas(menu.continueButton.transform.position));
            InputSystem.Press(mouse.leftButton);
            RunFrames(1);
            InputSystem.Release(mouse.leftButton);
            RunFrames(2);
            // A press over the canvas does not reach onClick, so clicked stays null.
            Assert.Null(clicked);
        }

        [Fact]
        public void AFastDragIsAFlickAndASlowOneIsNot()
        {
            BootToMainMenu();
            var flicks = new System.Collections.Generic.List<GalnefenInput.Flick>();
            GalnefenInput.I.onFlick += flicks.Add;
            // Steps of 60 px cover the 300 px in 5 frames, fast enough to give one rightward flick
            // of magnitude 300.
            Drag(Screen.width - 400, 60f);
            Assert.Single(flicks);
            Assert.Equal(Vector2.right, flicks[0].normalizedDir);
            Assert.Equal(300f, flicks[0].magnitude, 1);
            // Steps of 1 px take 300 frames. That slow drag adds no flick, so the list still holds
            // one.
            Drag(Screen.width - 400, 1f);
            Assert.Single(flicks);
        }

        /// <summary>Drags the mouse 300 pixels to the right along the top edge, in steps of the given size.</summary>
        void Drag(float fromX, float step)
        {
            Mouse mouse = Mouse.current;
            // The drag starts at Screen.width − 400 on the top edge and ends 300 px later, still
            // off the canvas.
            var at = new Vector2(fromX, Screen.height - 2);
            InputSystem.Set(mouse.position, at);
            RunFrames(1);
            InputSystem.Press(mouse.leftButton);
            RunFrames(1);
            // The loop steps through moved = 0, step, 2·step and so on below 300. At step 60 that
            // is five moves, at step 1 it is 300.
            for (float moved = 0; moved < 300f; moved += step)
            {
                at.x += step;
                InputSystem.Set(mouse.position, at);
                // The delta is set to match each step, so per-frame motion agrees with the
                // position change.
                InputSystem.Set(mouse.delta, new Vector2(step, 0));
                RunFrames(1);
            }
            InputSystem.Release(mouse.leftButton);
            // Zeroing the delta after release keeps the last step's motion from being read in the
            // frames that follow.
            InputSystem.Set(mouse.delta, Vector2.zero);
            RunFrames(3);
        }

        [Fact]
        public void PrimaryInputFollowsTheLastDeviceUsed()
        {
            BootToMainMenu();
            Gamepad pad = InputSystem.AddDevice<Gamepad>();
            // A gamepad added at run time joins the player input's device list.
            Assert.Contains(pad, GalnefenInput.I.playerInput.devices);
            // Using the gamepad makes it the primary input. The screen then never sleeps and the
            // cursor is hidden.
            InputSystem.Press(pad.buttonSouth);
            RunFrames(2);
            Assert.True(PlatformState.isUsingGamepad);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Assert.True(GalnefenToolbox.I.platform.isHidingCursor);
            Assert.False(Cursor.visible);

            InputSystem.Release(pad.buttonSouth);
            // Moving the mouse switches back. The cursor shows again and sleep follows the system
            // setting.
            InputSystem.Set(Mouse.current.position, new Vector2(3, 3));
            RunFrames(2);
            Assert.True(PlatformState.isUsingMouse);
            Assert.False(PlatformState.isUsingGamepad);
            Assert.False(GalnefenToolbox.I.platform.isHidingCursor);
            Assert.True(Cursor.visible);
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            InputSystem.RemoveDevice(pad);
            Assert.DoesNotContain(pad, GalnefenInput.I.playerInput.devices);
        }

        [Fact]
        public void AnExceptionBringsUpTheCrashScreenWhoseButtonsWork()
        {
            BootToMainMenu();
            // Recorded into the report's logs: '&', '#' and '?' must not end the mail's body.
            Debug.LogWarning("Inventory slot 17 & bag #2 overflowed?");
            // The Debug button throws the test exception that the stack field shows below.
            Click("Debug");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorDisplayController>() != null));
            RunFrames(3);
            ErrorDisplayView view = UnityEngine.Object.FindObjectOfType<ErrorDisplayView>();
            Assert.Contains("This is a test exception thrown from the menu!", view.stackField.text);

            // A gamepad's right stick scrolls the report down from its top.
            ScrollRect scroll = view.scrollRect;
            // A vertical position of 1 is the top of a ScrollRect.
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
            Gamepad pad = InputSystem.AddDevice<Gamepad>();
            // The stick is held down for 30 frames. The report must move partway, to between 0.5
            // and 0.95, but not reach the bottom.
            InputSystem.Set(pad.rightStick, new Vector2(0, -1));
            RunFrames(30);
            Assert.InRange(scroll.verticalNormalizedPosition, 0.5f, 0.95f);
            // Releasing the stick stops the scrolling before the key presses.
            InputSystem.Set(pad.rightStick, Vector2.zero);

            // The keys reach the crash screen's buttons, not the main menu's behind it.
            Press("downArrow");
            Assert.True(view.buttonGroup.isFocused);
            Assert.Same(view.emailButton, view.buttonGroup.selectedToggleButton);
            Press("enter");
            Assert.StartsWith("mailto:", Application.lastOpenedURL);
            // Read as a mail handler reads it: the query ends at '#' and its fields are split at '&'.
            string query = Application.lastOpenedURL.Split('#')[0].Split('?', 2)[1];
            // The "body=" prefix is 5 characters. It is cut off and the rest is unescaped.
            string body = Uri.UnescapeDataString(Array.Find(query.Split('&'), field => field.StartsWith("body=")).Substring(5));
            // The warning arrives whole, so its '&', '#' and '?' were escaped in the URL.
            Assert.Contains("Inventory slot 17 & bag #2 overflowed?", body);
            Assert.Contains("---SYSTEM INFO---", body);
            Click("Copy");
            // The copied report starts with the build version and carries the stack trace.
            Assert.StartsWith(BuildData.I.buildVersion, GUIUtility.systemCopyBuffer);
            Assert.Contains("---STACK TRACE---", GUIUtility.systemCopyBuffer);
            Click("Quit");
            Assert.True(Engine.quitRequested);
        }
    }
}
