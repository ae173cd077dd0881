using Galnefen.AssetManagement;
using Galnefen.SaveSystem;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    public class SettingsController : AddressableMonoBehaviour
    {
        public static SettingsController I;

        public Action<SettingsState> onChangedState;
        public Action<SettingsMenuController> onSummonMenu;
        public Action<SettingsMenuController> onDismissMenu;
        public SettingsStateInitializer initializer;

        /// <summary>
        /// False until Initialize assigns a state; reads of state or GetSettings before then see
        /// null.
        /// </summary>
        public bool isReady => state != null;
        public SettingsMenuController menu { get; private set; }
        SettingsState _state;
        public SettingsState state
        {
            get => _state;
            set
            {
                // A null value is logged but still stored, and listeners are still invoked with
                // it.
                if (value == null)
                {
                    Debug.LogError("Cannot set a null state to SettingsState!");
                }

                _state = value;
                onChangedState?.Invoke(_state);
            }
        }

        void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            // Only the live singleton clears I, so a destroyed duplicate leaves it in place.
            if (I == this)
            {
                I = null;
            }
        }

        async void Start()
        {
            await Initialize();
        }

        async Task Initialize()
        {
            Debug.Log("Loading settings...");
            SettingsState loadedState = await VoSaveSystem.I.LoadSettings();
            if (loadedState == null)
            {
                Debug.Log("No settings manifest found! Starting from default settings.");
                loadedState = initializer.CreateFreshSettingsFile();
                loadedState.ResetToDefaults();
            }

            if (loadedState == null)
            {
                Debug.LogError("Failed to initialize settings!");
            }
            state = loadedState;
        }

        public void RegisterMenu(SettingsMenuController menu)
        {
            if (this.menu != null)
            {
                Debug.LogError($"Trying to register settings menu '{this.menu}', but one is already registered?", menu);
            }
            this.menu = menu;
            this.menu.onSettingsChanged += OnSettingsChanged;
            onSummonMenu?.Invoke(menu);
        }

        public void UnregisterMenu(SettingsMenuController menu)
        {
            if (this.menu != menu)
            {
                Debug.LogError($"Trying to unregister settings menu '{this.menu}', but it was never registered?", menu);
            }
            // Unsubscribes from the registered menu rather than the argument, then raises
            // onDismissMenu with the argument.
            if (this.menu != null) this.menu.onSettingsChanged -= OnSettingsChanged;
            this.menu = null;
            onDismissMenu?.Invoke(menu);
        }

        void OnSettingsChanged()
        {
            onChangedState?.Invoke(state);
        }

        public static T GetSettings<T>() where T : SettingsState
        {
            // Uses as, so a state of another type yields null instead of throwing.
            return I.state as T;
        }
    }
}
