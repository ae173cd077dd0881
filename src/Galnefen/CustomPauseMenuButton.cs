/*
 * Turns a button press into an unpause request of the configured type, but only once the pause
 * menu's discard-unsaved-changes prompt agrees.
 */
using UnityEngine;
using Galnefen.Attributes;

namespace Galnefen
{
    public class CustomPauseMenuButton : MonoBehaviour {

        [SerializeField]
        [Cached]
        ToggleButton button;

        [SerializeField]
        string unpauseRequestType;

        [SerializeField]
        [Cached(CacheMode.IncludeParents)]
        PauseMenuController pauseMenuController;

        void OnEnable() {
            button.onConfirm += OnConfirm;
        }
        void OnDisable() {
            button.onConfirm -= OnConfirm;
        }

        async void OnConfirm() {
            // Ignores presses when the pause menu isn't open or another unpause request is already
            // pending, so a pending request can't be replaced by a second one.
            if(!PauseMenuController.isActive || pauseMenuController.unpauseRequest.type != UnpauseType.None) {
                return; 
            }
            try {
                if(await pauseMenuController.PromptDiscardUnsavedChanges()) {
                    pauseMenuController.unpauseRequest = new UnpauseRequest(unpauseRequestType);
                }
            } catch(System.Exception e) { AsyncUtils.HandleException(e); }
        }
    }
}
