/*
 * The toolbox job and the start: scene 0's toolbox starts the error, platform, input, text and
 * settings managers, settings come up from defaults, and InitializeScene moves on to scene 1,
 * which goes on to the main menu.
 */
using Galnefen.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galnefen.Tests
{
    public class ToolboxTests : HostTest
    {
        [Fact]
        public void BootSceneStartsManagersAndReachesTheMainMenu()
        {
            bool sceneOneLoaded = false;
            SceneManager.sceneLoaded += (scene, mode) => sceneOneLoaded |= scene.buildIndex == 1;
            MainMenuView menu = BootToMainMenu();

            Assert.True(sceneOneLoaded);
            Assert.Equal(ExampleScenes.MainMenuScene, SceneManager.GetActiveScene().name);
            Assert.Equal(ExampleScenes.Version, menu.versionField.text);
            Assert.Null(Object.FindObjectOfType<InitializeScene>());
            GalnefenToolbox toolbox = GalnefenToolbox.I;
            Assert.NotNull(toolbox.errorManager);
            Assert.Same(GalnefenInput.I, toolbox.input);
            Assert.Same(TextController.I, toolbox.text);
            Assert.Same(SettingsController.I, toolbox.settings);
            BaseSettings settings = Assert.IsType<ExampleSettings>(toolbox.settings.state);
            Assert.Equal(1f, settings.audio.masterLevel);
            // The toolbox and its managers survive the scene changes.
            Assert.True(toolbox.input.gameObject.activeInHierarchy);

            // A second input manager removes only itself.
            new GameObject("Input").AddComponent<GalnefenInput>();
            RunFrames(2);
            Assert.Empty(exceptions);
            Assert.Same(toolbox.input, GalnefenInput.I);
            Assert.True(UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled);
        }
    }
}
