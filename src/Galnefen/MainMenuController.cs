/*
 * Main menu logic that claims focus for the menu's buttons while enabled and routes each view
 * event to an overridable handler. New game loads the start scene in place of the current one,
 * settings waits for the settings menu to resolve, quit goes through the platform, and the debug
 * entry deliberately throws.
 */
using Galnefen.AssetManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Galnefen
{
    public class MainMenuController : AddressableMonoBehaviour
    {
        public MainMenuView view;
        public string startSceneName;

        public virtual void OnEnable()
        {
            ToggleButtonGroup.RegisterPendingFocus(view.buttonGroup);
            view.onClickContinue += OnClickContinue;
            view.onClickNewGame += OnClickNewGame;
            view.onClickLoad += OnClickLoad;
            view.onClickSettings += OnClickSettings;
            view.onClickQuit += OnClickQuit;
            view.onClickSocial += OnClickSocial;
            view.onClickDebug += OnClickDebug;
        }

        public virtual void OnDisable()
        {
            ToggleButtonGroup.UnregisterPendingFocus(view.buttonGroup);
            view.onClickContinue -= OnClickContinue;
            view.onClickNewGame -= OnClickNewGame;
            view.onClickLoad -= OnClickLoad;
            view.onClickSettings -= OnClickSettings;
            view.onClickQuit -= OnClickQuit;
            view.onClickSocial -= OnClickSocial;
            view.onClickDebug -= OnClickDebug;
        }

        public virtual void OnClickNewGame()
        {
            SceneManager.LoadScene(startSceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// Left empty, along with OnClickLoad, for subclasses to override.
        /// </summary>
        public virtual void OnClickContinue()
        {
        }

        public virtual void OnClickLoad()
        {
        }
       
        /// <summary>
        /// Waits first for the settings menu to be fetched, then for it to resolve.
        /// </summary>
        public virtual async void OnClickSettings()
        {
            await (await GalnefenToolbox.I.GetSettingsMenu()).Resolve();
        }

        public virtual void OnClickQuit()
        {
            GalnefenToolbox.I.platform.Quit();
        }

        public virtual void OnClickSocial(SocialLink social)
        {
            // Each known link opens its fixed page through Application.OpenURL, and any other
            // value does nothing.
            switch (social)
            {
                case SocialLink.Twitter: Application.OpenURL("http://studio.example/twitter"); break;
                case SocialLink.Discord: Application.OpenURL("http://studio.example/discord"); break;
            }
        }

        public virtual void OnClickDebug()
        {
            // The thrown message is made of thirty copies of the sentence below.
            string buildError = "";
            for (int x = 0; x < 30; x++)
            {
                buildError += "This is a test exception thrown from the menu! It should always be caught and displayed on the mint screen of death and the player should always be able to interact with it.";
            }
            throw new System.Exception(buildError); // test error catching works in preview and release builds
        }
    }
}
