/*
 * The example game's main menu: continue loads the most recent save and load opens the save menu,
 * the two entries that MainMenuController leaves to each game.
 */
using Galnefen.SaveSystem;
using UnityEngine;

namespace Galnefen.Example
{
    public class ExampleMainMenuController : MainMenuController
    {
        public SaveMenuController saveMenu;

        public override async void OnClickContinue()
        {
            VoSave save = await VoSaveSystem.I.GetMostRecentLocalSave<VoSave>();
            Debug.Log(save == null ? "No save to continue" : "Loaded save " + save.metadata.name);
        }

        public override async void OnClickLoad()
        {
            VoSave save = await saveMenu.LoadSave<VoSave>();
            Debug.Log(save == null ? "Save menu closed" : "Loaded save " + save.metadata.name);
        }
    }
}
