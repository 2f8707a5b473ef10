/// <summary>
/// Joins the objects of the separately loaded scenes: each Setup fills the GameManager and UIManager fields that
/// point at a screen from another scene.
/// </summary>
public static class Loader
{
    /// <summary>
    /// This has to run before the Setup methods, because they write through gameManager.uiManager.
    /// It also copies the UIManager's own becomeFab into uiBecomeFab.
    /// </summary>
    public static void WireUpGameManager(GameManager gameManager, UIManager uiManager)
    {
        gameManager.uiManager = uiManager;
        uiManager.uiBecomeFab = uiManager.becomeFab;
    }

    public static void SetupBestiary(GameManager gameManager, UIBestiaryManager bestiary)
    {
        // Each Setup returns on null, so a scene that lacks this screen leaves the existing fields
        // as they are.
        if (bestiary == null) return;
        gameManager.uiManager.bestiary = bestiary;
        gameManager.uiManager.bestiaryGO = bestiary.gameObject;
    }

    public static void SetupCreditsPage(GameManager gameManager, UICredits credits)
    {
        if (credits == null) return;
        // Only the GameObject is stored for the credits, not the UICredits component.
        gameManager.uiManager.creditsGO = credits.gameObject;
    }

    public static void SetupParentalLock(GameManager gameManager, UIParentalLock parentalLock)
    {
        if (parentalLock == null) return;
        gameManager.uiManager.parentalLock = parentalLock;
    }

    public static void SetupAppSettings(GameManager gameManager, UIAppSettings appSettings)
    {
        if (appSettings == null) return;
        gameManager.uiManager.appSettings = appSettings;
        gameManager.uiManager.appSettingsGO = appSettings.gameObject;
    }

    public static void SetupSendTicket(GameManager gameManager, UISendTicket sendTicket)
    {
        if (sendTicket == null) return;
        gameManager.uiManager.sendTicket = sendTicket;
    }

    public static void SetupPlatformDisappeared(GameManager gameManager, UIPlatformDisappeared platformDisappeared)
    {
        if (platformDisappeared == null) return;
        // The screen is stored under the field uiManager.platformDisconnected.
        gameManager.uiManager.platformDisconnected = platformDisappeared;
    }

    /// <summary>
    /// The battery widget finds the GameManager itself; nothing points at it.
    /// </summary>
    public static void SetupBatteryLevel(GameManager gameManager, UIBatteryLevel batteryLevel)
    {
    }

    public static void SetupZeroWeight(GameManager gameManager, ZeroWeight zeroWeight)
    {
        if (zeroWeight == null) return;
        // The same ZeroWeight goes on both GameManager and UIManager, so both reach one instance.
        gameManager.zeroWeight = zeroWeight;
        gameManager.uiManager.zeroWeight = zeroWeight;
    }

    public static void SetupWarningScreensCamera(GameManager gameManager, UIWarningScreensCamera warningScreensCamera)
    {
        if (warningScreensCamera == null) return;
        // The camera held by the component is stored, not the component.
        gameManager.uiManager.warningScreensCamera = warningScreensCamera.warningScreensCamera;
    }

    public static void SetupAR(GameManager gameManager, ARManager arManager)
    {
        // There is no null check here, unlike the other Setup methods, so passing null clears
        // gameManager.arManager.
        gameManager.arManager = arManager;
    }
}
