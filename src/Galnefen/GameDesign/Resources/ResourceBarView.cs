/*
 * Shows a Resource as a bar whose fill is the RectTransform's anchorMax.x, clamped to the range 0
 * to 1. While the view is enabled and has a resource, each gain or loss starts a coroutine. The
 * coroutine moves the bar from its current fill to the resource's percent along an easing curve
 * and tints every colorTargets image from a gradient. animId lets a newer animation end an older
 * one.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.GameDesign.Resources
{
	/// <summary>
	/// View a resource with an x/y bar. Requires a "max" value.
	/// </summary>
	public class ResourceBarView : ResourceView
	{
		[Serializable]
		public class ChangeAnimation
		{
			public Gradient colorCurve;
			public float duration = 1f;
			public AnimationCurve movementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		}

		[Tooltip("PercentBar is controlled by AnchorMax.x")]
		public RectTransform percentBar;
		public ResourceLabelView label;
		public ChangeAnimation gainAnimation, loseAnimation, flashAnimation;
		public Image[] colorTargets;

		public Resource resource { get; private set; }
		public float percent { 
			get => percentBar.anchorMax.x;
			set => percentBar.anchorMax = new Vector2(Mathf.Clamp01(value), percentBar.anchorMax.y);
		}

		// Animation that can be interrupted
		private int animId = 0;

		#region Monobehaviour Lifecycle

		private void OnEnable()
		{
			StartListening();
			// Snaps the bar to the current value without animating.
			UpdateInstant();
		}

		private void OnDisable()
		{
			StopListening();
		}

		#endregion

		#region Private

		private void StartListening()
		{
			if (resource == null) { return; }

			resource.onGain += OnGainResource;
			resource.onLose += OnLoseResource;
		}

		private void StopListening()
		{
			if (resource == null) { return; }

			resource.onGain -= OnGainResource;
			resource.onLose -= OnLoseResource;
		}

		private void OnGainResource(ResourceChangeRecord record)
		{
			// Interrupt/Replace previous calls
			float endPercent = resource.percent;
			// Starts from the bar's current fill, so an interrupted animation carries on from
			// where it stopped.
			StartCoroutine(AnimateChangeCo(percent, endPercent, gainAnimation));
		}

		private void OnLoseResource(ResourceChangeRecord record)
		{
			// Interrupt previous calls
			float endPercent = resource.percent;
			StartCoroutine(AnimateChangeCo(percent, endPercent, loseAnimation));
		}

		private void UpdateInstant()
		{
			if (resource == null) { return; }

			percent = resource.percent;
		}

		private IEnumerator AnimateChangeCo(float startPercent, float endPercent, ChangeAnimation anim)
		{
			// Example: a second change raises animId from 1 to 2; the first coroutine sees the
			// mismatch after its next yield and stops, leaving the bar to the newer animation.
			animId++;
			int id = animId;

			float t = 0f;
			while(t < anim.duration)
			{
				t += Time.deltaTime;
				float tPercent = Mathf.Clamp01(t / anim.duration);
				float surfacePercent = anim.movementCurve.Evaluate(tPercent);
				percent = VoHelp.FreeLerp(startPercent, endPercent, surfacePercent); // We're allowed to overfill or underfill when animating
				Color c = anim.colorCurve.Evaluate(tPercent);
				foreach (var graphic in colorTargets)
				{
					graphic.color = c;
				}
				yield return null;

				// Break coroutine if we've started another animation
				if(id != animId)
				{
					yield break;
				}
			}
		}

		#endregion

		public override void Flash()
		{
			// The start and end are the same, so only the colors animate.
			StartCoroutine(AnimateChangeCo(percent, percent, flashAnimation));
		}

		public override void SetResource(Resource resource)
		{
			// This script requires a max point
			if (!resource.hasMax)
			{
				// Only logs an error; the resource is still attached.
				Debug.LogError("ResourceBarView can only display resources with max values!", this);
			}

			// Unsubscribes from the old resource before replacing it, so its events stop reaching
			// this view.
			if (this.resource != null) 
			{ 
				StopListening(); 
			}
			this.resource = resource;
			// A disabled view starts listening in OnEnable instead.
			if (isActiveAndEnabled) StartListening();

			UpdateInstant();

			label?.SetResource(resource);
		}

		public override void ClearResource()
		{
			label?.ClearResource();

			// Must run before resource is cleared, since StopListening does nothing once resource
			// is null.
			StopListening();
			resource = null;
		}
	}
}
