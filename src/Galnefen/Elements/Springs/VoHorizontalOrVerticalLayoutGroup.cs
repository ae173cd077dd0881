/*
 * Lays children out in a row or a column. Along the layout axis the children follow each other
 * with spacing between them; across it each child fills the group. Sizes come from each child's
 * min, preferred and flexible sizes, and space left over goes to flexible children, or to every
 * child when childForceExpand is set for that axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.Elements.Springs
{
    public abstract class VoHorizontalOrVerticalLayoutGroup : VoLayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;

        bool ForceExpand(int axis) => axis == 0 ? childForceExpandWidth : childForceExpandHeight;

        /// <summary>
        /// Sums the children's sizes on the axis when it is the layout axis, or takes the largest
        /// of them when it is the other one.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float padding = axis == 0 ? this.padding.horizontal : this.padding.vertical;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            float totalMin = padding, totalPreferred = padding, totalFlexible = 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                float min = LayoutUtility.GetMinSize(rectChildren[i], axis);
                float preferred = Mathf.Max(min, LayoutUtility.GetPreferredSize(rectChildren[i], axis));
                float flexible = LayoutUtility.GetFlexibleSize(rectChildren[i], axis);
                if (ForceExpand(axis)) flexible = Mathf.Max(flexible, 1);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + padding, totalMin);
                    totalPreferred = Mathf.Max(preferred + padding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    float space = i > 0 ? spacing : 0;
                    totalMin += min + space;
                    totalPreferred += preferred + space;
                    totalFlexible += flexible;
                }
            }
            SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        /// <summary>
        /// Places and sizes the children on the axis from the totals CalcAlongAxis stored.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
            if (isVertical ^ (axis == 1))
            {
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    float min = LayoutUtility.GetMinSize(child, axis);
                    float preferred = Mathf.Max(min, LayoutUtility.GetPreferredSize(child, axis));
                    float flexible = ForceExpand(axis) ? Mathf.Max(1, LayoutUtility.GetFlexibleSize(child, axis)) : LayoutUtility.GetFlexibleSize(child, axis);
                    float childSize = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
                }
                return;
            }

            float pos = axis == 0 ? padding.left : padding.top;
            float totalMin = GetTotalMinSize(axis), totalPreferred = GetTotalPreferredSize(axis), totalFlexible = GetTotalFlexibleSize(axis);
            if (totalFlexible == 0 && totalPreferred < size)
            {
                pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));
            }
            float minToPreferred = totalMin == totalPreferred ? 0 : Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));
            float perFlexible = totalFlexible > 0 && size > totalPreferred ? (size - totalPreferred) / totalFlexible : 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                float min = LayoutUtility.GetMinSize(child, axis);
                float preferred = Mathf.Max(min, LayoutUtility.GetPreferredSize(child, axis));
                float flexible = ForceExpand(axis) ? Mathf.Max(1, LayoutUtility.GetFlexibleSize(child, axis)) : LayoutUtility.GetFlexibleSize(child, axis);
                float childSize = Mathf.Lerp(min, preferred, minToPreferred) + flexible * perFlexible;
                SetChildAlongAxis(child, axis, pos, childSize);
                pos += childSize + spacing;
            }
        }
    }
}
