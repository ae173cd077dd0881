/*
 * Keeps every enabled canvas scaled from one shared scale factor and the current screen height,
 * and answers whether a screen point lands on UI. While enabled, each canvas adds itself to a
 * static list and subscribes to screen-size and scale-factor changes, so setting scaleFactor
 * rescales all of them at once. RaycastScreenPos walks that same list to test pointer hits.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Galnefen
{
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(GraphicRaycaster))]
    [RequireComponent(typeof(CanvasScaler))]
    public class GalnefenCanvas : MonoBehaviour
    {

        private static float _scaleFactor = 1;
        /// <summary>
        /// Setting this fires onScaleFactorChange even when the value has not changed, so every
        /// enabled canvas recomputes its scale.
        /// </summary>
        public static float scaleFactor
        {
            get => _scaleFactor;
            set
            {
                _scaleFactor = value;
                onScaleFactorChange?.Invoke();
            }
        }

        public static Action onScaleFactorChange;
        public static List<GalnefenCanvas> allCanvases = new List<GalnefenCanvas>();
        private static PointerEventData pointerData;
        private static EventSystem pointerEventSystem;
        private static List<RaycastResult> raycastResults = new List<RaycastResult>();
        private GraphicRaycaster _raycaster;
        
        protected GraphicRaycaster raycaster 
        { 
            get
            {
                if(_raycaster == null)
                {
                    _raycaster = GetComponent<GraphicRaycaster>();
                }
                return _raycaster;
            }
        }
        public CanvasScaler canvasScaler { get; private set; }

        // Settings

        //When enabled, this canvas applies changes to device scaling/zoom modifiers. When disabled, it uses a preset scale guideline.
        public bool scaleRelatively = true;

        [ShowIfBool("scaleRelatively")]
        //When the device has a screen (real) height equal to or larger than this, it uses the max scale zoom setting.
        public float maxHeight = 2160;

        [ShowIfBool("scaleRelatively")]
        //When the device has a screen (real) height equal to or lower than this, it uses the min scale zoom setting. 
        public float minHeight = 720;

        [ShowIfBool("scaleRelatively")]
        //This is the multiplier applied to the player's relative scale modifier at max height. 
        public float maxHeightScale = 1.3f;

        [ShowIfBool("scaleRelatively")]
        //This is the multiplier applied to the player's relative scale modifier at minimum height
        public float minHeightScale = 0.625f;

        private void Awake()
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }

        private void OnEnable()
        {
            allCanvases.Add(this);
            PlatformState.onChangeScreenSize += UpdateScale;
            onScaleFactorChange += UpdateScale;
            UpdateScale();
        }

        private void OnDisable()
        {
            allCanvases.Remove(this);
            PlatformState.onChangeScreenSize -= UpdateScale;
            onScaleFactorChange -= UpdateScale;
        }

        private void UpdateScale()
        {
            if (!scaleRelatively) return;

            float lerp = Mathf.Clamp01(VoHelp.Delerp(minHeight, maxHeight, Screen.height));
            // Mathf.Lerp turns the 0..1 height fraction into a multiplier between the two scales.
            // With scaleFactor 1, the default scales and a fraction of 0.5, this gives 1 × (0.625
            // + 0.675 × 0.5) = 0.9625.
            canvasScaler.scaleFactor = scaleFactor * Mathf.Lerp(minHeightScale, maxHeightScale, lerp);
            VoLayoutGroup.SetDirtyGlobal();
        }

        /// <summary>
        /// RaycastScreenPos skips canvases with this turned off, so their graphics never count as a
        /// hit.
        /// </summary>
        public bool blockPointers = true;

        /// <summary>
        /// Canvases are tested in the order they were enabled, and the method returns true as soon
        /// as any pointer-blocking canvas reports a raycast hit at the position. With no canvases,
        /// or no hits, it returns false. The shared PointerEventData is rebuilt only when
        /// EventSystem.current changes, so repeated calls reuse it instead of allocating.
        /// </summary>
        public static bool RaycastScreenPos(Vector2 screenPos)
        {
            raycastResults.Clear();
            if (allCanvases.Count > 0)
            {
                var eventSystem = EventSystem.current;
                if (pointerData == null || pointerEventSystem != eventSystem)
                {
                    pointerEventSystem = eventSystem;
                    pointerData = new PointerEventData(eventSystem);
                }
                pointerData.position = screenPos;
                foreach (var canvas in allCanvases)
                {
                    if (!canvas.blockPointers) continue;
                    canvas.raycaster.Raycast(pointerData, raycastResults);
                    if (raycastResults.Count > 0) return true;
                }
            }
            return false;
        }
    }
}
