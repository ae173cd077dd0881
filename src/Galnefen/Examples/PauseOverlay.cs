/*
 * Example that pauses when the toggle button confirms: it fetches the pause menu, sets the time
 * scale to zero, waits until the menu resolves the pause and then restores the time scale to one.
 */
using UnityEngine;


namespace Galnefen.Examples
{
    public class PauseOverlay : MonoBehaviour
    {
        public ToggleButton pauseButton;

        void OnEnable()
        {
            pauseButton.onConfirm += Pause;
        }

        void OnDisable()
        {
            pauseButton.onConfirm -= Pause;
        }

        async void Pause()
        {
            var menu = await GalnefenToolbox.I.GetPauseMenu();

            Time.timeScale = 0f; // Manual pause for testing. Not recommended in real project.

            await menu.ResolvePause(true);

            Time.timeScale = 1f; // Manual pause for testing. Not recommended in real project.
            
            Debug.Log($"Done Pausing");
        }
    }
}
