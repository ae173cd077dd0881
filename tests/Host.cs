/*
 * Test host: builds the toolbox prefab with its managers, as the game's scenes and prefabs would,
 * and runs the engine stand-in's frames. Every test starts from a fresh player and data folder.
 */
using System;
using System.IO;
using Galnefen;
using Galnefen.AssetManagement;
using Galnefen.SaveSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Galnefen.Tests
{
    public abstract class HostTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "galnefen-tests-" + Guid.NewGuid().ToString("N"));
        protected Keyboard keyboard;
        protected InputActionAsset actions;

        protected HostTest()
        {
            Engine.Reset();
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            keyboard = InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
        }

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }

        /// <summary>A UI action map with confirm (enter), cancel (escape) and navigate (arrows).</summary>
        protected InputActionAsset CreateActions()
        {
            InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap ui = asset.AddActionMap("UI");
            ui.AddAction("Confirm", InputActionType.Button, "<Keyboard>/enter");
            ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
            ui.AddAction("Navigate").AddCompositeBinding("2DVector",
                ("up", "<Keyboard>/upArrow", null), ("down", "<Keyboard>/downArrow", null),
                ("left", "<Keyboard>/leftArrow", null), ("right", "<Keyboard>/rightArrow", null));
            ui.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton");
            ui.AddAction("RightClick", InputActionType.Button, "<Mouse>/rightButton");
            ui.AddAction("Drag", InputActionType.Button, "<Mouse>/leftButton");
            ui.AddAction("Point", InputActionType.Value, "<Mouse>/position");
            return asset;
        }

        protected static T Prefab<T>(string name) where T : Component
        {
            return Engine.CreatePrefab(name).AddComponent<T>();
        }

        /// <summary>The toolbox prefab and its manager prefabs, wired as in the inspector.</summary>
        protected GalnefenToolbox CreateToolbox()
        {
            GalnefenToolbox toolbox = Prefab<GalnefenToolbox>("Toolbox");
            toolbox.errorManagerPrefab = Prefab<ErrorController>("ErrorManager");
            toolbox.errorManagerPrefab.errorMenuReference = new AssetReferenceErrorMenu("error-menu");
            toolbox.platformManagerPrefab = Prefab<PlatformController>("PlatformManager");

            GameObject inputPrefab = Engine.CreatePrefab("InputManager");
            actions = CreateActions();
            inputPrefab.AddComponent<PlayerInput>().actions = actions;
            toolbox.inputManagerPrefab = inputPrefab.AddComponent<GalnefenInput>();
            GalnefenInput.NavigationScheme scheme = new GalnefenInput.NavigationScheme
            {
                name = "Keyboard", confirm = "Confirm", cancel = "Cancel", navigateAxis = "Navigate",
                navigationType = GalnefenInput.NavigationScheme.NavigationType.Axis,
            };
            toolbox.inputManagerPrefab.navigationSchemes = new[] { scheme };

            toolbox.textManagerPrefab = Prefab<TextController>("TextManager");
            toolbox.textManagerPrefab.replacementData = new StringReplacementData[0];
            toolbox.textManagerPrefab.controllerGlyphs = new System.Collections.Generic.List<ControllerGlyphMap>();

            toolbox.settingsPrefab = Prefab<SettingsController>("SettingsManager");
            toolbox.settingsPrefab.initializer = toolbox.settingsPrefab.gameObject.AddComponent<SettingsStateInitializer>();
            return toolbox;
        }

        /// <summary>Instantiates the toolbox as the boot scene does and runs frames until it is ready.</summary>
        protected GalnefenToolbox StartToolbox()
        {
            GalnefenToolbox toolbox = UnityEngine.Object.Instantiate(CreateToolbox());
            Assert.True(Engine.RunUntil(() => toolbox.isReady), "the toolbox never became ready");
            return toolbox;
        }

        protected void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }
    }
}
