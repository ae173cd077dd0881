/*
 * While a gamepad is in use, moves the sibling ScrollRect each frame by menuAction's vector,
 * scaled by the ScrollRect's sensitivity and sensitivityMultiplier.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
    [RequireComponent(typeof(ScrollRect))]
    public class ControllerScroller : MonoBehaviour
    {
        public string menuAction = "UI/ScrollWheel";
        public float sensitivityMultiplier = 1f;

        private ScrollRect scrollRect;

        private void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
        }

        private void Update()
        {
            if(!PlatformState.isUsingGamepad)
            {
                return;
            }

            var scrollInput = GalnefenInput.I.GetActionVector(menuAction);
            Vector2 contentSize = scrollRect.content.sizeDelta;
            // Dividing by content size turns the step into a normalized fraction: stick y 1,
            // sensitivity 1 and a content height of 500 move 0.002 per frame. A zero size gives a
            // non-finite value, which the checks below set to zero.
            Vector2 scroll = scrollInput * scrollRect.scrollSensitivity * sensitivityMultiplier / contentSize;

            if(!scrollRect.horizontal || contentSize.x == 0)
            {
                scroll.x = 0;
            }

            if (!scrollRect.vertical || contentSize.y == 0)
            {
                scroll.y = 0;
            }

            scrollRect.normalizedPosition += scroll;
        }
    }
}
