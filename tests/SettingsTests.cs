/*
 * The settings jobs from the example's main menu: the controller loads and applies saved settings,
 * the menu's option views edit a bool, a dropdown, a toggle list and a slider, apply saves them,
 * leaving with unapplied changes prompts, defaults restore, and a declined resolution reverts.
 */
using System.IO;
using Galnefen.Example;
using Galnefen.SaveSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// Each test drives the example's menus through the HostTest helpers, then checks the live
    /// settings through settings and what was written to disk through SavedSettings.
    /// </summary>
    public class SettingsTests : HostTest
    {
        /// <summary>
        /// The getter runs on every access, so after Defaults or a declined resolution it reflects
        /// whatever state object the controller holds at that moment; the cast throws if that state
        /// is not ExampleSettings.
        /// </summary>
        ExampleSettings settings => (ExampleSettings)SettingsController.I.state;

        ExampleSettings SavedSettings()
        {
            // Assert.Single fails when the Settings folder holds no file or more than one, so each
            // test expects exactly one save file, and every call rereads it so checks after Apply
            // see the latest write.
            string file = Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "Settings")));
            return (ExampleSettings)Unity.Serialization.Json.JsonSerialization.FromJson<SettingsSave>(File.ReadAllText(file)).state;
        }

        /// <summary>
        /// Boots to the main menu, opens the settings menu and waits on both conditions, so clicks
        /// made afterwards land on the opened category's view rather than on a view still opening.
        /// </summary>
        void OpenSettings(string category)
        {
            BootToMainMenu();
            Click("Settings");
            SettingsMenuController menu = Await(GalnefenToolbox.I.GetSettingsMenu());
            Assert.True(RunUntil(() => menu.view.isOpen));
            Click(category);
            Assert.True(RunUntil(() => menu.view.currentCategory == category && menu.view.currentCategoryView.isOpen));
        }

        [Fact]
        public void ControllerLoadsSavedSettingsAndAppliesThem()
        {
            // Starting from defaults keeps every untouched field valid; only the changed ones show
            // that loading happened, and the save is written before booting so the controller
            // finds it at startup.
            ExampleSettings saved = new ExampleSettings();
            saved.ResetToDefaults();
            saved.graphics.uiScale = 1.5f;
            saved.graphics.displayMode = DisplayMode.Windowed;
            saved.graphics.resolutionX = 1280;
            saved.graphics.resolutionY = 720;
            saved.game.difficulty = 2;
            Await(VoSaveSystem.I.SaveSettings(saved));

            BootToMainMenu();
            Assert.Equal(2, settings.game.difficulty);
            // Each applied value is checked where it takes effect: the canvas scale, the screen
            // width and the full-screen mode, not just the loaded state.
            Assert.Equal(1.5f, GalnefenCanvas.scaleFactor);
            Assert.Equal(1280, Screen.width);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        }

        [Fact]
        public void BoolDropdownAndSliderChangesAreSavedOnApply()
        {
            OpenSettings("game");
            Click("SubtitlesOff");
            Click("DifficultyDropdown");
            Click("Hard");
            // The edits mark the game group dirty before anything is saved; only Apply writes them
            // to the file.
            Assert.True(settings.game.isDirty);
            Click("ApplyChanges");
            Assert.False(SavedSettings().game.subtitles);
            // Together with the later checks this gives the dropdown's numbers: Easy is 0, Normal
            // 1 and Hard 2.
            Assert.Equal(2, SavedSettings().game.difficulty);

            Click("graphics");
            SliderToggleButton scale = Example.Program.FindButton("UIScale").GetComponentInChildren<SliderToggleButton>();
            // Setting the slider directly skips clicking; the asserts below show its maximum
            // stands for a UI scale of 2.
            scale.slider.value = scale.slider.maxValue;
            // Apply becomes usable on the frame after the change.
            RunFrames(1);
            Click("ApplyChanges");
            // The new scale reaches the canvas only after some frames, hence polling instead of a
            // direct check.
            Assert.True(RunUntil(() => GalnefenCanvas.scaleFactor == 2f));
            Assert.Equal(2f, SavedSettings().graphics.uiScale);
            // The main menu's canvas: 1080 lines high sits 0.25 of the way from 720 to 2160.
            CanvasScaler menuScaler = Object.FindObjectOfType<MainMenuView>().GetComponent<CanvasScaler>();
            // Worked number: Mathf.Lerp(0.625, 1.3, 0.25) is 0.625 + 0.675 × 0.25 = 0.79375, times
            // the UI scale 2 gives 1.5875, compared to three decimals.
            Assert.Equal(2f * Mathf.Lerp(0.625f, 1.3f, 0.25f), menuScaler.scaleFactor, 3);

            // Fewer decimals keep the chosen value, cut to the new step.
            scale.value = 1.25f;
            scale.decimalPlaces = 1;
            Assert.Equal(1.2f, scale.value);
        }

        [Fact]
        public void AnOptionGivenNoStateAndAKeyNamingNoFieldOnlyLog()
        {
            OpenSettings("game");
            SettingsOptionView difficulty = Example.Program.FindButton("Difficulty").GetComponent<SettingsOptionView>();
            // Record.Exception returns null only when SetState(null) throws nothing.
            Assert.Null(Record.Exception(() => difficulty.SetState(null)));
            // A key with no matching field reads as 0 instead of throwing.
            Assert.Equal(0, settings.game.GetInt("speed"));
        }

        [Fact]
        public void LeavingWithUnappliedChangesPromptsAndDefaultsRestore()
        {
            OpenSettings("game");
            Click("SubtitlesOff");
            Click("Back");
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Assert.True(RunUntil(() => alert.view.isOpen));
            Click("Discard");
            Assert.True(RunUntil(() => !AlertMenuController.isActive));
            // Discard drops the unapplied change, so subtitles are back on as before the click.
            Assert.True(settings.game.subtitles);

            OpenSettings("game");
            Click("DifficultyDropdown");
            Click("Easy");
            Click("ApplyChanges");
            Assert.Equal(0, SavedSettings().game.difficulty);
            // Defaults both resets the live state and writes the file, as the two following checks
            // show, and the dropdown's label follows to Normal.
            Click("Defaults");
            Assert.Equal(1, settings.game.difficulty);
            Assert.Equal(1, SavedSettings().game.difficulty);
            Assert.Equal("Normal", Example.Program.FindButton("DifficultyDropdown").GetComponentInChildren<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void ResolutionIsKeptWhenConfirmedAndRevertedWhenDeclined()
        {
            OpenSettings("graphics");
            // The alert controller is fetched before Apply so its view can be polled once the
            // confirmation opens.
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Click("ResolutionDropdown");
            Click("1280 x 720 (16:9)");
            Click("ApplyChanges");
            // The new resolution is on screen straight after Apply, before the player confirms it.
            Assert.Equal(1280, Screen.width);
            Assert.True(RunUntil(() => alert.view.isOpen));
            Click("Yes");
            Assert.True(RunUntil(() => !AlertMenuController.isActive));
            Assert.Equal(1280, SavedSettings().graphics.resolutionX);

            Click("ResolutionDropdown");
            Click("1600 x 900 (16:9)");
            Click("ApplyChanges");
            Assert.Equal(1600, Screen.width);
            Assert.True(RunUntil(() => alert.view.isOpen));
            Click("No");
            // Declining returns to the last confirmed resolution, 1280, not to the default, and
            // the live state follows.
            Assert.True(RunUntil(() => Screen.width == 1280));
            Assert.Equal(1280, settings.graphics.resolutionX);
        }

        [Fact]
        public void ResolutionChoicesStackAndTheCurrentOneIsScrolledIntoView()
        {
            OpenSettings("graphics");
            Click("ResolutionDropdown");
            // Array.Find returns the first list whose object is active, the one the dropdown just
            // opened; with none it returns null and the next line throws.
            DropdownToggleButtonChoices choices = System.Array.Find(Object.FindObjectsOfType<DropdownToggleButtonChoices>(), c => c.gameObject.activeInHierarchy);
            ToggleButton[] items = choices.buttonGroup.GetComponentsInChildren<ToggleButton>();
            Assert.Equal(3, items.Length);
            // Each choice must sit at least its own height below the one before, so no two
            // overlap.
            for (int i = 1; i < items.Length; i++)
                Assert.True(items[i].transform.localPosition.y <= items[i - 1].transform.localPosition.y - ((RectTransform)items[i].transform).rect.height);
            // 1920 x 1080, the current one, is last: the list is scrolled to its bottom.
            ScrollRect scroll = choices.scrollHelper.GetComponent<ScrollRect>();
            // In ScrollRect's normalized position 0 is the bottom and 1 the top.
            Assert.Equal(0f, scroll.verticalNormalizedPosition, 2);

            Click("1280 x 720 (16:9)");
            Click("ResolutionDropdown");
            // After 1280 x 720 is chosen, reopening scrolls to the top, where that choice sits.
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);
        }
    }
}
