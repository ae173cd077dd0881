/*
 * Keeps one persistent instance that sets the target frame rate, drives PlatformState every frame
 * and reacts to its gamepad and mouse change events. A second instance destroys itself in Awake.
 * When a gamepad is in use the screen is kept awake, and when the mouse is not in use the cursor
 * is hidden, each behind its own toggle.
 */
using Galnefen.AssetManagement;
using UnityEngine;

namespace Galnefen
{
    public class PlatformController : AddressableMonoBehaviour
    {
        public static PlatformController I;
        
        public int targetFramerate = 60;
        
        [Header("Controller Behavior")]
        public bool controllersHideMouse = true;
        public bool controllersDisableSleep = true;

        public bool isHidingCursor { get; private set; } 

        void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            DontDestroyOnLoad(gameObject);
            
            // Static PlatformState values are set up here because Unity runs Awake before OnEnable
            // starts the listeners.
            PlatformState.InitializeStaticValues();
            Application.targetFrameRate = targetFramerate;
        }

        private void OnEnable()
        {
            PlatformState.StartListeners();
            PlatformState.onChangePrimaryInput += OnChangeGamepad;
            PlatformState.onChangePrimaryInput += OnChangeMouse;
        }

        private void OnDisable()
        {
            PlatformState.StopListeners();
            PlatformState.onChangePrimaryInput -= OnChangeGamepad;
            PlatformState.onChangePrimaryInput -= OnChangeMouse;
        }

        private void Update()
        {
            PlatformState.Update();
        }
        
        void OnChangeGamepad()
        {
            if (controllersDisableSleep)
            {
                // -2 = System, -1 = Never
                Screen.sleepTimeout = PlatformState.isUsingGamepad ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
            }
        }

        void OnChangeMouse()
        {
            if (controllersHideMouse)
            {
                // isHidingCursor is updated only while controllersHideMouse is true; otherwise it
                // keeps its last value.
                isHidingCursor = !PlatformState.isUsingMouse;
                Cursor.visible = !isHidingCursor;
            }
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}
