/*
 * Records one change to a resource's amount as a start value, a clamped result and the effective
 * change. The three-argument constructor adds the change and clamps at once. The two-argument one
 * starts with the result equal to the start, so a caller sets resultAmount and then calls
 * CalculateChangeAmount to clamp it and derive the change. The did* flags read either the
 * unclamped sum or the clamped result.
 */
using UnityEngine;

namespace Galnefen.GameDesign.Resources
{
    public class ResourceChangeRecord
    {
        public Resource resource;
        public int startAmount, resultAmount, changeAmount;
        /// <summary>
        /// Uses the unclamped sum: start 8, change 5, max 10 gives 13 &gt; 10, so this is true even
        /// though resultAmount was clamped to 10.
        /// </summary>
        public bool didPushMax => resource.hasMax && startAmount + changeAmount > resource.max;
        public bool didPushZero => startAmount + changeAmount < 0;
        public bool didBecomeZero => resultAmount == 0;
        public bool didBecomeMax => resource.hasMax && resultAmount == resource.max;

        public ResourceChangeRecord(Resource resource, int startAmount)
        {
            this.resource = resource;
            this.startAmount = startAmount;
            resultAmount = startAmount;
        }

        public ResourceChangeRecord(Resource resource, int startAmount, int changeAmount)
        {
            this.resource = resource;
            this.startAmount = startAmount;
            this.changeAmount = changeAmount;
            resultAmount = startAmount + changeAmount;
            ClampResultAmount();
        }

        public void CalculateChangeAmount()
        {
            ClampResultAmount();
            changeAmount = resultAmount - startAmount;
        }

        /// <summary>
        /// The max cap applies only when the resource has a max and can't go past it; the zero
        /// floor applies only when negatives are disallowed.
        /// </summary>
        private void ClampResultAmount()
        {
            if (resource.hasMax && !resource.canGoPastMax && resultAmount > resource.max)
            {
                resultAmount = resource.max;
            }

            if (!resource.canGoNegative && resultAmount < 0)
            {
                resultAmount = 0;
            }
        }
    }
}
