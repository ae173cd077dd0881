/*
 * What Resource.SetMax does with the amount: keep it (clamping it to a smaller max), fill it to the
 * new max, or gain the amount that the max grew by.
 */
namespace Galnefen.GameDesign.Resources
{
	public enum ResourceMaxBehaviour { NoChange, FillToMax, GainDifference }
}
