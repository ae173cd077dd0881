/*
 * Stand-in for the Unity engine (not the engine itself): the UI components. Nothing is drawn;
 * selectables, toggles, groups, buttons, sliders and scroll views keep their state and raise their
 * events as the engine's do when the host sends them pointer and submit events. Layout runs only
 * when a rebuild is asked for.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string selectedTrigger = "Selected";
        public string disabledTrigger = "Disabled";
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        /// <summary>
        /// The transition and its triggers are kept but never played: unlike Unity, no change of
        /// state tints, swaps or triggers anything.
        /// </summary>
        public Transition transition = Transition.ColorTint;
        public AnimationTriggers animationTriggers = new AnimationTriggers();
        public Navigation navigation = Navigation.defaultNavigation;
        public Graphic targetGraphic;
        public bool interactable = true;
        protected bool isPointerInside, isPointerDown, hasSelection;

        /// <summary>
        /// Only the flag counts here; Unity also blocks interaction when a parent CanvasGroup does
        /// not allow it.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        /// <summary>
        /// Any pointer button is taken here and in the click handlers of Button and Toggle, where
        /// Unity reacts to the left button only.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { isPointerDown = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleGroup group
        {
            get => m_Group;
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    /// <summary>
    /// Unlike Unity's, this group never switches a toggle on by itself when it is enabled or
    /// started with none on and switch-off not allowed.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        protected List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A toggle that is not registered with the group is accepted here; Unity throws an
            // ArgumentException for it.
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false; else other.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.FindAll(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle toggle in m_Toggles.ToArray())
            {
                if (sendCallback) toggle.isOn = false; else toggle.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = oldAllowSwitchOff;
        }
    }

    /// <summary>
    /// Only setting the value moves it: unlike Unity's slider, pointer presses, drags and move
    /// events are not handled.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) newValue = Mathf.Round(newValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Plain fields here: setting value neither clamps it, raises an event nor scrolls
        /// anything, unlike Unity's Scrollbar.
        /// </summary>
        public float value;
        public float size = 1f;
    }

    /// <summary>The content is taken as anchored to the top left of the viewport, as scrolling lists are.</summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true, vertical = true;
        /// <summary>
        /// This has no effect in the stub, which handles no scroll-wheel or drag events, unlike
        /// Unity's ScrollRect.
        /// </summary>
        public float scrollSensitivity = 1f;
        public Scrollbar horizontalScrollbar, verticalScrollbar;

        RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        public float horizontalNormalizedPosition
        {
            get
            {
                float hidden = content.rect.width - viewRect.rect.width;
                return hidden <= 0f ? 0f : -content.anchoredPosition.x / hidden;
            }
            set
            {
                float hidden = Mathf.Max(0f, content.rect.width - viewRect.rect.width);
                content.anchoredPosition = new Vector2(-value * hidden, content.anchoredPosition.y);
                if (horizontalScrollbar != null) horizontalScrollbar.value = value;
            }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = content.rect.height - viewRect.rect.height;
                return hidden <= 0f ? 1f : 1f - content.anchoredPosition.y / hidden;
            }
            set
            {
                float hidden = Mathf.Max(0f, content.rect.height - viewRect.rect.height);
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * hidden);
                if (verticalScrollbar != null) verticalScrollbar.value = value;
            }
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// There is no scale mode or reference resolution, unlike Unity: this reads and writes the
        /// canvas's own factor, and reads 1 when there is no canvas.
        /// </summary>
        public float scaleFactor
        {
            get { Canvas c = GetComponent<Canvas>(); return c != null ? c.scaleFactor : 1f; }
            set { Canvas c = GetComponent<Canvas>(); if (c != null) c.scaleFactor = value; }
        }
    }

    /// <summary>Hits each raycast-target graphic under the canvas whose rectangle, placed at its position, holds the point.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Clears the list first, where Unity's raycaster only appends to it.
            resultAppendList.Clear();
            foreach (Graphic g in GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                Rect r = g.rectTransform.rect;
                Vector3 p = g.rectTransform.position;
                // The hit test leaves out rotation, scale and camera, and the results are not
                // sorted by depth, unlike Unity.
                Vector2 local = eventData.position - new Vector2(p.x, p.y);
                if (r.Contains(local)) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }

    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    /// <summary>A layout group sizes and places its active children; children report their current size as their preferred size.</summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
        protected List<RectTransform> rectChildren = new List<RectTransform>();
        readonly Vector2[] totalMin = new Vector2[1], totalPreferred = new Vector2[1], totalFlexible = new Vector2[1];

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            foreach (Transform child in transform)
            {
                // Unlike Unity, children marked to ignore layout are not left out.
                if (child is RectTransform rt && child.gameObject.activeInHierarchy) rectChildren.Add(rt);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public float GetTotalMinSize(int axis) => axis == 0 ? totalMin[0].x : totalMin[0].y;
        public float GetTotalPreferredSize(int axis) => axis == 0 ? totalPreferred[0].x : totalPreferred[0].y;
        public float GetTotalFlexibleSize(int axis) => axis == 0 ? totalFlexible[0].x : totalFlexible[0].y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0) { this.totalMin[0].x = totalMin; this.totalPreferred[0].x = totalPreferred; this.totalFlexible[0].x = totalFlexible; }
            else { this.totalMin[0].y = totalMin; this.totalPreferred[0].y = totalPreferred; this.totalFlexible[0].y = totalFlexible; }
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)childAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            float surplus = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        /// <summary>Places the child with its top-left corner pos along the axis from the group's top-left corner.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            Vector2 anchor = axis == 0 ? new Vector2(0f, rect.anchorMin.y) : new Vector2(rect.anchorMin.x, 1f);
            rect.anchorMin = anchor;
            rect.anchorMax = axis == 0 ? new Vector2(0f, rect.anchorMax.y) : new Vector2(rect.anchorMax.x, 1f);
            Vector2 sizeDelta = rect.sizeDelta;
            if (axis == 0) sizeDelta.x = size; else sizeDelta.y = size;
            rect.sizeDelta = sizeDelta;
            Vector2 p = rect.anchoredPosition;
            if (axis == 0) p.x = pos + size * rect.pivot.x;
            else p.y = -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = p;
        }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => GetSize(rect, axis, e => e.GetTotalMinSize(axis), 0f);
        /// <summary>
        /// Only an active layout group on the object counts; Unity reads every layout element on
        /// it, such as a LayoutElement or an Image.
        /// </summary>
        public static float GetPreferredSize(RectTransform rect, int axis) => GetSize(rect, axis, e => e.GetTotalPreferredSize(axis), axis == 0 ? rect.rect.width : rect.rect.height);
        public static float GetFlexibleSize(RectTransform rect, int axis) => GetSize(rect, axis, e => e.GetTotalFlexibleSize(axis), 0f);

        static float GetSize(RectTransform rect, int axis, Func<LayoutGroup, float> fromGroup, float otherwise)
        {
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            return group != null && group.isActiveAndEnabled ? fromGroup(group) : otherwise;
        }
    }

    public static class LayoutRebuilder
    {
        static readonly List<RectTransform> marked = new List<RectTransform>();

        /// <summary>Runs the layout passes now on the groups under the rectangle, inner groups first for sizes.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Only LayoutGroup components take part; in Unity every layout element and controller
            // under the root does, such as a ContentSizeFitter.
            LayoutGroup[] groups = layoutRoot.GetComponentsInChildren<LayoutGroup>();
            for (int i = groups.Length - 1; i >= 0; i--) groups[i].CalculateLayoutInputHorizontal();
            foreach (LayoutGroup g in groups) g.SetLayoutHorizontal();
            for (int i = groups.Length - 1; i >= 0; i--) groups[i].CalculateLayoutInputVertical();
            foreach (LayoutGroup g in groups) g.SetLayoutVertical();
            marked.Remove(layoutRoot);
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // Unity walks up to the outermost enclosing layout group and marks that; here only the
            // given rectangle is marked, so groups above it are not rebuilt.
            if (rect != null && !marked.Contains(rect)) marked.Add(rect);
        }

        /// <summary>Rebuilds what was marked, as the engine does before it draws a frame.</summary>
        internal static void RebuildMarked()
        {
            foreach (RectTransform rect in marked.ToArray()) if (rect != null) ForceRebuildLayoutImmediate(rect);
            marked.Clear();
        }

        internal static void Reset() => marked.Clear();
    }
}
