/*
 * Stand-in for the Unity engine's Input System package (not the package itself). Devices are added
 * by the host with InputSystem.AddDevice; the host presses controls with InputSystem.Press,
 * Release and Set, and each frame's input update applies them before Update: InputState.onChange
 * fires, and every enabled action bound to the control is started, performed or canceled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array ?? new TValue[0]; }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public TValue[] ToArray() => (TValue[])(array ?? new TValue[0]).Clone();
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputEventPtr
    {
        internal InputEventPtr(bool valid) { this.valid = valid; }
        public bool valid { get; }
    }

    public static class InputState
    {
        public static event Action<InputDevice, InputEventPtr> onChange;
        internal static void RaiseChange(InputDevice device) => onChange?.Invoke(device, new InputEventPtr(true));
    }
}

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        static readonly Dictionary<int, List<InputDevice>> paired = new Dictionary<int, List<InputDevice>>();
        readonly int id;
        InputUser(int id) { this.id = id; }
        public bool valid => id != 0;
        public ReadOnlyArray<InputDevice> pairedDevices => new ReadOnlyArray<InputDevice>(valid && paired.TryGetValue(id, out var list) ? list.ToArray() : null);

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = default)
        {
            if (!user.valid) { user = new InputUser(paired.Count + 1); paired[user.id] = new List<InputDevice>(); }
            if (!paired[user.id].Contains(device)) paired[user.id].Add(device);
            return user;
        }

        public void UnpairDevice(InputDevice device)
        {
            if (valid) paired[id].Remove(device);
        }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }
        public static void Enable() => enabled = true;
        public static void Disable() => enabled = false;
    }

    /// <summary>No touchscreen sends touches here, so none is ever active.</summary>
    public struct Touch
    {
        /// <summary>
        /// This returns an empty array even when EnhancedTouchSupport is not enabled. The package
        /// throws InvalidOperationException in that case.
        /// </summary>
        public static ReadOnlyArray<Touch> activeTouches => new ReadOnlyArray<Touch>(new Touch[0]);
        public int touchId { get; }
        public Vector2 screenPosition { get; }
        public Vector2 startScreenPosition { get; }
        public double startTime { get; }
        public Vector2 delta { get; }
        public TouchPhase phase { get; }
        public bool isTap { get; }
        public bool isInProgress { get; }
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { }
}

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled }
    public enum InputActionType { Value, Button, PassThrough }

    public class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        public string name { get; internal set; }
        public InputControl parent { get; private set; }
        public InputDevice device => this as InputDevice ?? parent?.device;
        public virtual string displayName
        {
            get
            {
                // The name is built from the control's name alone: "leftStick" gives "Left Stick",
                // "a" gives "A" and "digit1" gives "Digit1". The package takes display names from
                // the layout and, for keys, from the current keyboard layout.
                if (name.Length == 1) return name.ToUpperInvariant();
                string spaced = string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
                return char.ToUpperInvariant(spaced[0]) + spaced.Substring(1);
            }
        }
        internal virtual float actuation => 0f;
        internal T Add<T>(string name) where T : InputControl, new()
        {
            T control = new T { name = name, parent = this };
            children.Add(control);
            return control;
        }
        internal InputControl Child(string name) => children.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
        public override string ToString() => name;
    }

    public class ButtonControl : InputControl
    {
        internal float raw;
        internal int pressedFrame = -1;
        public virtual float value => raw;
        internal override float actuation => value;
        public bool isPressed => value >= 0.5f;
        public bool wasPressedThisFrame => isPressed && pressedFrame == Time.frameCount;
        public float ReadValue() => value;
    }

    /// <summary>One direction of a stick or d-pad, pressed once its parent leans that way.</summary>
    public class DirectionControl : ButtonControl
    {
        internal Vector2 direction;
        public override float value => Math.Max(0f, Vector2.Dot(((Vector2Control)parent).value, direction));
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        internal override float actuation => value.magnitude;
        public Vector2 ReadValue() => value;
    }

    public class StickControl : Vector2Control
    {
        public DirectionControl up, down, left, right;
        public StickControl()
        {
            up = Dir("up", Vector2.up); down = Dir("down", Vector2.down);
            left = Dir("left", Vector2.left); right = Dir("right", Vector2.right);
        }
        DirectionControl Dir(string n, Vector2 d) { DirectionControl c = Add<DirectionControl>(n); c.direction = d; return c; }
    }

    public class InputDevice : InputControl
    {
        static int nextId = 1;
        public int deviceId { get; } = nextId++;
        public bool added { get; internal set; }
        internal virtual void MakeCurrent() { }
        internal virtual void OnRemoved() { }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }
        public Keyboard()
        {
            foreach (string key in "abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString())
                .Concat(new[] { "space", "enter", "escape", "tab", "backspace", "upArrow", "downArrow", "leftArrow", "rightArrow", "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt" })
                .Concat(Enumerable.Range(0, 10).Select(i => "digit" + i)))
                Add<ButtonControl>(key);
        }
        /// <summary>
        /// An unknown key name gives null here, where the package's string indexer throws
        /// KeyNotFoundException. Only the keys added above exist, fewer than the package's
        /// keyboard, which also has function, number-pad and punctuation keys.
        /// </summary>
        public ButtonControl this[string key] => (ButtonControl)Child(key);
        internal override void MakeCurrent() => current = this;
        internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position, delta;
        public Pointer() { position = Add<Vector2Control>("position"); delta = Add<Vector2Control>("delta"); }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; private set; }
        public ButtonControl leftButton, rightButton, middleButton;
        public Mouse() { leftButton = Add<ButtonControl>("leftButton"); rightButton = Add<ButtonControl>("rightButton"); middleButton = Add<ButtonControl>("middleButton"); }
        internal override void MakeCurrent() => current = this;
        internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Pen : Pointer
    {
        public static Pen current { get; private set; }
        public ButtonControl tip;
        public Pen() { tip = Add<ButtonControl>("tip"); }
        internal override void MakeCurrent() => current = this;
        internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Touchscreen : Pointer
    {
        public static Touchscreen current { get; private set; }
        internal override void MakeCurrent() => current = this;
        internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Gamepad : InputDevice
    {
        static readonly List<Gamepad> gamepads = new List<Gamepad>();
        public static Gamepad current { get; private set; }
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(gamepads.ToArray());
        public StickControl leftStick, rightStick, dpad;
        public ButtonControl leftShoulder, rightShoulder, leftTrigger, rightTrigger, leftStickButton, rightStickButton,
            startButton, selectButton, buttonNorth, buttonSouth, buttonWest, buttonEast;
        public Gamepad()
        {
            leftStick = Add<StickControl>("leftStick"); rightStick = Add<StickControl>("rightStick"); dpad = Add<StickControl>("dpad");
            leftShoulder = Add<ButtonControl>("leftShoulder"); rightShoulder = Add<ButtonControl>("rightShoulder");
            leftTrigger = Add<ButtonControl>("leftTrigger"); rightTrigger = Add<ButtonControl>("rightTrigger");
            leftStickButton = Add<ButtonControl>("leftStickButton"); rightStickButton = Add<ButtonControl>("rightStickButton");
            startButton = Add<ButtonControl>("start"); selectButton = Add<ButtonControl>("select");
            buttonNorth = Add<ButtonControl>("buttonNorth"); buttonSouth = Add<ButtonControl>("buttonSouth");
            buttonWest = Add<ButtonControl>("buttonWest"); buttonEast = Add<ButtonControl>("buttonEast");
        }
        internal override void MakeCurrent() { current = this; if (!gamepads.Contains(this)) gamepads.Add(this); }
        /// <summary>
        /// Removing the current gamepad here makes the last remaining one in all current. The
        /// package sets Gamepad.current to null instead.
        /// </summary>
        internal override void OnRemoved() { gamepads.Remove(this); if (current == this) current = gamepads.LastOrDefault(); }
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> added = new List<InputDevice>();
        static readonly List<(InputControl control, Action apply)> queue = new List<(InputControl, Action)>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(added.ToArray());
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static T AddDevice<T>(string name = null) where T : InputDevice, new()
        {
            T device = new T { name = name ?? typeof(T).Name, added = true };
            added.Add(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!added.Remove(device)) return;
            device.added = false;
            device.OnRemoved();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        // ---- host side: state changes, applied at the next frame's input update ----

        public static void Press(ButtonControl control) => Set(control, 1f);
        public static void Release(ButtonControl control) => Set(control, 0f);
        public static void Set(ButtonControl control, float value) => queue.Add((control, () =>
        {
            bool was = control.isPressed;
            control.raw = value;
            if (!was && control.isPressed) control.pressedFrame = Time.frameCount;
        }));
        public static void Set(Vector2Control control, Vector2 value) => queue.Add((control, () => control.value = value));

        internal static void Update()
        {
            var changes = queue.ToArray();
            queue.Clear();
            foreach (var (control, apply) in changes)
            {
                apply();
                control.device.MakeCurrent();
                InputState.RaiseChange(control.device);
                foreach (InputAction action in enabledActions.ToArray()) action.Evaluate();
            }
        }

        internal static void Reset()
        {
            foreach (InputDevice device in added.ToArray()) RemoveDevice(device);
            queue.Clear();
            enabledActions.Clear();
            onDeviceChange = null;
        }
    }

    public static class InputControlPath
    {
        /// <summary>Paths such as "&lt;Gamepad&gt;/leftStick/up": a layout that the device is or derives from, then control names.</summary>
        public static InputControl TryFindControl(InputControl control, string path)
        {
            // Only the "<layout>/child" form is read. A path with a usage in braces, a wildcard,
            // or a device name in place of a layout gives null here, although the package resolves
            // such paths.
            if (control == null || string.IsNullOrEmpty(path) || !path.StartsWith("<")) return null;
            int close = path.IndexOf('>');
            if (close < 0) return null;
            string layout = path.Substring(1, close - 1);
            bool matches = false;
            for (Type t = control.GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
                matches |= string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase);
            if (!matches) return null;
            foreach (string part in path.Substring(close + 1).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                control = control.Child(part);
                if (control == null) return null;
            }
            return control;
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>As a mask: fields left null match anything; groups match when they share a group.</summary>
        public bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (groups == null) return true;
            if (binding.groups == null) return false;
            string[] bindingGroups = binding.groups.Split(';');
            return groups.Split(';').Any(g => bindingGroups.Contains(g, StringComparer.OrdinalIgnoreCase));
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        bool inProgress;
        int performedFrame = -1;
        object lastValue;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());
        public bool enabled { get; private set; }
        public bool triggered => performedFrame == Time.frameCount;
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable() { if (!enabled) { enabled = true; InputSystem.enabledActions.Add(this); } }
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputSystem.enabledActions.Remove(this);
            if (inProgress) { inProgress = false; canceled?.Invoke(new CallbackContext { action = this }); }
        }

        // ---- host side: bindings ----

        public InputAction AddBinding(string path, string groups = null)
        {
            bindingList.Add(new InputBinding { path = path, groups = groups });
            return this;
        }

        public InputAction AddCompositeBinding(string composite, params (string part, string path, string groups)[] parts)
        {
            bindingList.Add(new InputBinding { path = composite, isComposite = true });
            foreach (var p in parts) bindingList.Add(new InputBinding { name = p.part, path = p.path, groups = p.groups, isPartOfComposite = true });
            return this;
        }

        IEnumerable<(InputBinding binding, InputControl control)> Resolve()
        {
            foreach (InputBinding b in bindingList)
            {
                if (b.isComposite) continue;
                foreach (InputDevice d in InputSystem.devices)
                {
                    InputControl c = InputControlPath.TryFindControl(d, b.path);
                    if (c != null) yield return (b, c);
                }
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 composite = Vector2.zero, strongest = Vector2.zero;
            float strongestFloat = 0f;
            foreach (var (binding, control) in Resolve())
            {
                if (binding.isPartOfComposite)
                {
                    float v = control.actuation;
                    switch (binding.name?.ToLowerInvariant())
                    {
                        case "up": composite.y += v; break;
                        case "down": composite.y -= v; break;
                        case "left": composite.x -= v; break;
                        case "right": composite.x += v; break;
                    }
                }
                else if (control is Vector2Control v2 && v2.value.magnitude > strongest.magnitude) strongest = v2.value;
                else if (control.actuation > strongestFloat) strongestFloat = control.actuation;
            }
            // Composite parts are summed without normalizing: up 1 and right 1 give (1, 1), length
            // about 1.41. The package's 2D vector composite normalizes this by default to about
            // (0.71, 0.71).
            if (composite.magnitude > strongest.magnitude) strongest = composite;
            // This reads the controls even while the action is disabled, and a type other than
            // Vector2 or float gives default. The package returns default for a disabled action
            // and throws when the type does not match the control.
            object result = typeof(TValue) == typeof(Vector2) ? (object)strongest : typeof(TValue) == typeof(float) ? Math.Max(strongestFloat, strongest.magnitude) : default(TValue);
            return (TValue)result;
        }

        internal void Evaluate()
        {
            float actuation = 0f;
            foreach (var (_, control) in Resolve()) actuation = Math.Max(actuation, control.actuation);
            // A Button action here fires started and performed together once actuation reaches
            // 0.5. The package fires started at any actuation and performed only when the press
            // point is reached.
            bool actuated = type == InputActionType.Button ? actuation >= 0.5f : actuation > 0f;
            object value = type == InputActionType.Button ? null : (object)ReadValue<Vector2>();
            CallbackContext context = new CallbackContext { action = this };
            if (actuated && !inProgress)
            {
                inProgress = true;
                started?.Invoke(context);
                performedFrame = Time.frameCount;
                lastValue = value;
                performed?.Invoke(context);
            }
            else if (actuated && value != null && !value.Equals(lastValue))
            {
                performedFrame = Time.frameCount;
                lastValue = value;
                performed?.Invoke(context);
            }
            else if (!actuated && inProgress)
            {
                inProgress = false;
                canceled?.Invoke(context);
            }
        }
    }

    public class InputActionMap : IEnumerable<InputAction>
    {
        readonly List<InputAction> actions = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public string name { get; }
        /// <summary>True while any of its actions is enabled.</summary>
        public bool enabled => actions.Any(a => a.enabled);
        public InputAction FindAction(string actionName) => actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding) { actionMap = this };
            actions.Add(action);
            return action;
        }
        public IEnumerator<InputAction> GetEnumerator() => actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        /// <summary>"Map/Action" or an action name; an unknown name throws, as the package does.</summary>
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        /// <summary>
        /// Actions are found by name only, since this stub has no action IDs. A GUID finds nothing
        /// here, where the package also matches an action's ID.
        /// </summary>
        public InputAction FindAction(string actionNameOrId)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                return maps.FirstOrDefault(m => string.Equals(m.name, actionNameOrId.Substring(0, slash), StringComparison.OrdinalIgnoreCase))?.FindAction(actionNameOrId.Substring(slash + 1));
            return maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    /// <summary>On enable it pairs every added device with its user, as a single player does.</summary>
    public class PlayerInput : Behaviour
    {
        public InputActionAsset actions;
        public string currentControlScheme { get; private set; }
        public InputUser user { get; private set; }
        public ReadOnlyArray<InputDevice> devices => user.pairedDevices;

        void OnEnable()
        {
            foreach (InputDevice device in InputSystem.devices) user = InputUser.PerformPairingWithDevice(device, user);
        }

        /// <summary>
        /// Only the scheme name is stored and true is always returned; the devices argument is
        /// ignored. The package checks the scheme and the devices, re-pairs the user with those
        /// devices, and returns false when they don't fit.
        /// </summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            currentControlScheme = controlScheme;
            return true;
        }
    }
}
