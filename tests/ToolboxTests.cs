/*
 * The toolbox job: the boot object starts the error, platform, input, text and settings managers,
 * settings come up from defaults, and the boot scene moves on to the next scene once it is ready.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galnefen.Tests
{
    public class ToolboxTests : HostTest
    {
        [Fact]
        public void BootSceneStartsManagersAndLoadsTheNextScene()
        {
            bool menuLoaded = false;
            Engine.RegisterScene(0, "0_Init", () =>
            {
                Object.Instantiate(CreateToolbox());
                new GameObject("Init").AddComponent<InitializeScene>();
            });
            Engine.RegisterScene(1, "1_Next", () => menuLoaded = true);
            SceneManager.LoadScene(0);

            Assert.True(Engine.RunUntil(() => menuLoaded));
            GalnefenToolbox toolbox = GalnefenToolbox.I;
            Assert.NotNull(toolbox.errorManager);
            Assert.Same(GalnefenInput.I, toolbox.input);
            Assert.Same(TextController.I, toolbox.text);
            Assert.Same(SettingsController.I, toolbox.settings);
            BaseSettings settings = Assert.IsType<BaseSettings>(toolbox.settings.state);
            Assert.Equal(1f, settings.audio.masterLevel);
            // The toolbox and its managers survive the scene change.
            Assert.True(toolbox.input.gameObject.activeInHierarchy);
        }
    }
}
