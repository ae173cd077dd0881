/*
 * Holds an integer amount with an optional maximum, where a negative max means no limit, and
 * raises change events. Gain and Lose build a ResourceChangeRecord from the current amount and a
 * delta, take its resultAmount as the new amount and use its flags to decide which events fire;
 * SetAmount sets a target amount directly. SetMax and its helpers change the limit first, then
 * adjust the amount through SetAmount or Gain according to ResourceMaxBehaviour, and raise
 * onChangeMax last.
 */
using System;
using UnityEngine;

namespace Galnefen.GameDesign.Resources
{
	/// <summary>
	/// A generic x/y resource. Tracks amount, and changes to the maximum/minimum allowed amount.
	/// </summary>
	public class Resource
	{
		public int startAmount { get; private set; }
		public int amount { get; private set; }
		public int max { get; private set; }

		public bool canGoPastMax { get; set; }
		public bool canGoNegative { get; set; }

		public bool isAtMax => hasMax && amount == max;
		/// <summary>
		/// Tests for exactly zero, so a negative amount does not count as empty.
		/// </summary>
		public bool isEmpty => amount == 0;

		/// <summary>
		/// The constructor default of -1 means no maximum; a max of zero or more is a limit.
		/// </summary>
		public bool hasMax => max >= 0;
		/// <summary>
		/// Example: amount 3 with max 10 gives 0.3; the value is only a fraction of the limit when
		/// hasMax is true.
		/// </summary>
		public float percent => (float)amount / max;

		public Action<ResourceChangeRecord> onFirstGain;
		public Action<ResourceChangeRecord> onGain, onLose, onChangeAmount;
		public Action<int, int> onChangeMax;

		public Action<ResourceChangeRecord> onBecomeMax;
		public Action<ResourceChangeRecord> onBecomeZero;

		public Action<ResourceChangeRecord> onPushedMax;
		public Action<ResourceChangeRecord> onPushedZero;

		public Resource(int startAmount = 0, int max = -1, bool canGoPastMax = false, bool canGoNegative = false)
		{
			this.startAmount = startAmount;
			this.amount = startAmount;
			this.max = max;
			this.canGoPastMax = canGoPastMax;
			this.canGoNegative = canGoNegative;
		}

		/// <summary>
		/// Set the resource amount directly. Optionally clamps to min/max values.
		/// </summary>
		public void SetAmount(int newAmount)
		{
			if (amount == newAmount) { return; }

			var changeRecord = new ResourceChangeRecord(this, amount);
			changeRecord.resultAmount = newAmount;
			changeRecord.CalculateChangeAmount();
			amount = changeRecord.resultAmount;

			// Events
			onChangeAmount?.Invoke(changeRecord);
			// Unlike in Gain and Lose, onChangeAmount fires here before onGain or onLose, and
			// onFirstGain never fires.
			if (changeRecord.changeAmount > 0) { onGain?.Invoke(changeRecord); }
			if (changeRecord.changeAmount < 0) { onLose?.Invoke(changeRecord); }
			if (changeRecord.didBecomeMax) { onBecomeMax?.Invoke(changeRecord); }
			if (changeRecord.didPushMax) { onPushedMax?.Invoke(changeRecord); }
			if (changeRecord.didBecomeZero) { onBecomeZero?.Invoke(changeRecord); }
			if (changeRecord.didPushZero) { onPushedZero?.Invoke(changeRecord); }
		}

		/// <summary>
		/// Add to the resource.
		/// </summary>
		/// <returns>returns true if amount changed, false otherwise</returns>
		public bool Gain(int addAmount = 1)
		{
			// The record works out the result from the current amount and the delta.
			var changeRecord = new ResourceChangeRecord(this, amount, addAmount);

			// Return early if nothing changed
			if (changeRecord.startAmount == changeRecord.resultAmount) 
			{
				// When the amount did not change, only onPushedMax may still fire, so listeners
				// can see a gain that left the amount as it was.
				if (changeRecord.didPushMax) { onPushedMax?.Invoke(changeRecord); }
				return false; 
			}

			// Read before the amount changes: a first gain means the amount was exactly zero
			// beforehand.
			var firstGain = amount == 0;
			amount = changeRecord.resultAmount;

			// Events
			if (firstGain) { onFirstGain?.Invoke(changeRecord); }
			// Events fire in this order: onFirstGain, onGain, onChangeAmount, then the max events.
			onGain?.Invoke(changeRecord);
			onChangeAmount?.Invoke(changeRecord);
			if (changeRecord.didBecomeMax) { onBecomeMax?.Invoke(changeRecord); }
			if (changeRecord.didPushMax) { onPushedMax?.Invoke(changeRecord); }

			return true;
		}
		
		/// <summary>
		/// Subtract from the resource.
		/// </summary>
		/// <returns>returns true if amount changed, false otherwise</returns>
		public bool Lose(int spendAmount = 1)
		{
			// The spend goes to the record as a negative delta; Lose(3) passes -3.
			var changeRecord = new ResourceChangeRecord(this, amount, -spendAmount);

			// Return early if nothing changed
			if (changeRecord.startAmount == changeRecord.resultAmount)
			{
				if (changeRecord.didPushZero) { onPushedZero?.Invoke(changeRecord); }
				return false;
			}

			amount = changeRecord.resultAmount;

			// Events
			onLose?.Invoke(changeRecord);
			onChangeAmount?.Invoke(changeRecord);
			if (changeRecord.didBecomeZero) { onBecomeZero?.Invoke(changeRecord); }
			if (changeRecord.didPushZero) { onPushedZero?.Invoke(changeRecord); }

			return true;
		}
		
		/// <summary>
		/// Subtract the resource down to zero.
		/// </summary>
		/// <returns>returns true if amount changed, false otherwise</returns>
		public bool LoseAll()
		{
			// Spends the whole current amount, so at 0 nothing changes and it returns false.
			return Lose(amount);
		}

		/// <summary>
		/// Checks if the given amount can be subtracted from the resource.
		/// </summary>
		/// <returns>returns true if amount can be subtracted, false otherwise</returns>
		public bool CanAfford(int checkAmount)
		{
			// Compares the amount only and does not consider canGoNegative.
			return amount >= checkAmount;
		}

		/// <summary>
		/// Add to the maximum amount. If the resource is already at maximum, optionally gain all of the new resource.
		/// </summary>
		public void GainMax(int addAmount, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			// Adds to max as stored, so on a resource with no max (-1), GainMax(5) sets max to 4.
			SetMax(max + addAmount, changeBehaviour);
		}

		/// <summary>
		/// Subtract from the maximum amount. Clamps to a minimum of zero. If the resource is already at maximum, or just past it, optionally gain or lose some of the new resource.
		/// </summary>
		public void LoseMax(int loseAmount, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			// The floor at zero means LoseMax can never remove the limit; for example, max 3 with
			// LoseMax(5) gives 0.
			int newMax = Mathf.Max(max - loseAmount, 0);
			SetMax(newMax, changeBehaviour);
		}

		/// <summary>
		/// If the resource is already at maximum, or past it, choose what to do with the change in max. Otherwise NoChange will occur.
		/// </summary>
		public void SetMax(int newMax, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			int oldMax = max;
			// Max is set before the behaviour runs, so SetAmount and Gain see the new limit.
			max = newMax;

			switch (changeBehaviour)
			{
				case ResourceMaxBehaviour.NoChange:
					// Do nothing unless we need to clamp current amount down to a newMax smaller than the current amount
					if (hasMax && amount > max && !canGoPastMax)
					{
						SetAmount(max);
					}
					break;
				case ResourceMaxBehaviour.FillToMax:
					SetAmount(max);
					break;
				case ResourceMaxBehaviour.GainDifference:
					// Example: raising max from 10 to 15 calls Gain(5); a shrinking max only
					// clamps, as NoChange does.
					int changeAmount = newMax - oldMax;
					if (changeAmount > 0)
					{
						Gain(changeAmount);
					}
					else if (hasMax && amount > max && !canGoPastMax)
					{
						SetAmount(max);
					}
					break;
			}

			// Fires after any amount events, and only when the max actually changed.
			if(newMax != oldMax)
			{
				onChangeMax?.Invoke(oldMax, newMax);
			}
		}

		/// <summary>
		/// Gain enough resource to fill to maximum capacity, unless already past the maximum.
		/// </summary>
		public void FillToMax()
		{
			// An amount above max is kept when going past max is allowed; otherwise it is set to
			// max, which can lower it. Without a max there is nothing to fill to.
			if (!hasMax || (canGoPastMax && amount > max)) { return; }

			SetAmount(max);
		}

		public override string ToString()
		{
			if (!hasMax)
			{
				return $"({amount})";
			}
			else
			{
				return $"({amount}/{max})";
			}
		}

		/// <summary>
		/// Implicitly converts a ResourecValue into an int by returning the amount. (e.g. int wood = woodResource; instead of int wood = woodResource.amount)
		/// </summary>
		public static implicit operator int(Resource r)
		{
			return r.amount;
		}
	}
}
