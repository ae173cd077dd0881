/*
 * The example game's settings: the base graphics and audio categories plus a game category with a
 * bool (subtitles) and an int picked from a dropdown (difficulty). The initializer gives the
 * settings controller this state when no settings file exists yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen.Example
{
    [Serializable]
    public class ExampleSettings : BaseSettings
    {
        public ExampleGameSettings game = new ExampleGameSettings();

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();
            game.ResetToDefaults();
        }
    }

    [Serializable]
    public class ExampleGameSettings : SettingsState
    {
        public bool subtitles;
        public int difficulty;

        public override void ResetToDefaults()
        {
            subtitles = true;
            difficulty = 1;
        }
    }

    public class ExampleSettingsInitializer : SettingsStateInitializer
    {
        public override SettingsState CreateFreshSettingsFile()
        {
            return new ExampleSettings();
        }
    }

    /// <summary>Gives its dropdown the choices the game names, as a game's option script would.</summary>
    public class ExampleDropdownChoices : MonoBehaviour
    {
        public string[] choices;

        void Awake()
        {
            GetComponent<DropdownToggleButton>().SetChoices(new List<string>(choices));
        }
    }
}
