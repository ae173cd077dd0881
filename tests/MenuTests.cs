/*
 * The menu jobs, driven as a player would from the example's main menu: new game, links, quit,
 * settings, the pause menu's branches and the alert menu's prompts.
 */
using System.Threading.Tasks;
using Galnefen.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// Each test boots the example's main menu and reaches every screen through named buttons, as a
    /// player would.
    /// </summary>
    public class MenuTests : HostTest
    {
        [Fact]
        public void MainMenuOpensLinksQuitsAndStartsANewGame()
        {
            BootToMainMenu();
            Click("Discord");
            // The Discord button opens this address.
            Assert.Equal("http://studio.example/discord", Application.lastOpenedURL);
            Click("Quit");
            // Quit is seen here only as the engine's quitRequested flag. Frames keep running, so
            // the same run can still start a new game.
            Assert.True(Engine.quitRequested);
            Click("NewGame");
            // Two frames are enough for the game scene to become active.
            RunFrames(2);
            Assert.Equal(ExampleScenes.GameScene, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SettingsOpensFromTheMainMenuAndBackResolvesIt()
        {
            BootToMainMenu();
            Click("Settings");
            // GetSettingsMenu is a task, and Await runs frames until it gives the controller.
            SettingsMenuController settings = Await(GalnefenToolbox.I.GetSettingsMenu());
            Assert.True(RunUntil(() => settings.view.isOpen));
            Click("Back");
            // "Back" must both finish the close animation and deactivate the view.
            Assert.True(RunUntil(() => settings.view.isClosed && !settings.view.isActiveAndEnabled));

            // Reopened, it switches categories with one open and no focus conflict logged.
            string error = null;
            // This handler keeps the last error logged while the categories switch. It is removed
            // before the check.
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Error) error = message; };
            Application.logMessageReceived += onLog;
            Click("Settings");
            Assert.True(RunUntil(() => settings.view.isOpen));
            Click("audio");
            Assert.True(RunUntil(() => settings.view.currentCategory == "audio" && settings.view.currentCategoryView.isOpen));
            RunFrames(10);
            Application.logMessageReceived -= onLog;
            Assert.Null(error);
            // Exactly one category view may be open after the switch.
            Assert.Single(settings.view.categoryViews, category => category.isOpen);
        }

        /// <summary>Starts a new game and presses its Pause button, as a player does, until the pause menu is open.</summary>
        PauseMenuController StartGameAndPause()
        {
            BootToMainMenu();
            Click("NewGame");
            // The two frames give the game scene time to load before its Pause button is clicked.
            RunFrames(2);
            Click("Pause");
            PauseMenuController pause = Await(GalnefenToolbox.I.GetPauseMenu());
            Assert.True(RunUntil(() => pause.view.isOpen));
            return pause;
        }

        [Fact]
        public void PauseResumesAndGoesToTheMainMenuAfterTheDiscardPrompt()
        {
            PauseMenuController pause = StartGameAndPause();
            Assert.True(GalnefenToolbox.I.isPaused);
            // Pausing stops game time, and resuming sets the time scale back to 1.
            Assert.Equal(0f, Time.timeScale);
            Click("Resume");
            Assert.True(RunUntil(() => !GalnefenToolbox.I.isPaused && Time.timeScale == 1f));

            Click("Pause");
            Assert.True(RunUntil(() => pause.view.isOpen));
            Click("MainMenu");
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Assert.True(RunUntil(() => alert.view.isOpen));
            // The alert's buttons are found by the labels the pause controller gives them.
            // Answering no leaves the pause menu open.
            Click(pause.unsavedAlertNo);
            Assert.True(RunUntil(() => !AlertMenuController.isActive));
            Assert.True(pause.view.isOpen);
            Click("MainMenu");
            Assert.True(RunUntil(() => alert.view.isOpen));
            // Agreeing to discard loads the main menu scene and restores the time scale to 1.
            Click(pause.unsavedAlertYes);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == ExampleScenes.MainMenuScene));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void CustomPauseButtonEndsThePauseWithItsRequestAfterThePrompt()
        {
            PauseMenuController pause = StartGameAndPause();
            Click("Restart");
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Assert.True(RunUntil(() => alert.view.isOpen));
            Click(pause.unsavedAlertYes);
            Assert.True(RunUntil(() => !GalnefenToolbox.I.isPaused));
            // A custom button ends the pause with a Custom request that carries its own name.
            Assert.Equal(UnpauseType.Custom, pause.unpauseRequest.type);
            Assert.Equal("Restart", pause.unpauseRequest.customType);
        }

        [Fact]
        public void AlertReturnsTheChosenOptionAndTheTimerDeclines()
        {
            BootToMainMenu();
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Task<int> options = alert.PromptOptions("Pick", "One of three", "Red", "Green", "Blue");
            RunFrames(20);
            Click("Green");
            // Options are counted from zero, so "Green" is 1.
            Assert.Equal(1, Await(options));

            Task<bool> confirm = alert.PromptConfirm("Sure?", "Yes or no");
            RunFrames(20);
            // Escape declines the confirm prompt, so it resolves to false.
            Press("escape");
            Assert.False(Await(confirm));

            Task<bool> timer = alert.PromptConfirmTimer("Keep?", "Reverts soon", 1);
            // Left untouched, the timed prompt resolves to false within RunUntil's five-second
            // limit.
            Assert.False(Await(timer));
        }
    }
}
