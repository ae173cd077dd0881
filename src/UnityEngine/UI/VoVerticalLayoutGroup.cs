/*
 * Arranges child elements in a vertical column by routing each of Unity's four layout callbacks to
 * the base class's axis helpers. It passes axis 0 for the horizontal passes and axis 1 for the
 * vertical passes, with the same true flag on every call.
 */
using Galnefen.Elements.Springs;

namespace UnityEngine.UI
{
    /// <summary>
    /// A version of VerticalLayoutGroup built on VoHorizontalOrVerticalLayoutGroup.
    /// </summary>
    [AddComponentMenu("Layout/Vo Vertical Layout Group", 151)]
    public class VoVerticalLayoutGroup : VoHorizontalOrVerticalLayoutGroup
    {
        protected VoVerticalLayoutGroup()
        {}

        /// <summary>
        /// Called by the layout system to calculate the horizontal size of the layout.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            // The base call runs only in the horizontal pass. Unity's layout system calculates
            // horizontal input before vertical, so whatever the base sets up is already in place
            // when CalculateLayoutInputVertical runs.
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        /// <summary>
        /// Called by the layout system to calculate the vertical size of the layout.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        /// <summary>
        /// Called by the layout system to set the horizontal aspects of the layout.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        /// <summary>
        /// Called by the layout system to set the vertical aspects of the layout.
        /// </summary>
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }
}
