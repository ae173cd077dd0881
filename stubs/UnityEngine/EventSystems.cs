/*
 * Stand-in for the Unity engine (not the engine itself): the event system. It keeps the current
 * selection and tells the old and new selected objects through their select handlers; the host
 * raises pointer, move and submit events on objects with Send.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem; }
        internal EventSystem currentInputModule;
        /// <summary>
        /// This property is read-only here. Unity's selectedObject also has a setter that selects
        /// through SetSelectedGameObject.
        /// </summary>
        public GameObject selectedObject => currentInputModule != null ? currentInputModule.currentSelectedGameObject : null;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public bool isValid => gameObject != null;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[0] : null; }
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject;
        bool selecting;

        protected override void OnEnable() { systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == currentSelectedGameObject) return;
                GameObject old = currentSelectedGameObject;
                // The new object is already current when OnDeselect runs on the old one. Unity
                // sends OnDeselect first and only then changes the selection.
                currentSelectedGameObject = selected;
                if (old != null) Send<IDeselectHandler>(old, h => h.OnDeselect(pointer));
                if (selected != null) Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally { selecting = false; }
        }

        /// <summary>Calls the handler on each enabled component of the object that has it.</summary>
        public static bool Send<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
        {
            bool any = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                // A handler that throws here ends the loop and the exception reaches the caller.
                // Unity's ExecuteEvents logs the exception and goes on to the next handler.
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) { call(handler); any = true; }
            }
            return any;
        }

        internal static void Reset() => systems.Clear();
    }
}
