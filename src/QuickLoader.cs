/*
 * Bootstraps the game when a scene is opened on its own instead of through the normal loader. It
 * additively loads the globals scene and every UI scene that lacks its marker component. It then
 * sets the game type from persisted settings and open scenes, and links the found UI objects into
 * GameManager. Beast and sound definitions are read from temporary scenes that are unloaded
 * afterwards. The component initialises the game and then destroys itself. Most steps wait a frame
 * after loading, because additive scene objects can only be found once the load completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;
using Localization;

public class QuickLoader : MonoBehaviour {

    public void Start() {
        // A count of 1 means only this scene is open.
        if (SceneManager.sceneCount == 1) {
            StartCoroutine(_Start());
        } else {
            Destroy(this.gameObject); //we're in a build, loader already gone
        }
    }

    /// <summary>
    /// Each step relies on objects loaded by the steps before it, so the order of the checks and
    /// waits below matters.
    /// </summary>
    private IEnumerator _Start()
    {
        Logging.LogInfo("loader not present, doing init");
        if (!GameManager.isLoaded) {
            SceneManager.LoadScene("globals", LoadSceneMode.Additive);
        }

        // Additive LoadScene completes on the next frame. Waiting lets the globals objects exist
        // before the checks below.
        yield return null;

        // Each scene is loaded only when a component of the type checked for it is not already
        // present. This avoids duplicates when a scene is already open.
        if (FindObjectOfType<FontChangeManager>() == null) {
            SceneManager.LoadScene("font_changer", LoadSceneMode.Additive);
        }
        
        if(FindObjectOfType<UIManager>() == null) {
            SceneManager.LoadScene("main", LoadSceneMode.Additive);
        }

        if(FindObjectOfType<UIVolcano>() == null) {
            SceneManager.LoadScene("volcano", LoadSceneMode.Additive);
        }

        if(FindObjectOfType<UICooperativeGameOver>() == null) {
            SceneManager.LoadScene("game_over", LoadSceneMode.Additive);
        }
        
        if(FindObjectOfType<UIBestiaryManager>() == null) {
            SceneManager.LoadScene("bestiary_screen", LoadSceneMode.Additive);
        }

        if(FindObjectOfType<UIAppSettings>() == null) {
            SceneManager.LoadScene("settings_screens", LoadSceneMode.Additive);
        }

        if(FindObjectOfType<UIPlatformDisappeared>() == null) {
            SceneManager.LoadScene("warning_screens", LoadSceneMode.Additive);
        }

        // The AR scene is skipped entirely on devices without AR support.
        if (FindObjectOfType<ARManager>() == null && ARManager.IsARSupported()) {
            SceneManager.LoadScene("arworld", LoadSceneMode.Additive);
        }

        // Another frame passes so the scenes requested above finish loading before their objects
        // are looked up.
        yield return null;

        var gameManager = GameManager.instance;
        // The persisted choices are defaults; an open game scene below overrides the game type.
        gameManager.gameType = gameManager.persistenceManager.lastGameType;
        gameManager.competitiveGameType = gameManager.persistenceManager.lastCompetitiveGameType;
        gameManager.legendaryRequirements = gameManager.persistenceManager.respectLegendaryRequirements;

        // If both game scenes are open, the one later in the scene list decides.
        for (int i = 0; i < SceneManager.sceneCount; i++) {
            var scene = SceneManager.GetSceneAt(i);
            
            if (scene.name.Equals("game")) {
                gameManager.gameType = GameManager.GameType.Coop;
            }
            else if (scene.name.Equals("game_battles")) {
                gameManager.gameType = GameManager.GameType.Competitive;
            }
        }

        gameManager.bluetooth.Connect();

        var uiManager = FindObjectOfType<UIManager>();

        Loader.WireUpGameManager(gameManager, uiManager);

        // With no world assigned, the game scene matching the chosen type is loaded and its
        // UIWorld is picked up a frame later.
        if (gameManager.uiManager.uiWorld == null)
        {
            Logging.LogInfo("uiManager.uiWorld == null");

            if(FindObjectOfType<UIWorld>() == null) {
                if (gameManager.gameType == GameManager.GameType.Competitive) {
                    SceneManager.LoadScene("game_battles", LoadSceneMode.Additive);
                }
                else {
                    SceneManager.LoadScene("game", LoadSceneMode.Additive);
                }
            }

            yield return null;

            var uiWorld = FindObjectOfType<UIWorld>();
            if (uiWorld != null)
            {
                gameManager.uiManager.uiWorld = uiWorld;
            }
            else {
                Logging.LogError("can't load game.unity");
            }
        }

        if (gameManager.uiManager.volcano == null)
        {
            gameManager.uiManager.volcano = FindObjectOfType<UIVolcano>();
            gameManager.uiManager.tutorialVolcanoOverlay = gameManager.uiManager.volcano.tutorialVolcanoOverlay;
            // The object is deactivated while its component is left enabled, so activating the
            // object later is all that is needed.
            gameManager.uiManager.volcano.gameObject.SetActive(false);
            gameManager.uiManager.volcano.enabled = true;
        }

        if (gameManager.uiManager.competitiveGameOver == null)
        {
            var competitiveGameOver = FindObjectOfType<UICompetitiveGameOver>();
            competitiveGameOver.gameObject.SetActive(false);
            gameManager.uiManager.competitiveGameOver = competitiveGameOver;
            // Each game-over canvas is scaled from the same world camera that the UI manager uses.
            competitiveGameOver.GetComponent<CanvasFromCameraScaler>().cam = gameManager.uiManager.worldCamera.cam;
        }

        if (gameManager.uiManager.cooperativeGameOver == null)
        {
            var cooperativeGameOver = FindObjectOfType<UICooperativeGameOver>();
            cooperativeGameOver.gameObject.SetActive(false);
            gameManager.uiManager.cooperativeGameOver = cooperativeGameOver;
            cooperativeGameOver.GetComponent<CanvasFromCameraScaler>().cam = gameManager.uiManager.worldCamera.cam;
        }
        
        //Remote Configuration: the scene's manager, with its URLs, where the scene holds one
        gameManager.remoteConfigurationManager = FindObjectOfType<RemoteConfigurationManager>() ?? new GameObject().AddComponent<RemoteConfigurationManager>();

        // Each Setup call receives whatever FindObjectOfType returned, including null when that
        // scene lacks the component.
        var creditsPage = FindObjectOfType<UICredits>();
        
        Loader.SetupBestiary(gameManager, FindObjectOfType<UIBestiaryManager>());
        Loader.SetupCreditsPage(gameManager, creditsPage);
        Loader.SetupParentalLock(gameManager, FindObjectOfType<UIParentalLock>());
        Loader.SetupAppSettings(gameManager, FindObjectOfType<UIAppSettings>());
        Loader.SetupSendTicket(gameManager, FindObjectOfType<UISendTicket>());
        Loader.SetupPlatformDisappeared(gameManager, FindObjectOfType<UIPlatformDisappeared>());
        Loader.SetupBatteryLevel(gameManager, FindObjectOfType<UIBatteryLevel>());
        Loader.SetupZeroWeight(gameManager, FindObjectOfType<ZeroWeight>());
        Loader.SetupWarningScreensCamera(gameManager, FindObjectOfType<UIWarningScreensCamera>());

        if (ARManager.IsARSupported())
        {
            var arManager = FindObjectOfType<ARManager>();
            Loader.SetupAR(gameManager, arManager);
        }

        // The beasts scene is loaded only to read its definitions; it is then unloaded.
        if (gameManager.beastModel.possibleBeasts == null) {
            Logging.LogInfo("beastModel.possibleBeasts == null");

            SceneManager.LoadScene("beasts", LoadSceneMode.Additive);
            yield return null;
            var beastHolder = FindObjectOfType<BeastHolder>();
            if (beastHolder != null)
            {
                gameManager.beastModel.possibleBeasts = beastHolder.beastDefs;
                // Yielding the AsyncOperation waits until the unload has finished before
                // continuing.
                yield return SceneManager.UnloadSceneAsync("beasts");
            }
            else {
                Logging.LogError("can't load beasts.unity");
            }
        }

        // The sound scene is loaded when definitions are null or empty. Music, soundtracks and
        // effects are set up from one holder.
        if (gameManager.sfxManager.beastSoundEffectDefinitions == null || !gameManager.sfxManager.beastSoundEffectDefinitions.Any()) {
            Logging.LogInfo("sfxManager.beastSoundEffectDefinitions == null");

            SceneManager.LoadScene("sound", LoadSceneMode.Additive);
            yield return null;
            var soundHolder = FindObjectOfType<SoundHolder>();
            if (soundHolder != null) {
                MusicManager.instance.SetupMusic(soundHolder.config, soundHolder.soundtrackDefs);
                gameManager.competitiveSoundtrackManager.Setup(soundHolder.genericSoundtrackDefs, soundHolder.regionSoundtrackDefs);
                gameManager.sfxManager.Setup(soundHolder.sfxDefs);
                yield return SceneManager.UnloadSceneAsync("sound");
            }
            else {
                Logging.LogError("can't load sound.unity");
            }
        }

        gameManager.uiManager.enabled = true;
        uiManager.gameObject.SetActive(true);

        // Init runs only after the beast and sound definitions have been set up above.
        gameManager.Init(false);

        gameManager.TurnOnMainCanvas();

        Destroy(this.gameObject); //we're done, we can go
    }

}
