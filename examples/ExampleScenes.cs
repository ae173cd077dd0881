/*
 * The example game's scenes and prefabs, built in code where a game keeps them in scene and prefab
 * files: boot scene 0 (the toolbox and InitializeScene), scene 1 (goes on to the main menu), the
 * main menu scene with its save menu, a game scene with a pause button, and the alert, settings, pause and error menus
 * that the toolbox and error manager load as addressables.
 */
using System.Collections.Generic;
using System.Reflection;
using Galnefen.AssetManagement;
using Galnefen.Examples;
using Galnefen.Localization;
using Galnefen.SaveSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Galnefen.Example
{
    /// <summary>
    /// Builds the example's whole scene graph in code. Boot registers prefab assets under string
    /// keys and scene builders under build indices, and the Create and Build helpers wire
    /// components together the way an inspector would, including private fields set through
    /// reflection.
    /// </summary>
    public static class ExampleScenes
    {
        /// <summary>
        /// This one string is both the name registered for build index 2 and the toolbox's
        /// mainMenuScene, so both refer to the same scene.
        /// </summary>
        public const string MainMenuScene = "2_MainMenu";
        /// <summary>
        /// Registered as the name of build index 3 and given to the main menu controller as its
        /// startSceneName.
        /// </summary>
        public const string GameScene = "3_Game";
        /// <summary>
        /// Copied into BuildData.buildVersion, which Boot registers under the "BuildData" key.
        /// </summary>
        public const string Version = "example-1.0";

        /// <summary>Registers the scenes and assets and loads scene 0, as the player does at launch.</summary>
        public static void Boot()
        {
            // Created as a plain ScriptableObject instance rather than loaded from a file, then
            // registered by key like the menu prefabs.
            BuildData buildData = ScriptableObject.CreateInstance<BuildData>();
            buildData.buildVersion = Version;
            Engine.RegisterAsset("BuildData", buildData);
            // Each key must match, character for character, the string given to the matching asset
            // reference in CreateToolbox. All registration runs before the LoadScene call at the
            // end, so every key exists before scene 0's builder runs.
            Engine.RegisterAsset("alert-menu", CreateAlertMenu().gameObject);
            Engine.RegisterAsset("settings-menu", CreateSettingsMenu().gameObject);
            Engine.RegisterAsset("pause-menu", CreatePauseMenu().gameObject);
            Engine.RegisterAsset("error-menu", CreateErrorMenu().gameObject);

            // The toolbox is built once, as a template. Scene 0's builder instantiates a copy each
            // time it runs, and the template itself is never placed in a scene.
            GalnefenToolbox toolbox = CreateToolbox();
            Engine.RegisterScene(0, "0_Boot", () =>
            {
                Object.Instantiate(toolbox);
                new GameObject("InitializeScene").AddComponent<InitializeScene>();
            });
            // Scene 1 reads GalnefenToolbox.I straight away, so the toolbox copy made by scene 0
            // has to exist before scene 1 loads.
            Engine.RegisterScene(1, "1_Start", () => GalnefenToolbox.I.GotoMainMenu());
            Engine.RegisterScene(2, MainMenuScene, BuildMainMenu);
            Engine.RegisterScene(3, GameScene, BuildGame);
            // Loading index 0 starts the chain: scene 0 holds the toolbox and InitializeScene, and
            // scene 1 then asks the toolbox for the main menu.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }

        /// <summary>The control schemes GalnefenInput switches between; every binding belongs to both.</summary>
        const string Schemes = "Standard;NintendoSwitch";

        /// <summary>The UI map (navigation scheme "Default", pointer actions, the pause menu's Menu) and the game's Player map.</summary>
        public static InputActionAsset CreateActions()
        {
            // Each binding is tagged with both groups in Schemes, so it stays usable whichever
            // control scheme GalnefenInput switches to.
            InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap ui = asset.AddActionMap("UI");
            ui.AddAction("Confirm", InputActionType.Button).AddBinding("<Keyboard>/enter", Schemes).AddBinding("<Gamepad>/buttonSouth", Schemes);
            ui.AddAction("Cancel", InputActionType.Button).AddBinding("<Keyboard>/escape", Schemes).AddBinding("<Gamepad>/buttonEast", Schemes);
            ui.AddAction("Menu", InputActionType.Button).AddBinding("<Keyboard>/m", Schemes).AddBinding("<Gamepad>/start", Schemes);
            // Navigate is a 2D vector built from the four arrow keys. The "Default" navigation
            // scheme in CreateToolbox names this action as its navigateAxis, so renaming it here
            // breaks that link.
            ui.AddAction("Navigate").AddCompositeBinding("2DVector",
                ("up", "<Keyboard>/upArrow", Schemes), ("down", "<Keyboard>/downArrow", Schemes),
                ("left", "<Keyboard>/leftArrow", Schemes), ("right", "<Keyboard>/rightArrow", Schemes));
            ui.AddAction("ScrollWheel").AddBinding("<Gamepad>/rightStick", Schemes);
            ui.AddAction("Click", InputActionType.Button).AddBinding("<Mouse>/leftButton", Schemes);
            ui.AddAction("RightClick", InputActionType.Button).AddBinding("<Mouse>/rightButton", Schemes);
            // Drag and Click are both bound to the mouse's left button, so a single press can
            // trigger both actions.
            ui.AddAction("Drag", InputActionType.Button).AddBinding("<Mouse>/leftButton", Schemes);
            ui.AddAction("Point", InputActionType.Value).AddBinding("<Mouse>/position", Schemes);
            // The Player map is separate from UI: WASD form the Move vector, and space and e drive
            // Action1 and Action2.
            InputActionMap player = asset.AddActionMap("Player");
            player.AddAction("Move").AddCompositeBinding("2DVector",
                ("up", "<Keyboard>/w", Schemes), ("down", "<Keyboard>/s", Schemes),
                ("left", "<Keyboard>/a", Schemes), ("right", "<Keyboard>/d", Schemes));
            player.AddAction("Action1", InputActionType.Button).AddBinding("<Keyboard>/space", Schemes);
            player.AddAction("Action2", InputActionType.Button).AddBinding("<Keyboard>/e", Schemes);
            return asset;
        }

        /// <summary>A glyph map from pairs of control name and sprite name.</summary>
        static ControllerGlyphMap GlyphMap(string controllerId, params string[] pairs)
        {
            // Reads pairs two at a time: an even index is a control name and the next index is its
            // sprite. For example, ("enter", "Key_Enter", "escape", "Key_Esc") gives two entries.
            // An odd count throws IndexOutOfRangeException at pairs[i + 1].
            ControllerGlyphMap map = ScriptableObject.CreateInstance<ControllerGlyphMap>();
            // The asset's name is set to controllerId as well, so the map shows under that id.
            map.name = controllerId;
            map.controllerId = controllerId;
            map.glyphs = new List<ControlGlyphPair>();
            for (int i = 0; i < pairs.Length; i += 2) map.glyphs.Add(new ControlGlyphPair { controlName = pairs[i], spriteName = pairs[i + 1] });
            return map;
        }

        static T Prefab<T>(string name) where T : Component
        {
            // Every prefab helper goes through Engine.CreatePrefab and then adds the one component
            // its caller needs.
            return Engine.CreatePrefab(name).AddComponent<T>();
        }

        /// <summary>The toolbox prefab and its managers' prefabs, in the order its Awake spawns them.</summary>
        public static GalnefenToolbox CreateToolbox()
        {
            GalnefenToolbox toolbox = Prefab<GalnefenToolbox>("Toolbox");
            // The EventSystem is a child of the toolbox, so each instantiated toolbox brings its
            // own copy.
            Child("EventSystem", toolbox.transform).AddComponent<EventSystem>();
            // These keys are the ones Boot registers, so the toolbox resolves each menu reference
            // to the prefabs built below.
            toolbox.alertMenuReference = new AssetReferenceAlertMenu("alert-menu");
            toolbox.settingsMenuReference = new AssetReferenceSettingsMenu("settings-menu");
            toolbox.pauseMenuReference = new AssetReferencePauseMenu("pause-menu");
            toolbox.mainMenuScene = MainMenuScene;

            // The error manager's prefab carries its own reference to the error menu, keyed
            // "error-menu".
            toolbox.errorManagerPrefab = Prefab<ErrorController>("ErrorManager");
            toolbox.errorManagerPrefab.errorMenuReference = new AssetReferenceErrorMenu("error-menu");
            toolbox.platformManagerPrefab = Prefab<PlatformController>("PlatformManager");

            // PlayerInput and GalnefenInput share one GameObject. PlayerInput gets a fresh action
            // asset from CreateActions each time the toolbox is built.
            GameObject inputPrefab = Engine.CreatePrefab("InputManager");
            inputPrefab.AddComponent<PlayerInput>().actions = CreateActions();
            toolbox.inputManagerPrefab = inputPrefab.AddComponent<GalnefenInput>();
            // Confirm, Cancel and Navigate must match the action names in CreateActions' UI map
            // exactly.
            toolbox.inputManagerPrefab.navigationSchemes = new[]
            {
                new GalnefenInput.NavigationScheme
                {
                    name = "Default", confirm = "Confirm", cancel = "Cancel", navigateAxis = "Navigate",
                    navigationType = GalnefenInput.NavigationScheme.NavigationType.Axis,
                },
            };

            toolbox.textManagerPrefab = Prefab<TextController>("TextManager");
            // Replaces the {game} token, which the main menu's hint text starts with.
            StringReplacementData names = ScriptableObject.CreateInstance<StringReplacementData>();
            names.replacements = new[] { new StringReplacement("{game}", "Galnefen Example") };
            toolbox.textManagerPrefab.replacementData = new[] { names };
            // The keyboard map covers enter and escape, the keyboard bindings of Confirm and
            // Cancel. The fallback gamepad map covers buttonSouth, buttonEast and start, the
            // gamepad bindings of Confirm, Cancel and Menu.
            toolbox.textManagerPrefab.keyboardGlyphs = GlyphMap("Keyboard", "enter", "Key_Enter", "escape", "Key_Esc");
            toolbox.textManagerPrefab.fallbackGlyphs = GlyphMap("Gamepad", "buttonSouth", "Pad_A", "buttonEast", "Pad_B", "start", "Pad_Start");
            // The one controller-specific map overrides the same three controls with its own
            // sprites.
            toolbox.textManagerPrefab.controllerGlyphs = new List<ControllerGlyphMap>
            {
                GlyphMap("SwitchPro", "buttonSouth", "Switch_B", "buttonEast", "Switch_A", "start", "Switch_Plus"),
            };

            // The initializer sits on the same object and returns an ExampleSettings. The
            // resolution and UI scale controllers are added to that object and pointed back at its
            // SettingsController.
            toolbox.settingsPrefab = Prefab<SettingsController>("SettingsManager");
            toolbox.settingsPrefab.initializer = toolbox.settingsPrefab.gameObject.AddComponent<ExampleSettingsInitializer>();
            toolbox.settingsPrefab.gameObject.AddComponent<ResolutionSettingsController>().settingsController = toolbox.settingsPrefab;
            toolbox.settingsPrefab.gameObject.AddComponent<UIScaleSettingsController>().settingsController = toolbox.settingsPrefab;
            return toolbox;
        }

        static GameObject Child(string name, Transform parent)
        {
            // Each object gets a RectTransform. SetParent with worldPositionStays false keeps the
            // local values the helpers set afterwards. A null parent leaves the object at the
            // scene root.
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static TMP_Text Label(string name, Transform parent, string text = "")
        {
            TMP_Text label = Child(name, parent).AddComponent<TextMeshPro>();
            label.text = text;
            return label;
        }

        static ToggleButtonGroup Group(string name, Transform parent)
        {
            // By default a group is vertical and can have every button off. The settings tabs
            // override both of these.
            ToggleButtonGroup group = Child(name, parent).AddComponent<ToggleButtonGroup>();
            group.axis = ToggleButtonGroup.Axis.Vertical;
            group.allowSwitchOff = true;
            return group;
        }

        /// <summary>A labelled button in a group, one row below the previous one.</summary>
        static ToggleButton Button(string name, ToggleButtonGroup group, ToggleButton.Behavior behavior = ToggleButton.Behavior.Button)
        {
            GameObject go = Child(name, group.transform);
            // childCount already includes the new child, so the first button gets y 0, the second
            // -40, and the fifth -160. Any non-button child added earlier to the group also shifts
            // the rows that follow.
            go.transform.localPosition = new Vector3(0, -40 * (group.transform.childCount - 1), 0);
            ToggleButton button = go.AddComponent<ToggleButton>();
            button.behavior = behavior;
            button.group = group;
            // The label text is the button's name, so the host's FindButton matches a button by
            // either one.
            Label("Label", go.transform, name);
            return button;
        }

        /// <summary>
        /// A pool of buttons laid out down the group; the button template is an inactive child of
        /// the menu, so copies of the menu spawn into their own group.
        /// </summary>
        static PrefabPool Pool(ToggleButtonGroup group, Transform menu)
        {
            // Pooled entries are placed by the layout group rather than by Button's fixed offset.
            group.gameObject.AddComponent<VoVerticalLayoutGroup>();
            PrefabPool pool = group.gameObject.AddComponent<PrefabPool>();
            // The template is a child of the menu, not of the group. This keeps it out of the
            // layout and out of the group's childCount.
            pool.prefab = Child("Template", menu);
            // Pivot at the top, as ScrollToSelected measures entries from their top edge.
            pool.prefab.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            pool.prefab.SetActive(false);
            // A copy of the template keeps this group reference. It points into the copy of the
            // menu because the group and template are instantiated together.
            pool.prefab.AddComponent<ToggleButton>().group = group;
            Label("Label", pool.prefab.transform);
            return pool;
        }

        /// <summary>A view that opens and closes through its animator, inactive while closed unless told.</summary>
        static T View<T>(string name, Transform parent, bool activeWhileClosed = false) where T : OpenCloseView
        {
            GameObject go = Child(name, parent);
            // A view built with the default flag starts inactive and is shown only when it opens.
            go.SetActive(activeWhileClosed);
            Animator animator = go.AddComponent<Animator>();
            // Each view's animator carries a SignalAnimationComplete behaviour.
            animator.behaviours.Add(ScriptableObject.CreateInstance<SignalAnimationComplete>());
            // Menus animate while the game is paused.
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            T view = go.AddComponent<T>();
            // Both flags are the opposite of activeWhileClosed. The alert view passes true, so it
            // stays active and opening or closing it never toggles its active state.
            view.activateOnOpen = !activeWhileClosed;
            view.deactivateOnClose = !activeWhileClosed;
            return view;
        }

        static void BuildMainMenu()
        {
            // With eight buttons in the group, Continue sits at y 0 and Debug at -280, which is
            // -40 times 7.
            GameObject root = Child("MainMenu", null);
            root.AddComponent<GalnefenCanvas>();
            MainMenuView view = root.AddComponent<MainMenuView>();
            view.buttonGroup = Group("Buttons", root.transform);
            view.continueButton = Button("Continue", view.buttonGroup);
            view.newGameButton = Button("NewGame", view.buttonGroup);
            view.loadButton = Button("Load", view.buttonGroup);
            view.settingsButton = Button("Settings", view.buttonGroup);
            view.quitButton = Button("Quit", view.buttonGroup);
            view.twitterButton = Button("Twitter", view.buttonGroup);
            view.discordButton = Button("Discord", view.buttonGroup);
            view.debugButton = Button("Debug", view.buttonGroup);
            view.versionField = Label("Version", root.transform);
            // The hint's baseString holds the {game} token and the [UI/Confirm] and [UI/Cancel]
            // tokens. The host prints this TextView's text.
            Label("Hint", root.transform).gameObject.AddComponent<TextView>().baseString = "{game}: [UI/Confirm] to choose, [UI/Cancel] to go back";
            ExampleMainMenuController controller = root.AddComponent<ExampleMainMenuController>();
            controller.view = view;
            controller.startSceneName = GameScene;
            // The save menu is built under the main menu root, so it lives and dies with that
            // scene.
            controller.saveMenu = CreateSaveMenu(root.transform);
        }

        /// <summary>Sets a private serialized field, as the inspector does.</summary>
        static void SetField(object target, string field, object value)
        {
            // GetField returns null for an unknown name, and SetValue on it then throws
            // NullReferenceException. Private fields declared only on a base class are not found
            // by this lookup.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        static SaveMenuController CreateSaveMenu(Transform parent)
        {
            // The save menu reads and writes SaveLocation.Saves.
            SaveMenuController menu = Child("SaveMenu", parent).AddComponent<SaveMenuController>();
            menu.saveLocation = SaveLocation.Saves;
            SaveMenuView view = View<SaveMenuView>("View", menu.transform);
            view.footerButtonGroup = Group("Footer", view.transform);
            // These names differ from the main menu's Load, so a lookup by button name finds only
            // one of them.
            SetField(view, "loadButton", Button("LoadSave", view.footerButtonGroup));
            SetField(view, "deleteButton", Button("DeleteSave", view.footerButtonGroup));
            SetField(view, "closeButton", Button("CloseSaves", view.footerButtonGroup));

            SaveListView list = Child("List", view.transform).AddComponent<SaveListView>();
            list.buttonGroup = Group("Saves", list.transform);
            SetField(list, "noSavesText", Label("NoSaves", list.transform, "No saves"));
            // Save panels are parented to the Saves group.
            SetField(list, "savesContainer", list.buttonGroup.transform);
            PrefabPool pool = Child("Pool", list.transform).AddComponent<PrefabPool>();
            // The panel template is an inactive child of the view, outside the list. Only its
            // pooled copies show.
            pool.prefab = Child("PanelTemplate", view.transform);
            pool.prefab.SetActive(false);
            SavePanelView panel = pool.prefab.AddComponent<SavePanelView>();
            panel.button = pool.prefab.AddComponent<ToggleButton>();
            // The panel template and the details view get the same three fields, through
            // SetSaveFields.
            SetSaveFields(panel, pool.prefab.transform);
            SetField(list, "savePanelPool", pool);
            SetField(view, "list", list);

            SaveDetailsView details = Child("Details", view.transform).AddComponent<SaveDetailsView>();
            SetSaveFields(details, details.transform);
            SetField(view, "details", details);
            menu.view = view;
            return menu;
        }

        static void SetSaveFields(MonoBehaviour saveView, Transform parent)
        {
            // Both SavePanelView and SaveDetailsView must declare titleText, dateText and
            // snapshotImage themselves for these reflection sets to succeed.
            SetField(saveView, "titleText", Label("Title", parent));
            SetField(saveView, "dateText", Label("Date", parent));
            SetField(saveView, "snapshotImage", Child("Snapshot", parent).AddComponent<Image>());
        }

        static void BuildGame()
        {
            GameObject root = Child("Game", null);
            // The game scene holds only the pause overlay's button and a Cube child with a Rotato
            // component.
            PauseOverlay overlay = root.AddComponent<PauseOverlay>();
            overlay.pauseButton = Button("Pause", Group("Buttons", root.transform));
            Child("Cube", root.transform).AddComponent<Rotato>();
        }

        static AlertMenuController CreateAlertMenu()
        {
            AlertMenuController menu = Prefab<AlertMenuController>("AlertMenu");
            // The alert view is created active, and its buttons come from a pool rather than fixed
            // buttons.
            AlertMenuView view = View<AlertMenuView>("View", menu.transform, activeWhileClosed: true);
            view.headerField = Label("Header", view.transform);
            view.contentField = Label("Content", view.transform);
            view.timerField = Label("Timer", view.transform);
            view.buttonGroup = Group("Buttons", view.transform);
            view.buttonPool = Pool(view.buttonGroup, view.transform);
            menu.view = view;
            return menu;
        }

        static PauseMenuController CreatePauseMenu()
        {
            PauseMenuController menu = Prefab<PauseMenuController>("PauseMenu");
            PauseMenuView view = View<PauseMenuView>("View", menu.transform);
            view.buttonGroup = Group("Buttons", view.transform);
            // Resume through Quit take y 0 to -120. Restart comes fifth, at -160.
            view.resumeButton = Button("Resume", view.buttonGroup);
            view.settingsButton = Button("Settings", view.buttonGroup);
            view.menuButton = Button("MainMenu", view.buttonGroup);
            view.quitButton = Button("Quit", view.buttonGroup);
            // The game's own button: restart ends the pause with a custom request.
            ToggleButton restart = Button("Restart", view.buttonGroup);
            CustomPauseMenuButton custom = restart.gameObject.AddComponent<CustomPauseMenuButton>();
            // These three private fields tie the custom button to its ToggleButton, to the request
            // type "Restart", and to this menu's controller.
            SetField(custom, "button", restart);
            SetField(custom, "unpauseRequestType", "Restart");
            SetField(custom, "pauseMenuController", menu);
            menu.view = view;
            return menu;
        }

        static ErrorDisplayController CreateErrorMenu()
        {
            ErrorDisplayController menu = Prefab<ErrorDisplayController>("ErrorMenu");
            // The landscape and portrait views come from the same helper, so they have the same
            // buttons and fields.
            menu.landscapeView = CreateErrorView("Landscape", menu.transform);
            menu.portraitView = CreateErrorView("Portrait", menu.transform);
            // One view opens, as on a landscape screen; Update swaps them when the screen turns.
            menu.portraitView.gameObject.SetActive(false);
            return menu;
        }

        static ErrorDisplayView CreateErrorView(string name, Transform parent)
        {
            ErrorDisplayView view = Child(name, parent).AddComponent<ErrorDisplayView>();
            view.buttonGroup = Group("Buttons", view.transform);
            view.emailButton = Button("Email", view.buttonGroup);
            view.copyButton = Button("Copy", view.buttonGroup);
            view.quitButton = Button("Quit", view.buttonGroup);
            view.scrollRect = Child("Scroll", view.transform).AddComponent<ScrollRect>();
            ((RectTransform)view.scrollRect.transform).sizeDelta = new Vector2(800, 600);
            view.scrollRect.content = (RectTransform)Child("Content", view.scrollRect.transform).transform;
            view.scrollRect.content.sizeDelta = new Vector2(800, 4000);
            // A gamepad's right stick scrolls the long report.
            view.scrollRect.gameObject.AddComponent<ControllerScroller>().sensitivityMultiplier = 20f;
            // The error line stays fixed on the view, while the stack trace is placed inside the
            // scrolled content.
            view.errorField = Label("Error", view.transform);
            view.stackField = Label("Stack", view.scrollRect.content);
            return view;
        }

        static SettingsMenuController CreateSettingsMenu()
        {
            SettingsMenuController menu = Prefab<SettingsMenuController>("SettingsMenu");
            SettingsMenuView view = View<SettingsMenuView>("View", menu.transform);
            ToggleButtonGroup tabs = Group("Tabs", view.transform);
            // Unlike Group's defaults, the tabs run horizontally and have allowSwitchOff turned
            // off.
            tabs.axis = ToggleButtonGroup.Axis.Horizontal;
            tabs.allowSwitchOff = false;
            // The open category's header stays on while the menu is closed: a reopen resumes it.
            tabs.onLoseFocusTurnOffAll = false;
            // The back button gets a group of its own, separate from the tabs.
            view.backButton = Button("Back", Group("BackGroup", view.transform));
            view.categoryViews = new List<SettingsCategoryView>();

            GraphicsCategoryView graphics = View<GraphicsCategoryView>("Graphics", view.transform);
            // AddCategory must run before any Option call for the category, because Option adds
            // rows to the optionGroup that AddCategory creates.
            AddCategory(view, tabs, graphics, "graphics");
            // The three toggles go into the row's own Controls group, at y 0, -40 and -80.
            graphics.displayModeOption = Option("DisplayMode", graphics, SettingsOptionView.ControlType.IntToggleList, "displayMode");
            Button("Windowed", graphics.displayModeOption.group, ToggleButton.Behavior.Toggle);
            Button("Borderless", graphics.displayModeOption.group, ToggleButton.Behavior.Toggle);
            Button("Fullscreen", graphics.displayModeOption.group, ToggleButton.Behavior.Toggle);
            // Resolution has no option key and is built as Custom. Its dropdown is handed to the
            // category view, not to the option.
            graphics.resolutionOption = Option("Resolution", graphics, SettingsOptionView.ControlType.Custom, null);
            graphics.resolutionDropdown = Dropdown("ResolutionDropdown", graphics.resolutionOption.group, view.transform);
            // The UI scale slider runs from 0.5 to 2, and the master volume slider from 0 to 1.
            Slider(Option("UIScale", graphics, SettingsOptionView.ControlType.FloatSlider, "uiScale"), 0.5f, 2f);

            SettingsCategoryView audio = View<SettingsCategoryView>("Audio", view.transform);
            AddCategory(view, tabs, audio, "audio");
            Slider(Option("Master", audio, SettingsOptionView.ControlType.FloatSlider, "masterLevel"), 0f, 1f);

            SettingsCategoryView game = View<SettingsCategoryView>("Game", view.transform);
            AddCategory(view, tabs, game, "game");
            // The keys "subtitles" and "difficulty" match the field names in ExampleGameSettings.
            SettingsOptionView subtitles = Option("Subtitles", game, SettingsOptionView.ControlType.BoolToggle, "subtitles");
            Button("SubtitlesOff", subtitles.group, ToggleButton.Behavior.Toggle);
            Button("SubtitlesOn", subtitles.group, ToggleButton.Behavior.Toggle);
            SettingsOptionView difficulty = Option("Difficulty", game, SettingsOptionView.ControlType.IntDropdown, "difficulty");
            // The game category view starts inactive, so ExampleDropdownChoices' Awake waits until
            // it is first activated. By then the choices array set on the next line is already in
            // place.
            Dropdown("DifficultyDropdown", difficulty.group, view.transform).gameObject
                .AddComponent<ExampleDropdownChoices>().choices = new[] { "Easy", "Normal", "Hard" };

            // The apply row joins whichever category is open.
            view.applyOptionGroup = Option("ApplyRow", graphics, SettingsOptionView.ControlType.Custom, null);
            view.applyOptionGroup.transform.SetParent(view.transform, false);
            // Apply, cancel and defaults share the apply row's Controls group.
            view.applyChangesButton = Button("ApplyChanges", view.applyOptionGroup.group);
            view.cancelChangesButton = Button("CancelChanges", view.applyOptionGroup.group);
            view.applyDefaultsButton = Button("Defaults", view.applyOptionGroup.group);
            menu.view = view;
            return menu;
        }

        static void AddCategory(SettingsMenuView view, ToggleButtonGroup tabs, SettingsCategoryView category, string key)
        {
            category.categoryKey = key;
            // The header toggle is named after the category key and added to the tabs. The order
            // of AddCategory calls is both the tab order and the order of categoryViews.
            category.headerToggle = Button(key, tabs, ToggleButton.Behavior.Toggle);
            category.optionGroup = Group("Options", category.transform);
            view.categoryViews.Add(category);
        }

        /// <summary>A row in the category's option group whose own group holds its controls.</summary>
        static SettingsOptionView Option(string name, SettingsCategoryView category, SettingsOptionView.ControlType type, string key)
        {
            // Each option row is a toggle in the category's option group. Its SettingsOptionView
            // shares that object, and the row's controls go in a child group.
            ToggleButton row = Button(name, category.optionGroup, ToggleButton.Behavior.Toggle);
            SettingsOptionView option = row.gameObject.AddComponent<SettingsOptionView>();
            option.controlType = type;
            option.optionKey = key;
            option.group = Group("Controls", row.transform);
            return option;
        }

        static void Slider(SettingsOptionView option, float min, float max)
        {
            GameObject go = Child("Slider", option.group.transform);
            Slider slider = go.AddComponent<Slider>();
            // The Slider and its SliderToggleButton share one object. The button takes its range
            // from min and max as floats.
            SliderToggleButton button = go.AddComponent<SliderToggleButton>();
            button.slider = slider;
            button.group = option.group;
            button.labelField = Label("Label", go.transform);
            button.handleContainer = Child("Handles", go.transform).GetComponent<RectTransform>();
            // The handle is placed under the handle container, which is a child of the slider
            // object.
            button.handleSizeRect = Child("Handle", button.handleContainer).GetComponent<RectTransform>();
            button.sliderBehavior = SliderToggleButton.SliderBehavior.Floats;
            button.minValue = min;
            button.maxValue = max;
        }

        static DropdownToggleButton Dropdown(string name, ToggleButtonGroup group, Transform menu)
        {
            // The dropdown's button goes into the caller's group. Its choice list is an inactive
            // child of the menu, outside that group.
            GameObject go = Child(name, group.transform);
            DropdownToggleButton dropdown = go.AddComponent<DropdownToggleButton>();
            dropdown.group = group;
            dropdown.textField = Label("Label", go.transform);

            DropdownToggleButtonChoices choices = Child(name + "Choices", menu).AddComponent<DropdownToggleButtonChoices>();
            choices.gameObject.SetActive(false);
            // The cancel control is a standard UnityEngine.UI.Button rather than a ToggleButton.
            choices.cancelButton = Child("Cancel", choices.transform).AddComponent<UnityEngine.UI.Button>();
            ScrollRect scroll = Child("Scroll", choices.transform).AddComponent<ScrollRect>();
            scroll.viewport = Child("Viewport", scroll.transform).GetComponent<RectTransform>();
            choices.buttonGroup = Group("Content", scroll.viewport);
            scroll.content = choices.buttonGroup.GetComponent<RectTransform>();
            // Room for three choices of 100 in a viewport that shows one and a half.
            scroll.viewport.sizeDelta = new Vector2(400, 150);
            scroll.content.sizeDelta = new Vector2(400, 300);
            // The pool template's top pivot suits this ScrollToSelected helper.
            choices.scrollHelper = scroll.gameObject.AddComponent<ScrollToSelected>();
            // The choice template is a child of the choices object, so each dropdown pools its own
            // entries.
            choices.buttonPool = Pool(choices.buttonGroup, choices.transform);
            dropdown.choiceView = choices;
            return dropdown;
        }
    }
}
