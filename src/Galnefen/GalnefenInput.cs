/*
 * Turns Unity Input System actions into per-frame press, hold, auto-repeat and release states,
 * maps them onto named navigation schemes for confirm, cancel and four-way movement, and derives
 * clicks, drags and flicks from mouse, pen and touch pointers. The first instance to run Awake
 * registers itself as the singleton and owns a table of ActionWatcher objects keyed by
 * InputAction. Action callbacks queue states into each watcher, and Update advances every watcher
 * by at most one queued state before the touch processor reads the drag action's state. Disable
 * requests are counted, so nested callers such as WaitForAnyInput can switch the watched actions
 * off and back on. Device add and remove events pair devices with the PlayerInput user, and
 * changes of primary input pick a control scheme from the current gamepad's type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

namespace Galnefen {
    /// <summary>
    /// Persistent singleton component that expects a PlayerInput on the same GameObject, since
    /// every action lookup goes through playerInput.actions.
    /// </summary>
    public class GalnefenInput : AssetManagement.AddressableMonoBehaviour {
        /// <summary>
        /// Names the actions that make up one navigation layout; each string is an action name
        /// looked up in playerInput.actions. With Axis navigation only navigateAxis is read, and
        /// the sign of its Vector2 picks left, right, up or down. With Buttons the four directional
        /// fields are read instead, and an empty name means that direction never reports pressed.
        /// </summary>
        [Serializable]
        public struct NavigationScheme {
            public string name;
            public string confirm;
            public string cancel;
            public NavigationType navigationType;

            [ShowIfEnum( "navigationType", "Axis" )]
            public string navigateAxis;
            [ShowIfEnum( "navigationType", "Buttons" )]
            public string navigateLeft;
            [ShowIfEnum( "navigationType", "Buttons" )]
            public string navigateRight;
            [ShowIfEnum( "navigationType", "Buttons" )]
            public string navigateUp;
            [ShowIfEnum( "navigationType", "Buttons" )]
            public string navigateDown;

            public enum NavigationType {
                Axis,
                Buttons,
            }

            public bool isAxisNavigation {
                get {
                    return navigationType == NavigationType.Axis;
                }
            }

            public bool isButtonNavigation {
                get {
                    return navigationType == NavigationType.Buttons;
                } 
            }
        }

        /// <summary>
        /// Set by the first Awake; any later instance destroys its own GameObject.
        /// </summary>
        public static GalnefenInput I;

        [Header( "Debug" )]
        public bool logDebug = true;
        /// <summary>
        /// When true, IsActionTriggered, GetActionVector and GetActionFloat log a warning if the
        /// action's map is disabled, but they still return the value.
        /// </summary>
        public bool warnAboutDisabledMaps = true;

        [Header( "Schemes" )]
        public string defaultSchemeName = "Standard";
        public string switchSchemeName = "NintendoSwitch";

        /// <summary>
        /// All navigation schemes in the project.
        /// </summary>
        public NavigationScheme[] navigationSchemes;

        /// <summary>
        /// Is input currently disabled for any reason?
        /// </summary>
        public bool isDisabled {
            get {
                return disableRequests > 0;
            }
        }
        /// <summary>
        /// Count of outstanding AddDisableRequest calls. RemoveDisableRequest clamps it at zero, so
        /// surplus removes cannot drive it negative and a later add still disables input.
        /// </summary>
        private int disableRequests;

        /// <summary>
        /// Maps action names to InputAction objects so repeated string lookups skip the asset
        /// search; the shown code only adds entries.
        /// </summary>
        private Dictionary<string, InputAction> actionCache = new Dictionary<string, InputAction>();

        /// <summary>
        /// Taken from this GameObject in Awake and null before then.
        /// </summary>
        public PlayerInput playerInput { get; private set; }

        /// <summary>
        /// One ActionWatcher per processed action. StartActionProcessor creates the table and
        /// StopActionProcessor sets it to null; the Is... queries index it directly.
        /// </summary>
        private Dictionary<InputAction,ActionWatcher> watchers;

        /// <summary>
        /// onFlick is raised from UpdateTrackers when a drag ends fast enough; onClick and
        /// onRightClick are raised from UpdateTouchProcessor with the last known pointer position.
        /// </summary>
        public Action<Flick> onFlick;
        public Action<Vector2> onClick;
        public Action<Vector2> onRightClick;

        /// <summary>
        /// The default repeat delay to use in action processing.
        /// </summary>
        [Header( "Repeat Processing" )]
        public float defaultRepeatDelay = 0.35f;

        /// <summary>
        /// The defaut repeat rate to use in action processing.
        /// </summary>
        public float defaultRepeatRate = 10.0f;


        /// <summary>
        /// Names of the actions the pointer code reads. The drag action gets a watcher like a
        /// navigation action, while click and right-click are read through InputAction.triggered.
        /// </summary>
        [Header( "Touch Processing" )]
        public string clickAction         = "Click";
        public string rightClickAction    = "RightClick";
        public string dragAction          = "Drag";
        public string pointAction         = "Point";

        /// <summary>
        /// Time and position recorded on the frame the drag action goes down with a mouse or pen.
        /// GetPointerData(Pointer) uses them to emulate a touch's start time and start position.
        /// lastKnownPointerPosition keeps the last seen position so click callbacks still get a
        /// position on frames with no pointer.
        /// </summary>
        private double       pointerStartTime;
        private Vector2      pointerStartDragPosition;
        private Vector2      lastKnownPointerPosition;
        /// <summary>
        /// Backing list reused by allPointers; its contents are replaced on every read of that
        /// property.
        /// </summary>
        private List<GenericPointer> _allPointers = new List<GenericPointer>();
        
        /// <summary>
        /// Common shape for touch, mouse and pen input, so the flick and click code treats them
        /// alike. Mouse and pen pointers use id -1; touches use their touch id.
        /// </summary>
        public struct GenericPointer {
            public int id;
            public Vector2 screenPosition;
            public Vector2 startScreenPosition;
            public Vector2 delta;
            public bool isFirstFrame { get { return phase == TouchPhase.Began; } }
            public bool isLastFrame { get { return phase == TouchPhase.Ended; } }
            public bool isClick;
            public bool isRightClick;
            public bool isDragging;
            public double lifetime;
            public TouchPhase phase;
            /// <summary>
            /// Compares exact float positions, so any sub-pixel motion counts as moved.
            /// </summary>
            public bool hasMoved { get { return screenPosition != startScreenPosition; } }
        }

        /// <summary>
        /// Flick state for one pointer, kept across frames in trackers. dragDir is the first
        /// non-zero movement direction of the current stroke, and startFlickPosition and
        /// startFlickTime mark where and when that stroke began. Both are reset when the pointer
        /// reverses.
        /// </summary>
        private class PointerTracker {
            public int id;
            /// <summary>
            /// Cleared at the start of each UpdateTrackers pass and set again for every pointer
            /// that is still dragging; trackers left false are dropped at the end of the pass.
            /// </summary>
            public bool touchedThisFrame;
            public double startFlickTime;
            public Vector2 dragDir = Vector2.zero;
            public Vector2 startFlickPosition = Vector2.zero;
        }

        /// <summary>
        /// True while the drag watcher is in Down, On or Repeat, so it follows the watcher's state
        /// queue and not the raw device.
        /// </summary>
        public bool isDragging {
            get {
                return IsActionOn( dragAction );
            }
        }

        /// <summary>
        /// Evaluates currentPointer, so a pointer that began over a UI canvas counts as absent.
        /// </summary>
        public bool hasActivePointer {
            get {
                return currentPointer != null;
            }
        }

        /// <summary>
        /// Both flags are cleared and set again on every UpdateTouchProcessor call.
        /// </summary>
        public bool didClick { get; private set; }
        public bool didRightClick { get; private set; }
        
        /// <summary>
        /// Picks one pointer in priority order: mouse, then pen, then the first active touch. The
        /// first two checks follow PlatformState's primary input. Null comes back when no source
        /// applies or when the chosen pointer began over a UI canvas.
        /// </summary>
        public GenericPointer? currentPointer {
            get {
                if (PlatformState.isUsingMouse) {
                    return GetPointerData( Mouse.current );
                } else if (PlatformState.isUsingPen) {
                    return GetPointerData( Pen.current );
                } else if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0) {
                    return GetPointerData( UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0] );
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Unlike currentPointer, this appends every active touch after the mouse or pen entry, so
        /// several pointers can appear at once. The same list object is returned each time and is
        /// cleared on the next read, so callers should not hold it across reads.
        /// </summary>
        public List<GenericPointer> allPointers {
            get {
                _allPointers.Clear();
                if (PlatformState.isUsingMouse) {
                    GenericPointer? cp = GetPointerData( Mouse.current );
                    if (cp != null) {
                        _allPointers.Add( cp.Value );
                    }
                } else if (PlatformState.isUsingPen) {
                    GenericPointer? cp = GetPointerData( Pen.current );
                    if (cp != null) {
                        _allPointers.Add( cp.Value );
                    }
                }
                for (int i = 0; i < UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count; i++) {
                    UnityEngine.InputSystem.EnhancedTouch.Touch touch = UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[i];
                    GenericPointer? cp = GetPointerData( touch );
                    if (cp != null) {
                        _allPointers.Add( cp.Value );
                    }
                }
                return _allPointers;
            }
        }

        /// <summary>
        /// Keyed by GenericPointer.id, so mouse and pen share the -1 entry. removeTrackers gathers
        /// trackers to drop after the enumeration ends, because removing from a Dictionary while
        /// enumerating its Values throws.
        /// </summary>
        private readonly Dictionary<int, PointerTracker> trackers = new Dictionary<int, PointerTracker>();
        private List<PointerTracker> removeTrackers = new List<PointerTracker>();

        /// <summary>
        /// Enables EnhancedTouch so Touch.activeTouches is filled, and adds a watch request on the
        /// drag action so isDragging and the emulated pointer phase have a watcher to read.
        /// </summary>
        public void StartTouchProcessor() {
            EnhancedTouchSupport.Enable();
            
            this.StartProcessingAction( GetAction(dragAction) );
        }

        /// <summary>
        /// Drops the watch request added in StartTouchProcessor; the drag watcher is destroyed once
        /// no other request for it remains.
        /// </summary>
        public void StopTouchProcessor() {
            EnhancedTouchSupport.Disable();

            this.StopProcessingAction( GetAction(dragAction) );
        }

        /// <summary>
        /// Runs after UpdateActionProcessor each frame, so the drag watcher's state for this frame
        /// is already set when IsActionDown is read. The mouse or pen start data is stored only on
        /// the Down frame and then held for the rest of the drag.
        /// </summary>
        public void UpdateTouchProcessor() {
            
            if (PlatformState.isUsingMouse && IsActionDown( dragAction )) {
                pointerStartTime = Time.realtimeSinceStartup;
                pointerStartDragPosition = Mouse.current.position.ReadValue();
            } else if (PlatformState.isUsingPen && IsActionDown( dragAction )) {
                pointerStartTime = Time.realtimeSinceStartup;
                pointerStartDragPosition = Pen.current.position.ReadValue();
            }
            // Read once into a local so the position, the trackers and the click check all work
            // from the same pointer this frame.
            GenericPointer? currentPointer =this.currentPointer;
            
            if (currentPointer != null) {
                lastKnownPointerPosition = currentPointer.Value.screenPosition;
            }
            
            // Trackers run before the click flags are reset, so a flick callback fires before any
            // click callback in the same frame.
            UpdateTrackers();

            // Cleared every frame, so each flag stays true only for the frame in which its action
            // triggered.
            didClick = false;
            didRightClick = false;
            // With touch or pen as the primary input clicks always count. For any other input,
            // including the mouse, they count only while currentPointer is non-null, which
            // excludes presses that began over a UI canvas.
            if (PlatformState.isUsingTouch || PlatformState.isUsingPen || currentPointer != null) {
                if (GetAction( clickAction ).triggered) {
                    didClick = true;
                    onClick?.Invoke( lastKnownPointerPosition );
                }
                if (GetAction( rightClickAction ).triggered) {
                    didRightClick = true;
                    onRightClick?.Invoke( lastKnownPointerPosition );
                }
            }
        }

        /// <summary>
        /// One pass of flick detection. A dragging pointer gets a tracker on the first frame it is
        /// seen. On later frames dragDir is set from the first non-zero delta, and a delta pointing
        /// against it restarts the stroke. On the Ended phase the stroke from startFlickPosition to
        /// the release point is tested and, if it passes, sent to onFlick.
        /// </summary>
        private void UpdateTrackers() {
            foreach (PointerTracker tracker in trackers.Values) {
                tracker.touchedThisFrame = false;
            }

            foreach (GenericPointer touch in this.allPointers) {
                // Only dragging pointers are tracked, so a hovering mouse never creates a tracker.
                if (touch.isDragging) {
                    // A pointer first seen on its Ended frame only creates a tracker here; that
                    // tracker is dropped in the next pass without a flick test.
                    if (!trackers.ContainsKey( touch.id )) {
                        PointerTracker t = new PointerTracker();
                        t.id = touch.id;
                        // A new tracker starts from the pointer's start position, not its current
                        // one, so movement before tracking began still counts toward the flick.
                        t.startFlickPosition = touch.startScreenPosition;
                        t.startFlickTime = Time.realtimeSinceStartup;
                        t.touchedThisFrame = true;
                        trackers[touch.id] = t;
                    } else {
                        PointerTracker t = trackers[touch.id];
                        t.touchedThisFrame = true;
                        // Example: deltas (3,0) then (2,1) keep dragDir at (1,0). A later delta of
                        // (-1,0) gives a dot product of -1, so the stroke restarts from the
                        // position and time of that reversal.
                        if (t.dragDir == Vector2.zero && touch.delta != Vector2.zero) {
                            t.dragDir = touch.delta.normalized;
                        } else if (t.dragDir != Vector2.zero && Vector2.Dot( touch.delta, t.dragDir ) < 0) {
                            t.dragDir = Vector2.zero;
                            t.startFlickPosition = touch.screenPosition;
                            t.startFlickTime = Time.realtimeSinceStartup;
                        }

                        if (touch.phase == TouchPhase.Ended) {
                            removeTrackers.Add( t );

                            if (DoesPassFlickThreshold( touch, t )) {
                                Vector2 dir = touch.screenPosition - t.startFlickPosition;
                                Flick f = new Flick();
                                f.normalizedDir = dir.normalized;
                                f.magnitude = dir.magnitude;
                                f.startPosition = t.startFlickPosition;
                                onFlick?.Invoke( f );
                            }
                        }
                    }
                }
            }
            // Trackers whose pointer stopped dragging or vanished without an Ended phase are
            // dropped without a flick.
            foreach (PointerTracker t in trackers.Values) {
                if (!t.touchedThisFrame) {
                    removeTrackers.Add( t );
                }
            }
            foreach (PointerTracker t in removeTrackers) {
                trackers.Remove( t.id );
            }
            removeTrackers.Clear();
        }

        /// <summary>
        /// Works in screen-normalised units: the stroke length is divided by the larger screen
        /// side, and speed is that length per second since startFlickTime. The required speed grows
        /// with distance, as 1.739 × distance + 0.1. Example on a 1920×1080 screen: a 192-pixel
        /// stroke gives distance 0.1 and threshold 0.2739. Released after 0.25 s the speed is 0.4,
        /// which passes; after 0.5 s it is 0.2, which fails.
        /// </summary>
        private bool DoesPassFlickThreshold( GenericPointer pointer, PointerTracker tracker ) {
            // Equal positions mean there is no stroke to measure, so the test fails before any
            // division.
            if (pointer.screenPosition == tracker.startFlickPosition) return false;

            float scale = Mathf.Max( Screen.width, Screen.height );
            double delta = Time.realtimeSinceStartup - tracker.startFlickTime;
            Vector2 dir = (pointer.screenPosition - tracker.startFlickPosition) / scale;
            float distance = dir.magnitude;
            float flick = distance / (float)delta;

            const float FLICK_DISTANCE_THRESH = 0.02f; // 2% of screen
            const float FLICK_SPEED_FACTOR = 1.739f;
            const float FLICK_SPEED_CONSTANT = 0.1f;

            float threshold = FLICK_SPEED_FACTOR * distance + FLICK_SPEED_CONSTANT;
            return distance >= FLICK_DISTANCE_THRESH && flick >= threshold;
        }

        /// <summary>
        /// The canvas test uses the start position, so a touch that began over UI is excluded for
        /// its whole life. isDragging stays true on the Ended frame so UpdateTrackers still sees
        /// the release and can fire a flick.
        /// </summary>
        private GenericPointer? GetPointerData( UnityEngine.InputSystem.EnhancedTouch.Touch touch ) {
            if (IsOverlappingCanvas( touch.startScreenPosition )) return null;
            GenericPointer pointer = new GenericPointer {
                id = touch.touchId,
                screenPosition = touch.screenPosition,
                startScreenPosition = touch.startScreenPosition,
                lifetime = Time.realtimeSinceStartup - touch.startTime,
                delta = touch.delta,
                phase = touch.phase,
                isClick = touch.isTap,
                isRightClick = false,
                isDragging = touch.isInProgress || touch.phase == TouchPhase.Ended,
            };
            return pointer;
        }

        /// <summary>
        /// Builds a touch-like record for a mouse or pen, which have no touch phases. The phase
        /// comes from the drag action's watcher, and the start time and position come from the
        /// values UpdateTouchProcessor stored on the drag's Down frame.
        /// </summary>
        private GenericPointer? GetPointerData( Pointer pointer ) {
            GenericPointer p = new GenericPointer();
            { // Pointer: (Mouse, Pen)
                // Mouse and pen pointers share id -1, so they also share one flick tracker.
                p.id = -1;
                p.screenPosition = pointer.position.ReadValue();
                p.delta = pointer.delta.ReadValue();

                // Emulate the phase:
                if (IsActionDown( dragAction )) {
                    // The checks run in order: a Down or Up frame takes priority over motion, a
                    // zero delta reads as Stationary even mid-drag, and only a moving pointer is
                    // split into None when not dragging or Moved when dragging.
                    p.phase = TouchPhase.Began;
                }else if (IsActionUp( dragAction )) {
                    p.phase = TouchPhase.Ended;
                } else if (p.delta == Vector2.zero) {
                    p.phase = TouchPhase.Stationary;
                } else if (!this.isDragging) {
                    p.phase = TouchPhase.None;
                } else {
                    p.phase = TouchPhase.Moved;
                }

                // Kept true on the release frame, after the drag watcher has left its held states,
                // so the flick test still sees the release.
                p.isDragging = isDragging || p.phase == TouchPhase.Ended;

                // Emulate the time:
                if (p.isDragging) {
                    // Example: a drag pressed at 10.0 s and read at 10.4 s has lifetime 0.4 and
                    // starts at the press position.
                    p.lifetime = Time.realtimeSinceStartup - pointerStartTime;
                    p.startScreenPosition = pointerStartDragPosition;
                } else {
                    p.lifetime = 0;
                    p.startScreenPosition = p.screenPosition;
                }

                // Uses triggered directly, so isClick is true only in the frame the click action
                // fired.
                p.isClick = GetAction(clickAction).triggered;
                p.isRightClick = GetAction(rightClickAction).triggered;
            }
            // Tested after emulation, so a drag is judged by where it began while a non-dragging
            // pointer is judged by its current position.
            if (IsOverlappingCanvas( p.startScreenPosition )) return null;
            return p;
        }

        /// <summary>
        /// Returns the pointer's position in screen space. Useful for binding clicking to UI elements.
        /// </summary>
        public static Vector3 ScreenPos( Vector3 pos, Camera cam = null ) {
            // Falls back to Camera.main when no camera is passed; WorldPos and WorldScale use the
            // same fallback.
            if (cam == null) {
                cam = Camera.main;
            }
            // Converts a world position to screen pixels; z holds the depth in front of the
            // camera.
            return cam.WorldToScreenPoint( pos );
        }

        /// <summary>
        /// Returns the pointer's position in world space. Useful for moving any objects in world space.
        /// Not possible to have 100% accurate calculation, because the viewport is 2D, but the space is 3D, so we need to estimate
        /// the volume that the pointer intersects. We do this by checking 1 unit away perpendicular to the camera.
        /// </summary>
        public static Vector3 WorldPos( Vector3 pos, Camera cam = null ) {
            if (cam == null) {
                cam = Camera.main;
            }
            // Adding Vector3.forward sets the depth to pos.z + 1, so a screen position with z = 0
            // is projected one unit in front of the camera.
            return cam.ScreenToWorldPoint( pos + Vector3.forward );
        }

        /// <summary>
        /// Returns the size of 1 unit in world space at a screen pos.
        /// Necessary, because the 2D space on the screen doesn't necessarily have 1:1 relationship with the 3D world.
        /// </summary>
        public static Vector3 WorldScale( Vector3 pos, Camera cam = null ) {
            if (cam == null) {
                cam = Camera.main;
            }
            // Subtracts the world point of the screen origin at depth 1. For a pos with z = 0 the
            // result is the world offset that pos spans at that depth; for example, (100, 0, 0)
            // gives the world width of 100 pixels one unit out.
            return WorldPos( pos, cam ) - cam.ScreenToWorldPoint( Vector3.forward );
        }

        /// <summary>
        /// Returns the pointer's position in world space. Useful for moving any objects in world space.
        /// This corrects for the position of a plane, so you get the exact position on that plane.
        /// </summary>
        public static Vector3 WorldPos( Vector3 pos, Vector3 planeNormal, Vector3 planeOrigin, Camera cam = null ) {
            if (cam == null) {
                cam = Camera.main;
            }
            // Casts a ray through the screen point and returns the point at the distance reported
            // by the plane test.
            Ray ray = cam.ScreenPointToRay( pos );
            Plane plane = new Plane( planeNormal, planeOrigin );
            plane.Raycast( ray, out var dist );
            return ray.GetPoint( dist );
        }

        /// <summary>
        /// Returns if the screen position overlaps the UI.
        /// </summary>
        public static bool IsOverlappingCanvas( Vector3 pos ) {
            // Pointer code drops a pointer whenever this returns true for its start position.
            return GalnefenCanvas.RaycastScreenPos( pos );
        }

        /// <summary>
        /// Returns if the provided position is still on the screen.
        /// </summary>
        public static bool IsOnScreen( Vector3 pos ) {
            // Edges count as on screen: x equal to Screen.width still passes.
            if (pos.x < 0 || pos.y < 0) {
                return false;
            }
            if (pos.x > Screen.width || pos.y > Screen.height) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Keeps a single instance alive across scene loads. A duplicate destroys its GameObject
        /// and returns before any setup. The order of setup matters: playerInput must be set before
        /// StartActionProcessor looks up actions, and the watcher table must exist before
        /// StartTouchProcessor adds the drag watcher.
        /// </summary>
        private void Awake() {
            // Avoid duplicates
            if (GalnefenInput.I != null) {
                Destroy( this.gameObject );
                return;
            } else {
                GalnefenInput.I = this;
                DontDestroyOnLoad( this.gameObject );
            }

            // Setup references
            playerInput = GetComponent<PlayerInput>();

            StartSwitchInput();
            StartActionProcessor();
            StartTouchProcessor();
        }

        /// <summary>
        /// Paired with OnDisable, so a disabled component receives no device or primary-input
        /// events.
        /// </summary>
        private void OnEnable() {
            PlatformState.onChangePrimaryInput += OnChangePrimaryInput;
            InputSystem.onDeviceChange += OnDeviceChange;
        }

        private void OnDisable() {
            PlatformState.onChangePrimaryInput -= OnChangePrimaryInput;
            InputSystem.onDeviceChange -= OnDeviceChange;
        }

        /// <summary>
        /// New devices are paired with the PlayerInput user and removed ones are unpaired, so
        /// playerInput.devices matches what is connected when ChangePrimaryInputSwitch passes it
        /// on.
        /// </summary>
        private void OnDeviceChange( InputDevice device, InputDeviceChange change ) {
            if (change == InputDeviceChange.Added) {
                InputUser.PerformPairingWithDevice( device, this.playerInput.user );
            } else if (change == InputDeviceChange.Removed) {
                this.playerInput.user.UnpairDevice( device );
            }
        }

        /// <summary>
        /// Watchers advance first so the touch processor reads this frame's drag state.
        /// </summary>
        private void Update() {
            UpdateActionProcessor();
            UpdateTouchProcessor();

            UpdateSwitchInput();
        }

        /// <summary>
        /// Touch processing stops first because it releases a watch request on the drag watcher,
        /// which needs the table that StopActionProcessor sets to null. A duplicate that Awake
        /// destroyed set nothing up, so it stops nothing.
        /// </summary>
        private void OnDestroy() {
            if (GalnefenInput.I != this) return;
            StopTouchProcessor();
            StopActionProcessor();
        }

        private void OnChangePrimaryInput() {
            ChangePrimaryInputSwitch();
        }

        /// <summary>
        /// Each request disables every watched action, even if input was already disabled; every
        /// call should be paired with RemoveDisableRequest.
        /// </summary>
        public void AddDisableRequest() {
            disableRequests++;

            SetActionProcessorEnabled( false );
        }

        /// <summary>
        /// Actions come back on only when the last request is removed; for example, two adds
        /// followed by one remove leave input disabled.
        /// </summary>
        public void RemoveDisableRequest() {
            disableRequests = Mathf.Max( disableRequests-1, 0 );

            if (disableRequests == 0) {
                SetActionProcessorEnabled( true );
            }
        }

        // ----- Actions -----

        public InputAction GetAction( string actionName ) {
            // Caches the InputAction by name and calls Enable on every call, so reading an action
            // by name also turns it on.
            InputAction action;
            if (!actionCache.TryGetValue( actionName, out action )) {
                action = playerInput.actions[actionName];
                actionCache.Add( actionName, action );
            }
            action.Enable();
            return action;
        }

        /// <summary>
        /// Returns the referenced action without caching or enabling it.
        /// </summary>
        public InputAction GetAction( InputActionReference actionRef ) {
            return actionRef.action;
        }

        public bool IsActionTriggered( InputActionReference actionRef ) {
            return IsActionTriggered( GetAction( actionRef ) );
        }

        public bool IsActionTriggered(string actionName) {
            return IsActionTriggered( GetAction( actionName ) );
        }

        /// <summary>
        /// Reads the action's own triggered flag, which is set only for the frame the action
        /// performed, and does not go through any watcher.
        /// </summary>
        public bool IsActionTriggered( InputAction action ) {
            if (warnAboutDisabledMaps && !action.actionMap.enabled) {
                Debug.LogWarning( "Checking if action [" + action.name + "] is triggered, but it is a part of map [" + action.actionMap.name + "], which has not been enabled." );
            }

            return action.triggered;
        }

        public Vector2 GetActionVector( InputActionReference actionRef ) {
            return GetActionVector( GetAction( actionRef ) );
        }

        public Vector2 GetActionVector( string actionName ) {
            return GetActionVector( GetAction( actionName ) );
        }

        public Vector2 GetActionVector( InputAction action ) {
            if (warnAboutDisabledMaps && !action.actionMap.enabled) {
                Debug.LogWarning( "Trying to read action [" + action.name + "], but it is a part of map [" + action.actionMap.name + "], which has not been enabled." );
            }

            return action.ReadValue<Vector2>();
        }

        public float GetActionFloat( InputActionReference actionRef ) {
            return GetActionFloat( GetAction( actionRef ) );
        }

        public float GetActionFloat( string actionName ) {
            return GetActionFloat( GetAction( actionName ) );
        }

        public float GetActionFloat( InputAction action ) {
            if (warnAboutDisabledMaps && !action.actionMap.enabled) {
                Debug.LogWarning( "Trying to read action [" + action.name + "], but it is a part of map [" + action.actionMap.name + "], which has not been enabled." );
            }

            return action.ReadValue<float>();
        }

        /// <summary>
        /// Linear search by exact name. When nothing matches it logs an error and returns a default
        /// scheme whose names are all null and whose navigationType is Axis, the enum's first
        /// value.
        /// </summary>
        public NavigationScheme GetNavigation( string schemeName = "Default" ) {
            for (int i = 0; i < navigationSchemes.Length; i++) {
                if (navigationSchemes[i].name == schemeName) {
                    return navigationSchemes[i];
                }
            }
            Debug.LogError( "GalnefenInput: No Navigation Scheme named '" + schemeName + "'" );
            return new NavigationScheme();
        }

        /// <summary>
        /// True on the Down frame of confirm or of any direction; cancel is not included. Each
        /// check repeats the scheme lookup and passes ignoreDisabled through.
        /// </summary>
        public bool IsIntentButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            return IsConfirmButtonDown( schemeName, playerIndex, ignoreDisabled ) ||
                   IsLeftButtonDown( schemeName, playerIndex, ignoreDisabled ) ||
                   IsRightButtonDown( schemeName, playerIndex, ignoreDisabled ) ||
                   IsUpButtonDown( schemeName, playerIndex, ignoreDisabled ) ||
                   IsDownButtonDown( schemeName, playerIndex, ignoreDisabled );
        }

        /// <summary>
        /// Down is the watcher's single Down state, so a held button reports true once per press,
        /// not every frame.
        /// </summary>
        public bool IsConfirmButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            return !string.IsNullOrEmpty( nav.confirm ) && IsActionDown( nav.confirm );
        }

        public bool IsCancelButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            return !string.IsNullOrEmpty( nav.cancel ) && IsActionDown( nav.cancel );
        }

        /// <summary>
        /// With axis navigation the press is the axis watcher's Down frame, and the direction comes
        /// from the axis value on that frame. Each check looks at the sign of one component, so a
        /// stick reading (-0.8, 0.3) counts as both left and up.
        /// </summary>
        public bool IsLeftButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionDown( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).x < 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateLeft) && IsActionDown( nav.navigateLeft );
            }
        }

        public bool IsRightButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionDown( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).x > 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateRight) && IsActionDown( nav.navigateRight );
            }
        }

        public bool IsUpButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionDown( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).y > 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateUp) && IsActionDown( nav.navigateUp );
            }
        }

        public bool IsDownButtonDown( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionDown( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).y < 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateDown) && IsActionDown( nav.navigateDown );
            }
        }

        /// <summary>
        /// Repeating includes the Down frame, so a held direction reports true once on press and
        /// then on each queued Repeat, first after the delay and then at the repeat rate.
        /// </summary>
        public bool IsLeftButtonRepeating( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionRepeating( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).x < 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateLeft) && IsActionRepeating( nav.navigateLeft );
            }
        }

        public bool IsRightButtonRepeating( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionRepeating( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).x > 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateRight) && IsActionRepeating( nav.navigateRight );
            }
        }

        public bool IsUpButtonRepeating( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionRepeating( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).y > 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateUp) && IsActionRepeating( nav.navigateUp );
            }
        }

        public bool IsDownButtonRepeating( string schemeName="Default", int playerIndex=0, bool ignoreDisabled=false ) {
            if (isDisabled && !ignoreDisabled) return false;
            NavigationScheme nav = GetNavigation( schemeName );
            if (nav.isAxisNavigation) {
                return IsActionRepeating( nav.navigateAxis ) && GetActionVector( nav.navigateAxis ).y < 0;
            } else {
                return !string.IsNullOrEmpty(nav.navigateDown) && IsActionRepeating( nav.navigateDown );
            }
        }
        
        /// <summary>
        /// Disables input for other callers, then waits until confirm or a direction is pressed or
        /// the optional button raises onConfirm. The press checks pass ignoreDisabled so the wait
        /// still sees input while its own request is active. The lambda sets a captured local and
        /// is unsubscribed after the wait. An exception is passed to AsyncUtils.HandleException,
        /// and the disable request is removed after the try block either way.
        /// </summary>
        public async Task WaitForAnyInput( ToggleButton optionalButton=null ) {
            AddDisableRequest();
            try {
                bool didClickOnButton = false;
                Action onConfirm = () => { didClickOnButton = true; };
                if (optionalButton!=null) {
                    optionalButton.onConfirm += onConfirm;
                }
                await AsyncUtils.WaitUntil( () => IsIntentButtonDown(ignoreDisabled:true) || didClickOnButton );
                if (optionalButton!=null) {
                    optionalButton.onConfirm -= onConfirm;
                }
            } catch ( Exception e ) {
                AsyncUtils.HandleException( e );
            }
            RemoveDisableRequest();
        }

        // ----- Action processor -----

        private void StartActionProcessor() {
            // Builds the watcher table from scratch and adds one watch request for each action a
            // scheme names. An action shared by several schemes gets one watcher with several
            // requests. Per scheme, either the axis action or the four direction actions are
            // watched, and empty names are skipped.
            watchers = new Dictionary<InputAction,ActionWatcher>();
            foreach (var nav in this.navigationSchemes) {
                void StartProcessing( string actionId, string navSchemeName ) {
                    if (!string.IsNullOrEmpty( actionId )) {
                        // Looked up on the asset directly rather than through GetAction, so these
                        // actions are not cached or enabled here.
                        InputAction action = playerInput.actions[actionId];
                        if (action == null) {
                            Debug.LogError( "GalnefenInput: No action named '" + actionId + "' from navigation scheme '" + navSchemeName + "' to process." );
                            return;
                        }
                        this.StartProcessingAction( action );
                    }
                }

                StartProcessing( nav.confirm, nav.name );
                StartProcessing( nav.cancel, nav.name );
                if (nav.isAxisNavigation) {
                    StartProcessing( nav.navigateAxis, nav.name );
                } else {
                    StartProcessing( nav.navigateLeft, nav.name );
                    StartProcessing( nav.navigateRight, nav.name );
                    StartProcessing( nav.navigateUp, nav.name );
                    StartProcessing( nav.navigateDown, nav.name );
                }
            }
        }

        /// <summary>
        /// Unsubscribes each watcher from its action's callbacks before dropping the table. After
        /// that, StopProcessingAction and SetActionProcessorEnabled see null and return.
        /// </summary>
        private void StopActionProcessor() {
            foreach (ActionWatcher watcher in watchers.Values) {
                watcher.Destroy();
            }
            watchers = null;
        }

        /// <summary>
        /// Each watcher moves at most one queued state forward per call, so a state queued by a
        /// callback appears on the first Update after it, or later if other states are still
        /// queued.
        /// </summary>
        private void UpdateActionProcessor() {
            foreach (ActionWatcher watcher in watchers.Values) {
                watcher.Update();
            }
        }

        /// <summary>
        /// Enables or disables the underlying actions; the watchers and their queues are left as
        /// they are.
        /// </summary>
        private void SetActionProcessorEnabled( bool isEnabled ) {
            if (watchers == null) {
                return;
            }

            foreach (ActionWatcher watcher in watchers.Values) {
                if (isEnabled) {
                    watcher.action.Enable();
                } else {
                    watcher.action.Disable();
                }
            }
        }

        public void StartProcessingAction( string actionName, float repeatDelay=-1f, float repeatRate=-1f ) {
            this.StartProcessingAction( GetAction( actionName ), repeatDelay, repeatRate );
        }

        /// <summary>
        /// Passing -1 selects the default delay and rate. These settings apply only when the
        /// watcher is first created; later requests for the same action only add to its request
        /// count and keep the first settings.
        /// </summary>
        public void StartProcessingAction( InputAction action, float repeatDelay=-1f, float repeatRate=-1f ) {
            if (repeatDelay == -1f) {
                repeatDelay = this.defaultRepeatDelay;
            }
            if (repeatRate == -1f) {
                repeatRate = this.defaultRepeatRate;
            }
            if (!watchers.ContainsKey( action )) {
                watchers[action] = new ActionWatcher( action, repeatDelay, repeatRate );
            }
            watchers[action].watchRequests++;
        }

        public void StopProcessingAction( string actionName ) {
            this.StopProcessingAction( GetAction( actionName ) );
        }

        /// <summary>
        /// Requests are counted, so the watcher is destroyed only after as many stops as starts; a
        /// stop for an unwatched action is ignored.
        /// </summary>
        public void StopProcessingAction( InputAction action ) {
            if (watchers == null) return; // The action processor was reset
            if (!watchers.ContainsKey( action )) {
                return;
            }
            watchers[action].watchRequests--;
            if (watchers[action].watchRequests <= 0) {
                watchers[action].Destroy();
                watchers.Remove( action );
            }
        }

        public bool IsActionDown( string actionName ) {
            return IsActionDown( GetAction(actionName) );
        }

        /// <summary>
        /// Reads the watcher's current state, so this is true for one frame per press.
        /// </summary>
        public bool IsActionDown( InputAction action ) {
            if (!watchers.ContainsKey( action )) {
                Debug.LogError( "Checking if action is down, but we never started processing it!" );
            }
            return watchers[action].isDown;
        }

        public bool IsActionOn( string actionName ) {
            return IsActionOn( GetAction(actionName) );
        }

        /// <summary>
        /// On covers Down, On and Repeat, which is the whole time the watcher sees the action held.
        /// </summary>
        public bool IsActionOn( InputAction action ) {
            if (!watchers.ContainsKey( action )) {
                Debug.LogError( "Checking if action is on, but we never started processing it!" );
            }
            return watchers[action].isOn;
        }

        public bool IsActionRepeating( string actionName ) {
            return IsActionRepeating( GetAction(actionName) );
        }

        public bool IsActionRepeating( InputAction action ) {
            if (!watchers.ContainsKey( action )) {
                Debug.LogError( "Checking if action is repeating, but we never started processing it!" );
            }
            return watchers[action].isRepeating;
        }

        public bool IsActionUp( string actionName ) {
            return IsActionUp( GetAction(actionName) );
        }

        /// <summary>
        /// True for the single frame in which the watcher shows Up, before it moves to Off.
        /// </summary>
        public bool IsActionUp( InputAction action ) {
            if (!watchers.ContainsKey( action )) {
                Debug.LogError( "Checking if action is up, but we never started processing it!" );
            }
            return watchers[action].isUp;
        }

        public float GetActionLifetime( string actionName ) {
            return GetActionLifetime( GetAction(actionName) );
        }

        /// <summary>
        /// Lifetime is measured from the end of the repeat delay, so it is negative during the
        /// delay; with a 0.35 s delay it reads about -0.25 s at 0.1 s after the press. The value is
        /// refreshed only while the action is on.
        /// </summary>
        public float GetActionLifetime( InputAction action ) {
            if (!watchers.ContainsKey( action )) {
                Debug.LogError( "Trying to get action lifetime, but we never started processing it!" );
            }
            return (float) watchers[action].lifeTime;
        }

        // ----- Single device processing, state management, platform/device handling, miscellaneous -------

        /// <summary>
        /// Watches the state of an action over time. Continuous to make it simpler to do state comparisons.
        /// </summary>
        private class ActionWatcher {
            /// <summary>
            /// Off and On are the resting states; Down, Repeat and Up each last one Update. A press
            /// usually runs Down, then On or Repeat while held, then Up on release, then Off.
            /// </summary>
            public enum ActionState { Off, Down, On, Repeat, Up };

            /// <summary>
            /// Number of StartProcessingAction calls not yet matched by StopProcessingAction.
            /// </summary>
            public int watchRequests;

            public InputAction action { get; private set; }
            public float repeatDelay { get; private set; }
            /// <summary>
            /// Holds the seconds between repeats, the inverse of the rate passed to the
            /// constructor; a rate of 10 per second is stored as 0.1.
            /// </summary>
            public float repeatRate { get; private set; }

            public double startTime { get; private set; }
            public double lifeTime { get; private set; }

            /// <summary>
            /// Number of repeats already queued since the last press.
            /// </summary>
            public int atRepeat { get; private set; }
            public ActionState actionState { get; private set; }
            public bool isDown {
                get {
                    return actionState == ActionState.Down;
                }
            }
            public bool isOn {
                get {
                    return actionState == ActionState.Down || actionState == ActionState.Repeat || actionState == ActionState.On;
                }
            }
            public bool isRepeating {
                get {
                    return actionState == ActionState.Repeat || actionState == ActionState.Down;
                }
            }
            public bool isUp {
                get {
                    return actionState == ActionState.Up;
                }
            }

            /// <summary>
            /// performedThisFrame is set when a Down is queued and cleared when Update takes a
            /// state, so extra performed callbacks before that Update add no second Down.
            /// numPendingUpStates counts Up states still in the queue; while any remains, a new
            /// press may queue a Down and repeats are held back.
            /// </summary>
            private bool performedThisFrame;
            private List<ActionState> pendingStates = new List<ActionState>();
            private int numPendingUpStates;

            public ActionWatcher( InputAction action, float repeatDelay, float repeatRate ) {
                this.action = action;
                this.repeatDelay = repeatDelay;
                this.repeatRate = 1.0f / repeatRate;
                action.performed += this.OnPerformed;
                action.canceled += this.OnCanceled;
            }

            public void Destroy() {
                action.performed -= this.OnPerformed;
                action.canceled -= this.OnCanceled;
            }

            /// <summary>
            /// Ignores performed while the action is already held with no release queued, so an
            /// action that performs again while held still yields one Down per press. Resetting the
            /// start time and atRepeat restarts the lifetime and the repeat count.
            /// </summary>
            private void OnPerformed( InputAction.CallbackContext context ) {
                if (performedThisFrame) return;
                if (isOn && numPendingUpStates <= 0) return;
                pendingStates.Add( ActionState.Down );
                startTime = Time.realtimeSinceStartup;
                lifeTime = 0;
                atRepeat = 0;
                performedThisFrame = true;
            }

            /// <summary>
            /// Every cancel queues an Up, even when no matching Down was queued.
            /// </summary>
            private void OnCanceled( InputAction.CallbackContext context ) {
                pendingStates.Add( ActionState.Up );
                numPendingUpStates++;
            }

            /// <summary>
            /// Takes one queued state per call, then refills the queue from how long the action has
            /// been held.
            /// </summary>
            public void Update() {
                if (pendingStates.Count > 0) {
                    actionState = pendingStates[0];
                    if (actionState == ActionState.Up) {
                        numPendingUpStates--;
                    }
                    pendingStates.RemoveAt( 0 );
                    performedThisFrame = false;
                }
                if (isOn) {
                    // Example with delay 0.35 s and rate 10: at 0.5 s after the press, lifetime is
                    // 0.15 and 0.15 / 0.1 floors to 1, so one Repeat is queued; at 0.62 s the
                    // count reaches 2 and a second Repeat follows. During the delay lifetime is
                    // negative and Max clamps the count to 0.
                    lifeTime = Time.realtimeSinceStartup - (startTime + repeatDelay);
                    int newRepeat = (int) Mathf.Max( Mathf.Floor( (float) (lifeTime / repeatRate) ), 0 );
                    // Repeats are queued only when no release is waiting and fewer than four
                    // states are queued, which caps the backlog. Counts skipped here are queued in
                    // one batch later, because atRepeat keeps the old count.
                    if (newRepeat > atRepeat && numPendingUpStates <= 0 && pendingStates.Count < 4) {
                        for (int i = atRepeat; i < newRepeat; i++) {
                            pendingStates.Add( ActionState.Repeat );
                        }
                        atRepeat = newRepeat;
                    } else if (pendingStates.Count == 0) {
                        if (actionState != ActionState.On) {
                            pendingStates.Add( ActionState.On );
                        }
                    }
                } else {
                    // After one frame of Up, Off is queued so the next Update returns to rest,
                    // unless a new press is already queued behind the Up.
                    if (actionState == ActionState.Up && pendingStates.Count == 0) {
                        pendingStates.Add( ActionState.Off );
                    }
                }
            }
        }

        // ----- Touch input processing -----

        public class Flick {
            /// <summary>
            /// Direction and length are in screen pixels, measured from the stroke's start (after
            /// any reversal) to the release point.
            /// </summary>
            public Vector2 normalizedDir;
            public float magnitude;
            public Vector2 startPosition;
        }

        // ----- Old Switch -------

        void StartSwitchInput() {
        }

        void UpdateSwitchInput() {
        }

        /// <summary>
        /// Runs whenever PlatformState reports a new primary input. A current gamepad of type
        /// SwitchProControllerHID selects switchSchemeName; any other input selects
        /// defaultSchemeName. In both cases every device paired with the user is passed along.
        /// </summary>
        void ChangePrimaryInputSwitch() {
            if (PlatformState.isUsingGamepad &&
                Gamepad.current is UnityEngine.InputSystem.Switch.SwitchProControllerHID) {
                this.playerInput.SwitchCurrentControlScheme( switchSchemeName, this.playerInput.devices.ToArray() );
            }
            else {
                this.playerInput.SwitchCurrentControlScheme( defaultSchemeName, this.playerInput.devices.ToArray() );
            }
        }

        /// <summary>
        /// Formats a device as its name, type name and device id in brackets for the pad logs.
        /// </summary>
        private static string GetPlatformPadInfoString( InputDevice pad ) {
            return $"[{pad.name}:{pad.GetType().Name}(id:{pad.deviceId})]";
        }

        /// <summary>
        /// Diffs all input devices, not only gamepads, against the previous call by swapping two
        /// reused lists, and logs any added or removed since then. It then clears the current pad
        /// if that pad is no longer added, returns null when Switch_ControllerSupportIsActive is
        /// true, and otherwise adopts the first gamepad when none is current.
        /// </summary>
        private Gamepad ManageCurrentPad() {
            var connectedPads = InputSystem.devices;
            // Swapping makes the previous call's list the last-frame list without allocating a new
            // one.
            var swap = m_padsLastFrame;
            m_padsLastFrame = m_padsThisFrame;
            m_padsThisFrame = swap;
            m_padsThisFrame.Clear();
            m_padsThisFrameAdded.Clear();
            m_padsThisFrameRemoved.Clear();

            foreach (var pad in connectedPads) {
                m_padsThisFrame.Add( pad );

                if (!m_padsLastFrame.Contains( pad )) {
                    m_padsThisFrameAdded.Add( pad );
                }
            }
            foreach (var pad in m_padsLastFrame) {
                if (!m_padsThisFrame.Contains( pad )) {
                    m_padsThisFrameRemoved.Add( pad );
                }
            }

            if (m_padsThisFrameAdded.Count > 0 || m_padsThisFrameRemoved.Count > 0) {
                string padsCurrentInfo = MultipleInputDevicesToString( connectedPads );
                string padsAddedInfo = "";
                m_padsThisFrameAdded.ForEach( pad => padsAddedInfo += $"[Added: {GetPlatformPadInfoString( pad )}]\n" );
                string padsRemovedInfo = "";
                m_padsThisFrameRemoved.ForEach( pad => padsRemovedInfo += $"[Removed: {GetPlatformPadInfoString( pad )}]\n" );

                DebugLogAtFrame( $"{m_padsThisFrame.Count} connected:\n{padsCurrentInfo}\n{padsAddedInfo}{padsRemovedInfo}" );
            }

            // InputDevice.added becomes false once a device is removed from the input system, so a
            // disconnected pad is dropped here.
            if (m_currentGamepad != null && !m_currentGamepad.added) {
                DebugLogAtFrame( $"Current Pad disconnected: {GetPlatformPadInfoString( m_currentGamepad )}" );
                m_currentGamepad = null;
            }

            if (Switch_ControllerSupportIsActive()) {
                return null;
            }

            if (m_currentGamepad == null) {
                if (Gamepad.all.Count > 0) {
                    DebugLogAtFrame( $"Current pad is null, making current: {GetPlatformPadInfoString( Gamepad.all[0] )}" );
                    m_currentGamepad = Gamepad.all[0];
                }
            }

            // The logging chord is checked on every call, after the current pad has been settled.
            HandleLogAllGamepads();

            return m_currentGamepad;
        }

        /// <summary>
        /// Generic over the device type, so it accepts both InputSystem.devices and Gamepad.all.
        /// </summary>
        private string MultipleInputDevicesToString<T>(
            ReadOnlyArray<T> allInputDevices ) where T : InputDevice {
            string text = "";
            foreach (var pad in allInputDevices) {
                text += $"{GetPlatformPadInfoString( pad )}\n";
            }
            return text;
        }

        /// Hold left bumper and press right bumper to log connected pads.
        private void HandleLogAllGamepads() {
            // wasPressedThisFrame on the right shoulder limits the chord to one log per press, and
            // the loop stops at the first matching pad; pads for which Switch_IsDebugPad returns
            // true are skipped.
            bool shouldLogPads = false;
            foreach (var pad in Gamepad.all) {
                if (!Switch_IsDebugPad( pad ) &&
                    pad.leftShoulder.isPressed && pad.rightShoulder.wasPressedThisFrame) {
                    shouldLogPads = true;
                    break;
                }
            }

            if (shouldLogPads) {
                DebugLogAtFrame( $"Connected Gamepads:\n{MultipleInputDevicesToString( Gamepad.all )}\nCurrent: {(m_currentGamepad == null ? "null" : GetPlatformPadInfoString( m_currentGamepad ))}" );
            }
        }

        /// <summary>
        /// Wraps the text in start and end markers that carry the frame number, so multi-line logs
        /// are easy to find in the output.
        /// </summary>
        private void DebugLogAtFrame( string logString ) {
            Debug.Log( $"\n[Log@{Time.frameCount}]>>\n{logString}\n[Log@{Time.frameCount}]<<" );
        }

        // -------------------------------------------------------------------------------------------------
        private void Switch_Init() {
        }

        /// <summary>
        /// Returns false, so ManageCurrentPad goes on to choose a pad.
        /// </summary>
        private bool Switch_ControllerSupportIsActive() {
            return false;
        }

        /// <summary>
        /// Returns false, so no pad is excluded from the logging chord.
        /// </summary>
        private bool Switch_IsDebugPad<T>( T possibleDebugPad ) where T : InputDevice {
            return false;
        }

        /// <summary>
        /// Calls to a method marked Conditional are compiled out unless UNITY_SWITCH is defined.
        /// </summary>
        [System.Diagnostics.Conditional( "UNITY_SWITCH" )]
        private void Switch_HandleLaunchControllerSupport() {
            
        }

        [System.Diagnostics.Conditional( "UNITY_SWITCH" )]
        private void Switch_ValidateLogicalPadStates() {
            
        }

        /// <summary>
        /// Holds the pad chosen by ManageCurrentPad; the lists below are reused between calls and
        /// start with room for eight devices.
        /// </summary>
        private Gamepad m_currentGamepad;
        private List<InputDevice> m_padsThisFrame = new List<InputDevice>( 8 );
        private List<InputDevice> m_padsLastFrame = new List<InputDevice>( 8 );
        private List<InputDevice> m_padsThisFrameAdded = new List<InputDevice>( 8 );
        private List<InputDevice> m_padsThisFrameRemoved = new List<InputDevice>( 8 );
    }
}
