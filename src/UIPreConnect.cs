/*
 * Drives a screen that switches between a question panel, informational slides and a
 * troubleshooting flow, with exits to the main menu, shop and bestiary. Each Show method activates
 * one panel and deactivates the others, and inTroubleshooting records whether troubleshooting is
 * the current panel so that Start leaves it alone. The shop path goes through the parental lock
 * when one is set.
 */
using static BaseDurational;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPreConnect : MonoBehaviour
{
    public GameObject slides;
    public GameObject doHavePlatform;
    public GameObject doHavePlatformHasConnected;
    public GameObject troubleshootingGO;
    public UITroubleshooting troubleshooting;
    /// <summary>
    /// Within this class, set only by ShowTroubleshooting and cleared by the other panel switches.
    /// </summary>
    public bool inTroubleshooting = false;

    public void Start()
    {
        // Shown again by a connection made from the send-ticket screen, troubleshooting is already on its way to
        // launching the game; the question panel would hide it.
        if (!inTroubleshooting)
        {
            ShowDoHavePlatform();
        }
    }

    public void OnPressStart()
    {
        GameManager.instance.SetState(GameManager.State.MainMenu);
    }

    public void OnPressBuyButton()
    {
        ShowStorePage();
    }
    
    public void OnPressNoPlatform()
    {
        ShowSlides();
    }

    public void OnPressSkipScreenDebug()
    {
        GameManager.instance.Init(true);
    }

    public void OnPressTroubleshootPlatform()
    {
        ShowTroubleshooting();
    }

    public void OnPressBackToDoHavePlatform()
    {
        ShowDoHavePlatform();
    }

    public void OnPressShowBestiary()
    {
        GameManager.instance.SetState(GameManager.State.Bestiary);
    }

    private void ShowSlides()
    {
        inTroubleshooting = false;
        doHavePlatform.SetActive(false);
        doHavePlatformHasConnected.SetActive(false);
        slides.SetActive(true);
        troubleshootingGO.SetActive(false);
    }

    private void ShowDoHavePlatform()
    {
        inTroubleshooting = false;
        // A player who has connected before gets the alternative question panel; only the chosen
        // variant is activated here.
        if (GameManager.instance.persistenceManager.timesConnected > 0)
        {
            doHavePlatformHasConnected.SetActive(true);
        }
        else
        {
            doHavePlatform.SetActive(true);
        }
        slides.SetActive(false);
        troubleshootingGO.SetActive(false);
    }

    public void ShowTroubleshooting()
    {
        Logging.LogInfo("Show Troubleshooting");
        inTroubleshooting = true;
        doHavePlatform.SetActive(false);
        doHavePlatformHasConnected.SetActive(false);
        slides.SetActive(false);
        troubleshootingGO.SetActive(true);
        troubleshooting.StartFlow();
    }

    public void ShowStorePage()
    {
        // With a lock set, the shop opens only after the correct PIN, and backing out returns to
        // the PreConnect state.
        if (GameManager.instance.persistenceManager.hasParentalLock)
        {
            GameManager.instance.SetState(GameManager.State.ParentalLock);
            GameManager.instance.uiManager.parentalLock.CheckPasscode(GameManager.instance.OpenShop,
                () => { GameManager.instance.SetState(GameManager.State.PreConnect); });
        }
        else
        {
            GameManager.instance.OpenShop();
        }
    }
}
