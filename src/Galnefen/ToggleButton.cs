/*
 * Extends Unity's Toggle so one control acts either as a latching switch or, in Button mode, as a
 * press that fires its callbacks and drops back to off. A play-mode enable records the frame and
 * subscribes OnToggleChanged to onValueChanged. With an Animation transition it also caches the
 * Animator and its layer indices; disabling unsubscribes. Value changes drive the animator bool,
 * the confirm and toggle callbacks, and focus in a ToggleButtonGroup. Selection and pointer events
 * raise the matching Action fields, and isUsable swaps which animator layer shows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Galnefen
{
	public class ToggleButton : Toggle,
		IPointerDownHandler,
		IPointerUpHandler
	{
		/// <summary>
		/// Button resets isOn to false right after each switch-on, so the control does not stay on.
		/// </summary>
		public enum Behavior
		{
			Toggle,
			Button
		}

		/// <summary>
		/// These animator layer names are looked up in OnEnable and weighted in UpdateLayerWeights.
		/// </summary>
		private const string DEFAULT_LAYER_NAME = "Default";
		private const string CANNOT_USE_LAYER_NAME = "Cannot Use";

		public Animator animator { get; private set; }

		public Action onConfirm;
		public Action onSelect;
		public Action onDeselect;
		public Action onHighlight;
		public Action onUnhighlight;
		public Action onHoldStart;
		public Action onHoldRelease;
		public Action onConfirmSecondary;
		public Action onSelectSecondary;
		public Action onDeselectSecondary;
		public Action onHighlightSecondary;
		public Action onUnhighlightSecondary;
		public Action<bool> onToggle;

		public bool useAnimator { get { return transition == Transition.Animation; } }
		public bool isToggle { get { return behavior == Behavior.Toggle; } }
		public bool isSelected { get; private set; }
		public bool isHoldActive { get; private set; }

		public string animatorBool = "ToggleOn";
		public Behavior behavior;
		private int defaultLayerIndex;
		private int cannotUseLayerIndex;
		/// <summary>
		/// Value changes in this same frame raise no onConfirm or onToggle callbacks.
		/// </summary>
		private int enabledFrame;

		private bool _isUsable = true;
		public bool isUsable
		{
			get { return _isUsable; }
			set
			{
				// Layers change here only while active and enabled with an animator, because
				// OnEnable sets up the animator and indices and then applies the stored value itself.
				_isUsable = value;
				if (isActiveAndEnabled && useAnimator)
					UpdateLayerWeights();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (Application.isPlaying)
			{
				enabledFrame = Time.frameCount;
				onValueChanged.AddListener(OnToggleChanged);

				if (useAnimator)
				{
					animator = GetComponent<Animator>();
					if (animator == null)
					{
						Debug.LogError(name + " is set to use an animator, but none is present!", this);
						return;
					}

					defaultLayerIndex = animator.GetLayerIndex(DEFAULT_LAYER_NAME);
					cannotUseLayerIndex = animator.GetLayerIndex(CANNOT_USE_LAYER_NAME);
					UpdateLayerWeights();

					animator.SetBool(animatorBool, isOn);
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (Application.isPlaying)
				onValueChanged.RemoveListener(OnToggleChanged);
		}

		protected virtual void UpdateLayerWeights()
		{
			// Exactly one layer gets weight 1: usable shows Default, unusable shows Cannot Use.
			animator.SetLayerWeight(defaultLayerIndex, isUsable ? 1 : 0);
			animator.SetLayerWeight(cannotUseLayerIndex, isUsable ? 0 : 1);
		}

		void OnToggleChanged(bool toggleOn)
		{
			if (Application.isPlaying)
			{
				if (useAnimator)
					animator.SetBool(animatorBool, toggleOn);

				if (toggleOn)
				{
					if (Time.frameCount != enabledFrame)
					{
						// don't fire callback when toggle is first enabled
						// specifically avoids issues where onConfirm.Invoke() fires before subscribers have subscribed, in OnEnable()
						onConfirm?.Invoke();
						onConfirmSecondary?.Invoke();

						onToggle?.Invoke(true);

						if (behavior == Behavior.Button)
						{
							// A group that forbids switching off would refuse the reset, so the
							// button logs and stays on.
							if (group != null && !group.allowSwitchOff)
							{
								Debug.LogError(name + " has behavior of type Button but is a assigned to a ToggleGroup with allowSwitchOff set to false", this);
								return;
							}

							// This re-enters OnToggleChanged with false, which plays the normal
							// trigger and fires onToggle(false). A press therefore yields
							// onToggle(true) followed by onToggle(false).
							isOn = false;
						}
					}

					if (behavior == Behavior.Toggle)
					{
						// In a focused ToggleButtonGroup, switching on moves the group's focus to
						// this toggle if it is not already selected.
						var toggleGroup = group as ToggleButtonGroup;
						if (toggleGroup != null && toggleGroup.isFocused)
						{
							if (toggleGroup.selectedToggle != this)
							{
								toggleGroup.Focus(this);
							}
							
							return;
						}
					}

					else
					{
						var buttonGroup = group as ToggleButtonGroup;
						// A Button that is not the selected toggle of a focused ToggleButtonGroup
						// clears the EventSystem selection after a press.
						if (buttonGroup == null || !buttonGroup.isFocused || buttonGroup.selectedToggle != this)
						{
							EventSystem.current.SetSelectedGameObject(null);
							return;
						}
					}

				}
				else
				{
					if (useAnimator)
						animator.SetTrigger(animationTriggers.normalTrigger);

					if (Time.frameCount != enabledFrame)
						onToggle?.Invoke(false);
				}
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			isSelected = true;
			onSelect?.Invoke();
			onSelectSecondary?.Invoke();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			isSelected = false;
			onDeselect?.Invoke();
			onDeselectSecondary?.Invoke();
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			// A control that is on gets no highlight callbacks.
			if (interactable && !isOn)
			{
				onHighlight?.Invoke();
				onHighlightSecondary?.Invoke();
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			if (interactable && !isOn)
			{
				onUnhighlight?.Invoke();
				onUnhighlightSecondary?.Invoke();
			}
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (interactable)
			{
				// isHoldActive tracks press to release while the control is interactable.
				isHoldActive = true;
				onHoldStart?.Invoke();
			}
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			if (interactable)
			{
				isHoldActive = false;
				onHoldRelease?.Invoke();
			}
		}

		public void ForceSelectAnimation()
		{
			// animator is set only by a play-mode OnEnable with an Animation transition; otherwise
			// this does nothing.
			if (animator != null)
				animator.SetTrigger(animationTriggers.selectedTrigger);
		}
	}
}
