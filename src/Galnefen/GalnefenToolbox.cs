/*
 * Starts the game's persistent services. The first instance becomes the singleton, survives scene
 * loads, and creates the error, platform, input, text and settings managers from prefabs in that
 * order; the text manager's Awake reads the input manager singleton, so input has to come before
 * text. Menus are not built up front: each Get*Menu call loads its addressable prefab on first use
 * with input disabled, instantiates it under this object, and returns that same instance
 * afterwards. The menu and scene methods log an error when isReady is false but carry on anyway.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Galnefen.AssetManagement;

namespace Galnefen {

public class GalnefenToolbox : AddressableMonoBehaviour {
    public static GalnefenToolbox I;

    [Header("Managers")]
    public GalnefenInput inputManagerPrefab;
    public PlatformController platformManagerPrefab;
    public TextController textManagerPrefab;
    public SettingsController settingsPrefab;
    public ErrorController errorManagerPrefab;

    [Header("Menus")]
    public AssetReferenceAlertMenu alertMenuReference;
    public AssetReferenceSettingsMenu settingsMenuReference;
    public AssetReferencePauseMenu pauseMenuReference;
    AlertMenuController alertMenu;
    SettingsMenuController settingsMenu;
    PauseMenuController pauseMenu;

    [Header("Config")]

    public string mainMenuScene = "2_MainMenu";

    public GalnefenInput input { get; private set; }
    public PlatformController platform { get; private set; }
    public SettingsController settings { get; private set; }
    public ErrorController errorManager { get; private set; }
    public TextController text { get; private set; }
    /// <summary>
    /// Depends only on the settings manager existing and reporting its own readiness.
    /// </summary>
    public bool isReady => settings != null && settings.isReady;
    /// <summary>
    /// Reads a static flag on the pause menu type, so the pause menu does not need to be loaded.
    /// </summary>
    public bool isPaused => PauseMenuController.isActive;
    protected virtual void Awake() {
        // A duplicate destroys its whole GameObject and returns before spawning anything, so the
        // managers are created only once.
        if(I != null && I != this) {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);

        errorManager = Instantiate(errorManagerPrefab);
        errorManager.name = "ErrorManager";

        platform = Instantiate(platformManagerPrefab);
        platform.name = "PlatformManager";

        input = Instantiate(inputManagerPrefab);
        input.name = "InputManager";

        text = Instantiate(textManagerPrefab);
        text.name = "TextManager";

        settings = Instantiate(settingsPrefab);
        settings.name = "SettingsManager";
    }

    public async virtual Task<AlertMenuController> GetAlertMenu() {
        if(!isReady) {
            Debug.LogError("Trying to summon menu before game has been fully initialized!");
        }
        // After the first load, the cached instance is returned without touching input or
        // Addressables.
        if(alertMenu != null)
            return alertMenu;

        // Input is disabled only for the asynchronous load, and the request is removed before
        // instantiation.
        GalnefenInput.I.AddDisableRequest();
        AlertMenuController alertMenuPrefab = await alertMenuReference.LoadAssetAsync().Task;
        GalnefenInput.I.RemoveDisableRequest();
        // Parented to this persistent object, so the menu also survives scene loads.
        alertMenu = Instantiate(alertMenuPrefab, transform);
        return alertMenu;
    }

    public async virtual Task<SettingsMenuController> GetSettingsMenu() {
        if(!isReady) {
            Debug.LogError("Trying to summon menu before game has been fully initialized!");
        }
        if(settingsMenu != null)
            return settingsMenu;
            
        GalnefenInput.I.AddDisableRequest();
        SettingsMenuController settingsMenuPrefab = await settingsMenuReference.LoadAssetAsync().Task;
        GalnefenInput.I.RemoveDisableRequest();
        settingsMenu = Instantiate(settingsMenuPrefab, transform);
        return settingsMenu;
    }

    public async virtual Task<PauseMenuController> GetPauseMenu() {
        if(!isReady) {
            Debug.LogError("Trying to summon menu before game has been fully initialized!");
        }
        if(pauseMenu != null)
            return pauseMenu;
            
        GalnefenInput.I.AddDisableRequest();
        PauseMenuController pauseMenuPrefab = await pauseMenuReference.LoadAssetAsync().Task;
        GalnefenInput.I.RemoveDisableRequest();
        pauseMenu = Instantiate(pauseMenuPrefab, transform);
        return pauseMenu;
    }

    public virtual void GotoMainMenu() {
        if(!isReady) {
            Debug.LogError("Trying to goto main menu before game has been fully initialized!");
        }
        // Loads by name and replaces all open scenes; this object, its managers' singletons and
        // its child menus persist through DontDestroyOnLoad.
        SceneManager.LoadScene(mainMenuScene);
    }
}
}
