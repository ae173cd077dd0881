/*
 * Drives a Unity ToggleGroup from directional, confirm, cancel and intent buttons read through
 * GalnefenInput, and keeps at most one focused group per navigation scheme in static dictionaries.
 * Each frame, the focused group's Update reads input and does one of three things: it follows a
 * toggle's explicit Navigation targets, steps through its toggles sorted as a row or column, or
 * walks a nearest-neighbour grid map. When a move goes past an edge, focus passes to a linked
 * group. An unfocused group can take focus once through autoFocus, or, when nothing in its scheme
 * is focused, as the highest-priority pending group on an intent press. Focus needs a sorted
 * toggle list, which is built lazily from the base group's toggles by screen position, and
 * LoseFocus on the old group has to run before Focus on the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Galnefen {
	public class ToggleButtonGroup : ToggleGroup {
		/// <summary>
		/// Key into the static focus, priority and pending dictionaries; groups with different
		/// schemes hold focus independently and read input under their own scheme.
		/// </summary>
		public string navScheme = "Default";

		// Flow
		public bool wrapSelection = true;
		/// <summary>
		/// When false, Update ignores the cancel button.
		/// </summary>
		public bool canManuallyLoseFocus = true;
		/// <summary>
		/// When true, a confirm releases focus; when false, the selected ToggleButton replays its
		/// select animation instead.
		/// </summary>
		public bool onConfirmLoseFocus = true;
		/// <summary>
		/// Both flags are applied by every LoseFocus call, even when the group is not currently
		/// focused.
		/// </summary>
		public bool onLoseFocusTurnOffAll = true;
		public bool onLoseFocusResetIndex = true;

		// Callbacks
		public System.Action onGainFocus;
		public System.Action onLoseFocus;
		/// <summary>
		/// Raised after each successful SelectToggle, whether it came from navigation or from
		/// gaining focus.
		/// </summary>
		public System.Action onChangeToggle;
		public System.Action onConfirm;
		public System.Action onCancel;
		/// <summary>
		/// In a row or column these fire on perpendicular input, and in a grid at an edge, whether
		/// or not a linked group exists or accepts focus.
		/// </summary>
		public System.Action onNavigateAwayUp;
		public System.Action onNavigateAwayDown;
		public System.Action onNavigateAwayLeft;
		public System.Action onNavigateAwayRight;
		
		// Enums
		public enum Axis {
			Horizontal,
			Vertical,
			Grid
		}
		
		public enum ToggleBehavior {
			ToggleOnConfirm,
			ToggleOnSelect
		}
		

		[Header("Input")]
		public Axis axis;
		/// <summary>
		/// Linked groups per direction; their selectOnUp/Down/Left/Right fields are followed when
		/// input leaves this group.
		/// </summary>
		public ToggleButtonGroupNavigation groupNavigation;
		
		[Header("Behavior")]
		[Tooltip("ToggleOnConfirm: Toggles change state when they are clicked.\nToggleOnSelect: Toggles change state when they are navigated to.")]
		public ToggleBehavior toggleBehavior;
		/// <summary>
		/// Runs SetAllTogglesOff each time focus is gained, before the entry toggle is selected;
		/// under ToggleOnSelect that selection turns the entry toggle back on.
		/// </summary>
		public bool onGainFocusTurnOffAll;
		/// <summary>
		/// Tried once per enable, on the second Update; the attempt counts even if no toggle is
		/// available.
		/// </summary>
		public bool autoFocus;
		/// <summary>
		/// Entry toggle used when Focus is given none; it must be one of this group's toggles.
		/// </summary>
		public Toggle defaultSelection;




		private bool hasStarted;
		private bool hasAutoFocused;
		/// <summary>
		/// Makes the next Update return early; it is true at creation and set again each time focus
		/// is gained.
		/// </summary>
		private bool firstFrame = true;

		/// <summary>
		/// Edge toggles found by BuildGridMap from toggle centres; grid Focus(MoveDirection) enters
		/// through them.
		/// </summary>
		private Toggle leftmostGridToggle;
		private Toggle rightmostGridToggle;
		private Toggle upmostGridToggle;
		private Toggle downmostGridToggle;

		private static StringBuilder logStringBuilder = new StringBuilder();
		/// <summary>
		/// Hop cap for the explicit-navigation, linked-group and next-index searches, whose chains
		/// could otherwise cycle forever.
		/// </summary>
		private static int infiniteLoopMaximum = 50;

		/// <summary>
		/// Static, so shared by every group: scheme to focused group, scheme to lowest pending
		/// priority allowed to take focus, and scheme to priority to pending group.
		/// </summary>
		private static Dictionary<string, ToggleButtonGroup> focusedGroup { get; set; }
		private static Dictionary<string, int> minimumFocusPriority { get; set; }
		private static Dictionary<string, Dictionary<int, ToggleButtonGroup>> pendingFocusGroups { get; set; }
	
		/// <summary>
		/// Index into sortedToggles; kept while unfocused so focus can resume at it, unless
		/// onLoseFocusResetIndex sets it to zero.
		/// </summary>
		public int selectedIndex { get; private set; }
	
		public bool isFocused {
			get {
				return ToggleButtonGroup.GetFocusedGroup(navScheme) == this;
			}
		}
	
		/// <summary>
		/// Toggles of the base ToggleGroup ordered by screen position; null until built, and
		/// cleared on Awake and OnEnable so the next use rebuilds it.
		/// </summary>
		public List<Toggle> sortedToggles { get; private set; }
		public Toggle selectedToggle {
			get {
				// Null whenever the group is unfocused, so SelectToggle reverts any selection made
				// before the group is registered as focused.
				return isFocused == false ? null : sortedToggles[selectedIndex];
			}
		}
		public ToggleButton selectedToggleButton {
			get {
				if (sortedToggles == null) {
					return null;
				}
			
				return selectedToggle as ToggleButton;
			}
		}
		public bool anyOptionsAvailable {
			get {
				// False before the list is built; true once it holds a toggle that is both
				// interactable and active in the hierarchy.
				return sortedToggles != null && sortedToggles.Any(IsValidToggle);
			}
		}


		protected override void Awake() {
			base.Awake();
			sortedToggles = null;
		}
	
		/// <summary>
		/// Clearing both means each enable re-sorts the toggles on first use and allows one more
		/// auto-focus attempt.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();
			hasAutoFocused = false;
			sortedToggles = null;
		}
	
		protected override void OnDisable() {
			base.OnDisable();
		
			// Outside play mode, disabling leaves the static focus state alone.
			if (Application.isPlaying) {
				LoseFocus();
			}
		}

		void Update() {
			if (firstFrame) {
				firstFrame = false;
				return;
			}

			// Unfocused groups only look for a way to gain focus and read no navigation input.
			if (!isFocused) {
				if (autoFocus && !hasAutoFocused) {
					Focus();
					hasAutoFocused = true;
					return;
				}
				else if (GetPendingFocusGroup(navScheme) == this && 
				         !IsAnythingFocused(navScheme) &&
				         GalnefenInput.I.IsIntentButtonDown(navScheme)) {
					// A pending group may be registered before its toggles are, so one rebuild is
					// tried before giving up with a warning.
					if (!anyOptionsAvailable) {
						BuildSortedToggleList();
					}
					if (anyOptionsAvailable) {
						Focus();
					}
					else {
						Debug.LogWarning("Trying to focus on pending group '" + this.name + "', but it has no options available", this);
					}
				}
				
				return;
			}
		
			// Explicit Unity Navigation on the selected toggle comes first. The target in the held
			// direction is followed hop by hop until one lies in a ToggleButtonGroup with options
			// that is active, and that group is focused on it; a skipped target leads on through
			// its own navigation.
			bool exitingDueToNavigationMode = false;
			if (selectedToggle.navigation.mode == Navigation.Mode.Explicit) {
				int i = 0;
				Selectable nextTarget = GetNavigationSelectableFromInput(selectedToggle);
				for (; nextTarget != null && i <= infiniteLoopMaximum; i++) {
					if (nextTarget is Toggle targetToggle) {
						if (targetToggle.group is ToggleButtonGroup targetToggleGroup) {
							if (!targetToggleGroup.anyOptionsAvailable) {
								targetToggleGroup.BuildSortedToggleList();
							}
						
							bool targetToggleEnabled = targetToggle.gameObject.activeInHierarchy;
							bool toggleGroupEnabled = targetToggleGroup.gameObject.activeInHierarchy;
							// Within this group the target toggle itself must be active; for
							// another group only the group's object must be, and Focus then falls
							// back to its default entry if the target toggle is inactive.
							if (targetToggleGroup.anyOptionsAvailable && ((targetToggleGroup == this && targetToggleEnabled) || (targetToggleGroup != this && toggleGroupEnabled))) {
								if (targetToggleGroup != this) {
									// Focus is released before the other group takes it, because
									// Focus expects no other group in the scheme to be focused.
									LoseFocus();
								}
								targetToggleGroup.Focus(targetToggle.gameObject.activeInHierarchy ? targetToggle : null);
								exitingDueToNavigationMode = true;
								break;
							}
							else {
								nextTarget = GetNavigationSelectableFromInput(targetToggle);
							}
						}
						else {
							Debug.LogError(string.Format("Trying to navigate to {0}, but it has no valid ToggleButtonGroup.", nextTarget), nextTarget);
						}
					}
					else {
						Debug.LogError("Navigation target on " + selectedToggle.name + " is not a Toggle!", selectedToggle);
					}
				}

				if (i >= infiniteLoopMaximum) {
					Debug.LogWarning("ToggleButtonGroup '" + this.name + "' stuck in infinite loop while trying to navigate to an explicit target! (Maybe " + nextTarget.name + ")", this);
				}
			}
			
			if (!exitingDueToNavigationMode) {
				if (axis == Axis.Grid) {
					HandleGridInput();
				}
				else if (axis == Axis.Horizontal || axis == Axis.Vertical) {
					bool isNextDown;
					bool isNextRepeating;
					bool isPreviousDown;
					bool isPreviousRepeating;

					// Set when perpendicular input moved focus away, so held-repeat input along
					// the axis is not applied to this now unfocused group in the same frame.
					bool skipNavigation = false;

					if (axis == Axis.Horizontal) {
						isNextDown = GalnefenInput.I.IsRightButtonDown(navScheme);
						isNextRepeating = GalnefenInput.I.IsRightButtonRepeating(navScheme);
						isPreviousDown = GalnefenInput.I.IsLeftButtonDown(navScheme);
						isPreviousRepeating = GalnefenInput.I.IsLeftButtonRepeating(navScheme);

						// In a row, up or down leaves for the linked group, skipping inactive or
						// empty groups in that direction.
						if (GalnefenInput.I.IsUpButtonDown(navScheme) || GalnefenInput.I.IsUpButtonRepeating(navScheme)) {
							if (groupNavigation.selectOnUp != null) {
								NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnUp, MoveDirection.Up), MoveDirection.Up);
							}
							onNavigateAwayUp?.Invoke();
							skipNavigation = !isFocused;
						}
						else if (GalnefenInput.I.IsDownButtonDown(navScheme) || GalnefenInput.I.IsDownButtonRepeating(navScheme)) {
							if (groupNavigation.selectOnDown != null) {
								NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnDown, MoveDirection.Down), MoveDirection.Down);
							}
							onNavigateAwayDown?.Invoke();
							skipNavigation = !isFocused;
						}
					}
					else {
						isNextDown = GalnefenInput.I.IsDownButtonDown(navScheme);
						isNextRepeating = GalnefenInput.I.IsDownButtonRepeating(navScheme);
						isPreviousDown = GalnefenInput.I.IsUpButtonDown(navScheme);
						isPreviousRepeating = GalnefenInput.I.IsUpButtonRepeating(navScheme);

						if (GalnefenInput.I.IsLeftButtonDown(navScheme) || GalnefenInput.I.IsLeftButtonRepeating(navScheme)) {
							if (groupNavigation.selectOnLeft != null) {
								NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnLeft, MoveDirection.Left), MoveDirection.Left);
							}
							onNavigateAwayLeft?.Invoke();
							skipNavigation = !isFocused;
						}
						else if (GalnefenInput.I.IsRightButtonDown(navScheme) || GalnefenInput.I.IsRightButtonRepeating(navScheme)) {
							if (groupNavigation.selectOnRight != null) {
								NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnRight, MoveDirection.Right), MoveDirection.Right);
							}
							onNavigateAwayRight?.Invoke();
							skipNavigation = !isFocused;
						}
					}

					// Along the axis, a fresh press or a repeat moves one valid toggle. At an end,
					// the linked group in that direction takes focus before wrapping is
					// considered: in a row of 3 at index 2, right goes to the right group if there
					// is one, otherwise to the wrapped index 0.
					if ((isNextDown || (isNextRepeating && !skipNavigation))) {
						// increase index
						int newIndex = GetNextToggleIndex(1, isNextDown);

						if (HandleGroupNavigationInput(1)) {
							// do nothing
						}
						else if (newIndex != selectedIndex) {

							SelectToggle(newIndex);
						}
					}
					else if (isPreviousDown || (isPreviousRepeating && !skipNavigation)) {
						// decrease index
						int newIndex = GetNextToggleIndex(-1, isPreviousDown);

						if (HandleGroupNavigationInput(-1)) {
							// do nothing
						}
						else if (newIndex != selectedIndex) {
							SelectToggle(newIndex);
						}
					}
				}
			}

			if (GalnefenInput.I.IsConfirmButtonDown(navScheme)) {
				if (toggleBehavior == ToggleBehavior.ToggleOnConfirm && selectedToggle.interactable) {
					// Under ToggleOnConfirm only a confirm changes isOn; a non-interactable toggle
					// is left as it is.
					selectedToggle.isOn = true;
				}
			
				// Fires before focus is released, so listeners still see the group focused and its
				// selectedToggle set.
				onConfirm?.Invoke();

				if (onConfirmLoseFocus) {
					LoseFocus();
				}
				else {
					(selectedToggle as ToggleButton)?.ForceSelectAnimation();
				}
			}
			else if (canManuallyLoseFocus && GalnefenInput.I.IsCancelButtonDown(navScheme)) {
				// Focus is released before onCancel, so listeners see no focused group in the
				// scheme.
				LoseFocus();
				onCancel?.Invoke();
			}
		}

		/// <summary>
		/// Checks the repeating state of each direction in the order right, left, up, down, and
		/// returns the first match's explicit navigation target, or null when none is held.
		/// </summary>
		private Selectable GetNavigationSelectableFromInput(Toggle toggle) {
			if (GalnefenInput.I.IsRightButtonRepeating(navScheme)) {
				return toggle.navigation.selectOnRight;
			}
			else if (GalnefenInput.I.IsLeftButtonRepeating(navScheme)) {
				return toggle.navigation.selectOnLeft;
			}
			else if (GalnefenInput.I.IsUpButtonRepeating(navScheme)) {
				return toggle.navigation.selectOnUp;
			}
			else if (GalnefenInput.I.IsDownButtonRepeating(navScheme)) {
				return toggle.navigation.selectOnDown;
			}

			return null;
		}
	
		/// <summary>
		/// Walks from target along its own links in the same direction, passing groups that are
		/// inactive or still have no options after a rebuild. It returns the first usable group, or
		/// null when the chain ends.
		/// </summary>
		private ToggleButtonGroup GetNavigationGroupByDirection(ToggleButtonGroup target, MoveDirection direction) {
			bool ShouldSkipTargetGroup(ToggleButtonGroup tbGroup) {
				if (!tbGroup.isActiveAndEnabled) {
					return true;
				}
				else if (!tbGroup.anyOptionsAvailable) {
					tbGroup.BuildSortedToggleList();
					if (!tbGroup.anyOptionsAvailable) {
						return true;
					}
				}

				return false;
			}
		
			int i = 0;
			// Example: asked from A for B going Right, with B inactive and B's right link C
			// usable, this returns C.
			while (target != null && ShouldSkipTargetGroup(target) && i < infiniteLoopMaximum) {
				switch (direction) {
					case MoveDirection.Down: {
						target = target.groupNavigation.selectOnDown;
						break;
					}
					case MoveDirection.Left: {
						target = target.groupNavigation.selectOnLeft;
						break;
					}
					case MoveDirection.Up: {
						target = target.groupNavigation.selectOnUp;
						break;
					}
					case MoveDirection.Right: {
						target = target.groupNavigation.selectOnRight;
						break;
					}
				}
				i++;
			}

			if (i >= infiniteLoopMaximum) {
				Debug.LogWarning(string.Format("ToggleButtonGroup '{0}' stuck in infinite loop while navigating {1}!", this.name, direction), this);
			}

			return target;
		}


		// This should definitely be called before the first Update, so toggles should always be available after one frame.
		// If for some reason they are not, then we can add a null check in GetNextToggleIndex or something.
		public void BuildSortedToggleList(RectTransform forceRebuildOnTransform = null) {
			// Sorting reads world positions, which may not be laid out yet on the first frame;
			// passing a RectTransform forces its layout rebuild first and skips the warning.
			if (firstFrame && forceRebuildOnTransform == null) {
				Debug.LogWarning("ToggleButtonGroup: Trying to build toggle list on " + this.name + " before the first frame! This is dangerous.", this);
			}

			if (forceRebuildOnTransform != null) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(forceRebuildOnTransform);
			}

			// Taken before the list is replaced so selectedIndex can follow the same toggle to its
			// new position; while unfocused this is null and the index stays as it is.
			Toggle prevSelectedToggle = selectedToggle;
			// m_Toggles is the base ToggleGroup's list of registered toggles; sorting a copy
			// leaves that list unchanged.
			sortedToggles = new List<Toggle>(m_Toggles);

			switch (axis) {
				// Ascending world x gives left to right, and descending y gives top to bottom
				// because Unity's y axis points up. List.Sort is not stable, so toggles at equal
				// coordinates have no fixed order.
				case Axis.Horizontal: {
					// Sort children in order from left to right
					sortedToggles.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
					break;
				}
				case Axis.Vertical: {
					// Sort children in order from top to bottom
					sortedToggles.Sort((a, b) => b.transform.position.y.CompareTo(a.transform.position.y));
					break;
				}
				// Grid lists are ordered top to bottom, and the neighbour map is built over this
				// order, so gridMap indexes match sortedToggles.
				case Axis.Grid: {
					sortedToggles.Sort((a, b) => b.transform.position.y.CompareTo(a.transform.position.y));
					BuildGridMap();
					break;
				}
			}

			if (prevSelectedToggle != null) {
				selectedIndex = sortedToggles.IndexOf(prevSelectedToggle);
			}
		}

		public void Focus(Toggle onToggle = null) {
			// This only logs: the new group still takes the scheme's slot and replaces the old one
			// without the old one's LoseFocus running.
			if (!isFocused && GetFocusedGroup(navScheme) != null) {
				Debug.LogError(string.Format("ToggleButtonGroup: Trying to focus on {0}, but {1} is already selected", this.name, GetFocusedGroup(navScheme)), this);
			}

			if (sortedToggles == null) {
				BuildSortedToggleList();
			}
			if (!anyOptionsAvailable) {
				Debug.LogWarning("ToggleButtonGroup: " + this.name + " has no valid options!", this);
				return;
			}

			// The group must be registered as focused before selecting, because SelectToggle reads
			// selectedToggle, which is null for an unfocused group.
			if (!isFocused) {
				SetFocusedGroup(this);
				firstFrame = true;
				onGainFocus?.Invoke();
				Log("ToggleButtonGroup: " + this.name + " Gains Focus");

				if (onGainFocusTurnOffAll) {
					SetAllTogglesOff();
				}

				if (onToggle == null) {
					if (defaultSelection != null) {
						SelectToggle(defaultSelection);
					}
					else {
						// Stepping back one and then forward to the next valid toggle lands on the
						// current index when it is valid. With selectedIndex 0 it becomes -1, then
						// GetNextToggleIndex returns 0 if toggle 0 is active and interactable,
						// else the next valid one.
						selectedIndex--;
						selectedIndex = GetNextToggleIndex(1, true);
						SelectToggle(selectedIndex);
					}
				}
				else {
					SelectToggle(onToggle);
				}
			}
			else if (onToggle != null) {
				SelectToggle(onToggle);
			}
		}
	
		/// <summary>
		/// fromDirection is the direction of the move that led here, so the group is entered at the
		/// edge facing it. Moving Left into a row enters at its last (rightmost) toggle, moving Up
		/// into a column at its last (bottom) one, and other moves use the default entry of
		/// Focus().
		/// </summary>
		public void Focus(MoveDirection fromDirection) {
			switch (axis) {
				case Axis.Horizontal: {
					switch (fromDirection) {
						case MoveDirection.Left: {
							Focus(sortedToggles[sortedToggles.Count - 1]);
							break;
						}
						case MoveDirection.Right:
						case MoveDirection.Down:
						case MoveDirection.Up: {
							Focus();
							break;
						}
					}
					break;
				}
				case Axis.Vertical: {
					switch (fromDirection) {
						case MoveDirection.Left:
						case MoveDirection.Right:
						case MoveDirection.Down: {
							Focus();
							break;
						}
						case MoveDirection.Up: {
							Focus(sortedToggles[sortedToggles.Count - 1]);
							break;
						}
					}
					break;
				}
				case Axis.Grid: {
					// Grid entry uses the edge toggles from the last BuildGridMap; for example,
					// moving Down enters at the highest toggle.
					switch (fromDirection) {
						case MoveDirection.Left: {
							Focus(rightmostGridToggle);
							break;
						}
						case MoveDirection.Right: {
							Focus(leftmostGridToggle);
							break;
						}
						case MoveDirection.Down: {
							Focus(upmostGridToggle);
							break;
						}
						case MoveDirection.Up: {
							Focus(downmostGridToggle);
							break;
						}
					}
					break;
				}
			}
		}

		public void LoseFocus(bool fireEvent = true) {
			if (onLoseFocusTurnOffAll) {
				SetAllTogglesOff();
			}

			if (onLoseFocusResetIndex) {
				ResetIndex();
			}
		
			// Clears the EventSystem selection only when it is one of this group's toggles, so a
			// selection that has already moved elsewhere is kept.
			if (EventSystem.current != null && sortedToggles != null) {
				var es = EventSystem.current;
				if (es.currentSelectedGameObject != null && sortedToggles.Contains(es.currentSelectedGameObject.GetComponent<Selectable>() as Toggle)) {
					es.SetSelectedGameObject(null);
				}
			}
		
			// The static slot changes, and the event fires when fireEvent is set, only if this group
			// holds focus; on an unfocused group, LoseFocus just resets its toggles and index.
			if (isFocused) {
				ClearFocusedGroup(navScheme);
				if (fireEvent) onLoseFocus?.Invoke();
				Log("ToggleButtonGroup: " + this.name + " Lost Focus");
			}
		}

		public void ResetIndex() {
			selectedIndex = 0;
		}
	
		/// <summary>
		/// Releases the scheme's one focused group, if any; pending registrations are untouched.
		/// </summary>
		public static void LoseFocusAll(string navScheme = "Default") {
			var activeButtonGroup = GetFocusedGroup(navScheme);
			if (activeButtonGroup != null) {
				activeButtonGroup.LoseFocus();
			}
		}
	
		/// <summary>
		/// If there is no target, or it still has no options after a rebuild, the move is dropped
		/// and this group keeps focus; otherwise focus is released here before the target is
		/// entered from direction.
		/// </summary>
		protected void NavigateToGroup(ToggleButtonGroup toggleButtonGroup, MoveDirection direction) {
			if (toggleButtonGroup == null) {
				return;
			}
			if (!toggleButtonGroup.anyOptionsAvailable) {
				toggleButtonGroup.BuildSortedToggleList();
				if (!toggleButtonGroup.anyOptionsAvailable) {
					return;
				}
			}
			
			LoseFocus();
			toggleButtonGroup.Focus(direction);
		}

		/// <summary>
		/// Hands off only when the step would leave the index range, counting every toggle and not
		/// just valid ones. With 5 toggles and selectedIndex 4, dir 1 gives 5, so the right (row)
		/// or down (column) linked group is looked up; the method returns false when there is none,
		/// letting the caller wrap or stay.
		/// </summary>
		bool HandleGroupNavigationInput(int dir) {
			// group navigation
			if ((selectedIndex + dir) < 0 || (selectedIndex + dir) >= sortedToggles.Count) {
				ToggleButtonGroup targetGroup = null;
				MoveDirection targetDirection = MoveDirection.Down;
				switch (dir) {
					case -1: {
						targetDirection = axis == Axis.Horizontal ? MoveDirection.Left : MoveDirection.Up;
						targetGroup = axis == Axis.Horizontal ? GetNavigationGroupByDirection(groupNavigation.selectOnLeft, targetDirection) : GetNavigationGroupByDirection(groupNavigation.selectOnUp, targetDirection);
						break;
					}
					case 1: {
						targetDirection = axis == Axis.Horizontal ? MoveDirection.Right : MoveDirection.Down;
						targetGroup = axis == Axis.Horizontal ? GetNavigationGroupByDirection(groupNavigation.selectOnRight, targetDirection) : GetNavigationGroupByDirection(groupNavigation.selectOnDown, targetDirection);
						break;
					}
				}

				if (targetGroup != null) {
					NavigateToGroup(targetGroup, targetDirection);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Walks from selectedIndex in steps of dir until it reaches a valid toggle, wrapping at
		/// either end when wrapSelection is set. Example with 4 toggles, index 3, dir 1 and toggle
		/// 0 disabled: 4 wraps to 0, which is invalid, so 1 is returned. Without wrapping (or with
		/// allowWrap false), hitting an end returns the current index clamped into range.
		/// </summary>
		private int GetNextToggleIndex(int dir, bool allowWrap = true) {
			if (dir == 0) {
				Debug.LogError("ButtonList: Next Button Index Direction cannot be Zero", this);
			}
		
			int nextIndex = selectedIndex;
			int loopLimitIter = 0;
			do {
				nextIndex += dir;
				loopLimitIter++;
			
				if (dir < 0 && nextIndex < 0) {
					if (wrapSelection && allowWrap) {
						nextIndex = sortedToggles.Count - 1;
					}
					else {
						return Mathf.Clamp(selectedIndex, 0, sortedToggles.Count - 1);
					}
				}
				else if (dir > 0 && nextIndex >= sortedToggles.Count) {
					if (wrapSelection && allowWrap) {
						nextIndex = 0;
					}
					else {
						return Mathf.Clamp(selectedIndex, 0, sortedToggles.Count - 1);
					}
				}
			} while (!IsValidToggle(sortedToggles[nextIndex]) && loopLimitIter <= infiniteLoopMaximum);

			if (loopLimitIter >= infiniteLoopMaximum) {
				Debug.LogWarning("ToggleButtonGroup '" + this.name + "' stuck in infinite loop while trying to find next toggle index!", this);
			}

			return nextIndex;
		}

		/// <summary>
		/// Only the GameObject's active state and interactable are checked; the Toggle component's
		/// own enabled flag is not.
		/// </summary>
		private bool IsValidToggle(Toggle toggle) {
			return toggle.interactable && toggle.gameObject.activeInHierarchy;
		}

		private void SelectToggle(Toggle toggle) {
			int index = sortedToggles.IndexOf(toggle);
		
			if (index == -1) {
				Debug.LogError("ToggleButtonGroup: Trying to select a toggle that is not in " + name);
			}
		
			SelectToggle(index);
		}
		
		/// <summary>
		/// Sets selectedIndex first and then reads selectedToggle back; if the group is unfocused,
		/// that is null and the old index is restored with a warning. Otherwise the toggle receives
		/// the EventSystem selection, is switched on under ToggleOnSelect, and onChangeToggle
		/// fires.
		/// </summary>
		private void SelectToggle(int index) {
			int lastSelectedIndex = selectedIndex;
			selectedIndex = index;

			if (selectedToggle == null) {
				if (sortedToggles == null) {
					Debug.LogWarning(string.Format("ToggleButtonGroup: Prevented null toggle button at index {0} from being selected (sortedToggles are null)", index));
				}
				else {
					Debug.LogWarning(string.Format("ToggleButtonGroup: Prevented null toggle button at index {0} of {1} from being selected", index, sortedToggles.Count));
				}
				selectedIndex = lastSelectedIndex;	
				return;
			}
			selectedToggle.Select();

			if (toggleBehavior == ToggleBehavior.ToggleOnSelect) {
				selectedToggle.isOn = true;
			}

			onChangeToggle?.Invoke();
		}
	
		/// <summary>
		/// Output is gated by the input singleton's logDebug flag.
		/// </summary>
		public void Log(string text) {
			if (!GalnefenInput.I.logDebug) {
				return;
			}
			Debug.Log(text, this);
		}

		public static bool IsAnythingFocused(string navScheme = "Default") {
			return GetFocusedGroup(navScheme) != null;
		}

		public static bool IsAnythingPendingFocus(string navScheme = "Default") {
			return GetPendingFocusGroup(navScheme) != null;
		}

		public static bool IsAnythingFocusedOrPending(string navScheme = "Default") {
			return IsAnythingFocused(navScheme) || IsAnythingPendingFocus(navScheme);
		}
	
		/// <summary>
		/// Sets the scheme's slot to null rather than removing the key; GetFocusedGroup treats both
		/// cases the same.
		/// </summary>
		private static void ClearFocusedGroup(string navScheme) {
			if (focusedGroup == null) {
				focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			}

			focusedGroup[navScheme] = null;
		}

		private static void SetFocusedGroup(ToggleButtonGroup group) {
			if (focusedGroup == null) {
				focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			}

			focusedGroup[group.navScheme] = group;
		}
	
		/// <summary>
		/// Creates the dictionary on first use; an unknown scheme yields null.
		/// </summary>
		public static ToggleButtonGroup GetFocusedGroup(string navScheme = "Default") {
			if (focusedGroup == null) {
				focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			}

			if (!focusedGroup.ContainsKey(navScheme)) {
				return null;
			}

			return focusedGroup[navScheme];
		}

		/// <summary>
		/// Pending groups below this priority are ignored by GetPendingFocusGroup but stay
		/// registered, so lowering the value later lets them take focus again.
		/// </summary>
		public static void SetMinimumFocusPriority(int priority, string navScheme = "Default") {
			if (minimumFocusPriority == null) {
				minimumFocusPriority = new Dictionary<string, int>();
			}

			minimumFocusPriority[navScheme] = priority;
		}

		/// <summary>
		/// An unset scheme defaults to Int32.MinValue, which is stored on first read, so every
		/// priority passes.
		/// </summary>
		public static int GetMinimumFocusPriority(string navScheme = "Default") {
			if (minimumFocusPriority == null) {
				minimumFocusPriority = new Dictionary<string, int>();
			}

			if (!minimumFocusPriority.ContainsKey(navScheme)) {
				minimumFocusPriority[navScheme] = Int32.MinValue;
			}

			return minimumFocusPriority[navScheme];
		}
	
		/// <summary>
		/// Holds one group per priority per scheme. Registering a different group at a taken
		/// priority logs an error and replaces it; the same group may sit under several priorities.
		/// </summary>
		public static void RegisterPendingFocus(ToggleButtonGroup group, int priority = 0) {
			group.Log(string.Format("ToggleButtonGroup: {0} registering pending focus at priority {1}", group.name, priority));

			var pendingFocusGroupsDict = GetPendingFocusDictionary(group.navScheme);
			if (pendingFocusGroupsDict.ContainsKey(priority) && pendingFocusGroupsDict[priority] != null && pendingFocusGroupsDict[priority] != group) {
				var conflictingGroup = pendingFocusGroups[group.navScheme][priority];
				Debug.LogError(string.Format("RegisterPendingFocus: Trying to register {0} with priority {1}, but it conflicts with {2}!", group.name, priority, conflictingGroup.name), conflictingGroup);
			}

			pendingFocusGroupsDict[priority] = group;
		}
	
		/// <summary>
		/// Removes the group under every priority it holds; an absent group leaves the dictionary
		/// unchanged.
		/// </summary>
		public static void UnregisterPendingFocus(ToggleButtonGroup group) {
			try {
				group.Log("ToggleButtonGroup: " + group.name + " unregistering pending focus");
				var pendingFocusGroupsDict = GetPendingFocusDictionary(group.navScheme);
				foreach (int key in pendingFocusGroupsDict.Where(x => x.Value == group).Select(x => x.Key).ToList()) {
					pendingFocusGroupsDict.Remove(key);
				}
			}
			catch { }
		}

		public static bool IsRegisteredPendingFocus(ToggleButtonGroup group) {
			return GetPendingFocusDictionary(group.navScheme).Any(x => x.Value == group);
		}
	
		/// <summary>
		/// Picks the largest priority key, negative ones included: keys 0 and 5 give the group at 5,
		/// but with the minimum priority set to 10 the result is null. An entry whose group compares
		/// equal to null, as a destroyed Unity object does, is removed and the search runs again.
		/// </summary>
		public static ToggleButtonGroup GetPendingFocusGroup(string navScheme = "Default") {
			var pendingFocusGroupsDict = GetPendingFocusDictionary(navScheme);
			// priority first
			
			if (pendingFocusGroupsDict.Count == 0) {
				return null;
			}

			KeyValuePair<int, ToggleButtonGroup> highestPriorityGroup = new KeyValuePair<int, ToggleButtonGroup>(Int32.MinValue, null);
			foreach (var kvp in pendingFocusGroupsDict) {
				if (kvp.Key >= highestPriorityGroup.Key) {
					highestPriorityGroup = kvp;
				}
			}

			var group = highestPriorityGroup.Value;
			int priority = highestPriorityGroup.Key;
			if (group == null) {
				pendingFocusGroupsDict.Remove(highestPriorityGroup.Key);
				return GetPendingFocusGroup(navScheme);
			}

			int minPriority = GetMinimumFocusPriority(navScheme);
			if (priority < minPriority) {
				return null;
			}
		
			return group;
		}

		/// <summary>
		/// Creates the outer dictionary and the scheme's inner one on demand, so callers never get
		/// null.
		/// </summary>
		private static Dictionary<int, ToggleButtonGroup> GetPendingFocusDictionary(string navScheme) {
			if (pendingFocusGroups == null) {
				pendingFocusGroups = new Dictionary<string, Dictionary<int, ToggleButtonGroup>>();
			}

			if (!pendingFocusGroups.ContainsKey(navScheme) || pendingFocusGroups[navScheme] == null) {
				pendingFocusGroups[navScheme] = new Dictionary<int, ToggleButtonGroup>();
			}

			return pendingFocusGroups[navScheme];
		}
	
		/// <summary>
		/// One entry per sorted toggle, holding for each direction the chosen neighbour's index, or
		/// -1 when there is none.
		/// </summary>
		[Serializable]
		public class NavigationMap {
			[Serializable]
			public class DirData {
				public void Clear() {
					index = -1;
					dist = float.MaxValue;
					delta = float.MaxValue;
				}
				public int index = -1;
				public float dist = float.MaxValue;
				public float delta = float.MaxValue;
			
				/// <summary>
				/// Prefers the smaller offset across the direction, so a neighbour in the same row
				/// or column beats a nearer one off the line. Example, moving right from (0,0):
				/// (100,0) has delta 0 and beats (50,30) with delta 30.
				/// </summary>
				public bool IsCloser(float dist, float delta) {
					// This takes the distance in the axis as secondary defining factor
					if (delta < this.delta) {
						return true;
					}
					else if (Mathf.Approximately(delta, this.delta)) {
						if (dist < this.dist) {
							return true;
						}
					}
					return false;
				}
			}
			public int index;
			public DirData left = new DirData();
			public DirData right = new DirData();
			public DirData up = new DirData();
			public DirData down = new DirData();
		}

		/// <summary>
		/// Parallel to sortedToggles; HandleGridInput indexes it with selectedIndex, so it must be
		/// rebuilt whenever the list is.
		/// </summary>
		public List<NavigationMap> gridMap = new List<NavigationMap>();
		
		/// <summary>
		/// Compares the centres of every pair of active toggles and keeps, per direction, the
		/// neighbour that IsCloser ranks best. It also records the leftmost, rightmost, highest and
		/// lowest toggles; the work grows with the square of the toggle count.
		/// </summary>
		public void BuildGridMap() {
			// The centre is the mean of the four world corners, which follows the drawn rectangle
			// even when the pivot is off-centre; objects without a RectTransform use their
			// position.
			Vector2 GetCenter(Toggle toggle) {
				var rt = toggle.GetComponent<RectTransform>();
				if (rt != null) {
					var corners = new Vector3[4];
					rt.GetWorldCorners(corners);
					Vector3 avg = Vector3.zero;
					foreach (var corner in corners) {
						avg += corner;
					}

					avg /= 4f;

					return avg;
				}
				else {
					return toggle.transform.position;
				}
			}
			
			if (firstFrame) {
				Debug.LogError("ToggleButtonGroup: Trying to build grid map on " + this.name + " on the first frame! That is not supported yet.", this);
			}
			
			// For grids, BuildSortedToggleList assigns sortedToggles before calling this, so this
			// fallback does not recurse.
			if (sortedToggles == null) {
				BuildSortedToggleList();
			}
			
			gridMap = new List<NavigationMap>();
			for (int i = 0; i < sortedToggles.Count; ++i) {
				var map = new NavigationMap();
				map.index = i;
				gridMap.Add(map);
			}
			
			float leftmostX = float.MaxValue, rightmostX = float.MinValue;
			float downmostY = float.MaxValue, upmostY = float.MinValue;
			leftmostGridToggle = null;
			rightmostGridToggle = null;
			upmostGridToggle = null;
			downmostGridToggle = null;
			
			for (int i = 0; i < sortedToggles.Count; ++i) {
				// Inactive toggles keep index -1 in every direction and are never chosen as a
				// neighbour or an edge toggle.
				if (sortedToggles[i].gameObject.activeInHierarchy == false) {
					continue;
				}
				
				var map = gridMap[i];
				var loc = GetCenter(sortedToggles[i]);

				// Strict comparisons keep the first toggle in sorted order when two share an
				// extreme coordinate.
				if (leftmostGridToggle == null || loc.x < leftmostX) {
					leftmostGridToggle = sortedToggles[i];
					leftmostX = loc.x;
				}
				if (rightmostGridToggle == null || loc.x > rightmostX) {
					rightmostGridToggle = sortedToggles[i];
					rightmostX = loc.x;
				}
				if (downmostGridToggle == null || loc.y < downmostY) {
					downmostGridToggle = sortedToggles[i];
					downmostY = loc.y;
				}
				if (upmostGridToggle == null || loc.y > upmostY) {
					upmostGridToggle = sortedToggles[i];
					upmostY = loc.y;
				}

				for (int j = 0; j < sortedToggles.Count; ++j) {
					if (i == j || sortedToggles[j].gameObject.activeInHierarchy == false) {
						continue;
					}

					var otherLoc = GetCenter(sortedToggles[j]);
					var diffX = otherLoc.x - loc.x;
					var deltaX = Mathf.Abs(diffX);
					var diffY = otherLoc.y - loc.y;
					var deltaY = Mathf.Abs(diffY);
					if (deltaX == 0 && deltaY == 0) {
						Debug.LogError("Trying to build grid with overlapping toggles: " + sortedToggles[i].name + " / " + sortedToggles[j].name);
					}

					// Each candidate is on at most one side per axis; one with equal x (or equal
					// y) is on neither side of that axis.
					if (otherLoc.x > loc.x && map.right.IsCloser(diffX, deltaY)) {
						map.right.dist = diffX;
						map.right.delta = deltaY;
						map.right.index = j;
					}
					else if (otherLoc.x < loc.x && map.left.IsCloser(-diffX, deltaY)) {
						map.left.dist = -diffX;
						map.left.delta = deltaY;
						map.left.index = j;
					}

					if (otherLoc.y > loc.y && map.up.IsCloser(diffY, deltaX)) {
						map.up.dist = diffY;
						map.up.delta = deltaX;
						map.up.index = j;
					}
					else if (otherLoc.y < loc.y && map.down.IsCloser(-diffY, deltaX)) {
						map.down.dist = -diffY;
						map.down.delta = deltaX;
						map.down.index = j;
					}
				}
			}
		}

		/// <summary>
		/// Moves along the precomputed grid neighbours; a horizontal and a vertical press in the
		/// same frame are both handled, horizontal first. When no valid neighbour exists, the
		/// linked group is entered as set, without skipping past inactive groups, and the
		/// onNavigateAway callback fires.
		/// </summary>
		void HandleGridInput() {
			// Follows the neighbour chain in one direction past toggles that are active but not
			// interactable, and returns -1 when the chain ends on one. Example: right links 0→1→2
			// with toggle 1 not interactable, so from 0 it returns 2.
			int GetValidIndex(Func<int, int> nextIndex) {
				int valid = nextIndex.Invoke(selectedIndex);
				while (valid != -1 && nextIndex.Invoke(valid) != -1 && IsValidToggle(sortedToggles[valid]) == false) {
					valid = nextIndex.Invoke(valid);
				}

				if (valid != -1 && IsValidToggle(sortedToggles[valid]) == false) {
					return -1;
				}

				return valid;
			}
			
			// This is only logged; input is still handled with the stale map.
			if (sortedToggles.Count != gridMap.Count) {
				Debug.LogError("Grid Map was not rebuilt when button list changed!");
			}

			if (GalnefenInput.I.IsRightButtonRepeating(navScheme)) {
				var index = GetValidIndex(i => gridMap[i].right.index);
				if (index != -1) {
					SelectToggle(index);
				}
				else {
					if (groupNavigation.selectOnRight != null) {
						NavigateToGroup(groupNavigation.selectOnRight, MoveDirection.Right);
					}
					onNavigateAwayRight?.Invoke();
				}
			}
			else if (GalnefenInput.I.IsLeftButtonRepeating(navScheme)) {
				var index = GetValidIndex(i => gridMap[i].left.index);
				if (index != -1) {
					SelectToggle(index);
				}
				else {
					if (groupNavigation.selectOnLeft != null) {
						NavigateToGroup(groupNavigation.selectOnLeft, MoveDirection.Left);
					}
					onNavigateAwayLeft?.Invoke();
				}
			}

			if (GalnefenInput.I.IsUpButtonRepeating(navScheme)) {
				var index = GetValidIndex(i => gridMap[i].up.index);
				if (index != -1) {
					SelectToggle(index);
				}
				else {
					if (groupNavigation.selectOnUp != null) {
						NavigateToGroup(groupNavigation.selectOnUp, MoveDirection.Up);
					}
					onNavigateAwayUp?.Invoke();
				}
			}
			else if (GalnefenInput.I.IsDownButtonRepeating(navScheme)) {
				var index = GetValidIndex(i => gridMap[i].down.index);
				if (index != -1) {
					SelectToggle(index);
				}
				else {
					if (groupNavigation.selectOnDown != null) {
						NavigateToGroup(groupNavigation.selectOnDown, MoveDirection.Down);
					}
					onNavigateAwayDown?.Invoke();
				}
			}
		}
	}
}
