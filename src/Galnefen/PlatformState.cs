/*
 * Keeps global state about the screen and about which input device the player is using, and raises
 * static events when either changes. StartListeners hooks OnInputStateChange into the Input
 * System's device state stream. Each incoming event picks a device kind, and when that kind is not
 * already primary, a SetPrimaryInputTo method clears the other flags, sets its own, and then fires
 * the device event followed by onChangePrimaryInput. Update must be called every frame by its
 * owner: it polls the screen size and sets the screen sleep timeout. The platform flags read false
 * until InitializeStaticValues runs.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using System.Text;

namespace Galnefen {

public static class PlatformState {

    /// <summary>
    /// Raised from PollDisplay at most once per Update, when the width or height differs from the
    /// last values seen.
    /// </summary>
    public static System.Action onChangeScreenSize;
    /// <summary>
    /// Starts at 0, so the first poll with a nonzero screen size fires onChangeScreenSize once.
    /// </summary>
    static int oldWidth;
    static int oldHeight;

    /// <summary>
    /// Fired after every primary input switch, always after the matching device-specific event
    /// below.
    /// </summary>
    public static System.Action onChangePrimaryInput;
    public static System.Action onChangeTouch;
    public static System.Action onChangeGamepad;
    public static System.Action onChangeMouse;
    public static System.Action onChangePen;

        ///// Static Values
        
        /// Platform
        ///   <summary> Platform state, including associated variables such as display, input, and device type state, often ripe for cross platform externalization. </summary>

    public static bool isDesktop { get; private set; }
    public static bool isTablet { get; private set; }
    public static bool supportsQuit { get; private set; }
    /// <summary>
    /// Pair with StopListeners: each call adds the handler to the delegate again, so calling it
    /// twice would handle every input event twice.
    /// </summary>
    public static void StartListeners() {
        StartInputListeners();
    }
    public static void StopListeners() {
        StopInputListeners();
    }
        

        /// Runtime Updates

    # region runtime
    public static void Update() {
        PollDisplay();

        // Recomputed every frame, so the screen never sleeps while a gamepad is primary, and the
        // system setting comes back on the next Update after switching away; only while the
        // controller's controllersDisableSleep is on.
        if (PlatformController.I == null || PlatformController.I.controllersDisableSleep)
            Screen.sleepTimeout = isUsingGamepad ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }
    # endregion
        

        /// Utility Methods
        
        ///// Initialization Methods

    # region initialization
    public static void InitializeStaticValues() {
        // Platform
        isDesktop = true;
        // Fixed values: the platform is always treated as a desktop that can quit, so
        // canChangeResolution is true once this has run.
        isTablet = false;

        supportsQuit = true;
    }
    # endregion
        
        ///// Logging

    # region logging
    static StringBuilder logStringBuilder = new StringBuilder();

    static void Log(string text, string tag, Object context = null) {
        Debug.Log(text, context);
    }
    # endregion
        

        /// Display
        
        ///// Properties

    # region display
    public static bool isLandscape => Screen.width >= Screen.height;
    /// <summary>
    /// Uses a strict comparison, so a square screen counts as landscape and exactly one of the two
    /// properties is true.
    /// </summary>
    public static bool isPortrait => Screen.height > Screen.width;

    /// <summary>
    /// Read live from Screen.fullScreenMode on each access, so it also follows mode changes made
    /// outside this class.
    /// </summary>
    public static DisplayMode displayMode => GetDisplayMode(Screen.fullScreenMode);
    public static bool canChangeResolution => isDesktop;
        
        ///// Runtime

    static void PollDisplay() {
        // Resize
        if(Screen.width != oldWidth || Screen.height != oldHeight) {
            // The event fires before the stored size is updated, and the previous size is not
            // passed to handlers; they can only read the current Screen values.
            onChangeScreenSize?.Invoke();
            oldWidth = Screen.width;
            oldHeight = Screen.height;
        }
    }
    # endregion
        
        ///// Utility

    # region utility

    public static FullScreenMode GetFullScreenMode(DisplayMode displayMode) {
        // Inverse of GetDisplayMode for the three real modes. Any other value, including
        // Unsupported, logs an error and falls back to exclusive fullscreen.
        switch(displayMode) {
            case DisplayMode.Windowed:
                return FullScreenMode.Windowed;
            case DisplayMode.Borderless:
                return FullScreenMode.FullScreenWindow;
            case DisplayMode.Fullscreen:
                return FullScreenMode.ExclusiveFullScreen;
            default: {
                Debug.LogError($"Unsupported DisplayMode");
                return FullScreenMode.ExclusiveFullScreen;
            }
        }
    }

    public static DisplayMode GetDisplayMode(FullScreenMode fullScreenMode) {
        switch(fullScreenMode) {
            case FullScreenMode.Windowed:
                return DisplayMode.Windowed;
            case FullScreenMode.FullScreenWindow:
                return DisplayMode.Borderless;
            // MaximizedWindow has no DisplayMode of its own and is reported as Fullscreen, so
            // converting it back gives ExclusiveFullScreen instead of MaximizedWindow.
            case FullScreenMode.MaximizedWindow:
                return DisplayMode.Fullscreen;
            case FullScreenMode.ExclusiveFullScreen:
                return DisplayMode.Fullscreen;
            // Unknown modes give DisplayMode.Unsupported with a warning instead of throwing.
            default: {
                Debug.LogWarning($"Unsupported FullScreenMode");
                return DisplayMode.Unsupported;
            }
        }
    }
    # endregion
        

        /// Input
        ///  <summary> A utility class used to interact with and manage unity input systems, whether platform specific or generally unified. </summary>
        ///  <remarks> Such functionality is intended to be platform and project agnostic, and unrelated to specific input scheme implementations. </remarks> 

        ///// Properties

    # region input
    public static bool hasTouch => Touchscreen.current != null;
    /// <summary>
    /// These check whether a device of each type exists as the Input System's current device; they
    /// say nothing about which one the player is using.
    /// </summary>
    public static bool hasMouse => Mouse.current != null;
    public static bool hasPen => Pen.current != null; 
    public static bool hasKeyboard => Keyboard.current != null;
    public static bool hasGamepad => Gamepad.current != null;

    /// <summary>
    /// At most one of these four is true at a time, because each SetPrimaryInputTo method sets its
    /// own flag and clears the others; all four are false until the first accepted input event.
    /// </summary>
    public static bool isUsingTouch { get; private set; }
    public static bool isUsingMouse { get; private set; }
    public static bool isUsingGamepad { get; private set; }
    public static bool isUsingPen { get; private set; }
        
        ///// Platform Startup/Shutdown
        
        /// Input Listeners

    static void StartInputListeners() {
        InputState.onChange += OnInputStateChange;
    }
    static void StopInputListeners() {
        InputState.onChange -= OnInputStateChange;
    }
 
        /// Runtime

    static void OnInputStateChange(InputDevice device, InputEventPtr ptr) {
        if(!ptr.valid)
            return;

        // A keyboard never becomes primary itself. It promotes the mouse, or the pen if there is
        // no mouse, unless one of them is already primary. Example: the gamepad is primary, a key
        // is pressed and a mouse exists, so the primary input switches to the mouse.
        if(device is Keyboard) {
            if(!isUsingMouse && !isUsingPen) {
                if(hasMouse)
                    SetPrimaryInputToMouse(Mouse.current);
                else if(hasPen)
                    SetPrimaryInputToPen(Pen.current);
            }
        }
        else if(device is Mouse) {
            // Each branch switches only when that device kind is not already primary, so repeated
            // events from the same kind fire no events.
            if(!isUsingMouse)
                SetPrimaryInputToMouse(device as Mouse);
        }
        else if(device is Touchscreen) {
            if(!isUsingTouch)
                SetPrimaryInputToTouch(device as Touchscreen); 
        }
        else if(device is Gamepad) {
            // A gamepad takes over only when a button, trigger or stick direction reads as
            // pressed, so its state events with nothing pressed leave the current input in place.
            if(IsAnyButtonPressed(device as Gamepad)) {
                if(!isUsingGamepad)
                    SetPrimaryInputToGamepad(device as Gamepad); 
            }
        }
        else if(device is Pen) {
            if(!isUsingPen)
                SetPrimaryInputToPen(device as Pen); 
        }
    }
    # endregion

        ///// Switching Primary Input

    # region primaryInput
    static void SetPrimaryInputToMouse(Mouse device) {
        Debug.Log($"Switching to mouse: {device}");
        isUsingMouse = true;
        isUsingTouch = false;
        isUsingGamepad = false;
        isUsingPen = false;
        // The device event fires first and then the general one, and both fire only after all four
        // flags are updated.
        onChangeMouse?.Invoke();
        onChangePrimaryInput?.Invoke();    
    }

    static void SetPrimaryInputToPen(Pen device) {
        Debug.Log($"Switching to pen: {device}");
        isUsingPen = true;
        isUsingMouse = false;
        isUsingTouch = false;
        isUsingGamepad = false;
        onChangePen?.Invoke();
        onChangePrimaryInput?.Invoke();     
    }

    static void SetPrimaryInputToGamepad(Gamepad device) {
        Debug.Log($"Switching to gamepad: {device}");
        isUsingGamepad = true;
        isUsingPen = false;
        isUsingMouse = false;
        isUsingTouch = false;
        onChangeGamepad?.Invoke();
        onChangePrimaryInput?.Invoke();    
    }

    static void SetPrimaryInputToTouch(Touchscreen device) {
        Debug.Log($"Switching to touchscreen device: {device}");
        isUsingGamepad = false;
        isUsingTouch = true;
        isUsingMouse = false;
        isUsingPen = false;
        onChangeTouch?.Invoke();
        onChangePrimaryInput?.Invoke();    
    }
    # endregion
        
        ///// Utilities

    # region utility
    static bool IsAnyButtonPressed(Gamepad gamepad) {
        // Stick directions and triggers are button controls here; they count once their value
        // passes the Input System's press threshold, so small deflections do not register.
        if(gamepad.leftStick.up.isPressed) return true;
        if(gamepad.leftStick.down.isPressed) return true;
        if(gamepad.leftStick.right.isPressed) return true;
        if(gamepad.leftStick.left.isPressed) return true;

        if(gamepad.rightStick.up.isPressed) return true;
        if(gamepad.rightStick.down.isPressed) return true;
        if(gamepad.rightStick.right.isPressed) return true;
        if(gamepad.rightStick.left.isPressed) return true;

        if(gamepad.dpad.up.isPressed) return true;
        if(gamepad.dpad.down.isPressed) return true;
        if(gamepad.dpad.left.isPressed) return true;
        if(gamepad.dpad.right.isPressed) return true;
  
        if(gamepad.leftShoulder.isPressed) return true;
        if(gamepad.rightShoulder.isPressed) return true;

        if(gamepad.leftTrigger.isPressed) return true;
        if(gamepad.rightTrigger.isPressed) return true;

        if(gamepad.leftStickButton.isPressed) return true;
        if(gamepad.rightStickButton.isPressed) return true;

        if(gamepad.startButton.isPressed) return true;
        if(gamepad.selectButton.isPressed) return true;

        if(gamepad.buttonNorth.isPressed) return true;
        if(gamepad.buttonSouth.isPressed) return true;
        if(gamepad.buttonWest.isPressed) return true;
        if(gamepad.buttonEast.isPressed) return true;

        // Any other gamepad control does not count.
        return false;
    }
    # endregion
}
}
