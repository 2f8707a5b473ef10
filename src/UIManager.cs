/*
 * Runs the game's screen-level UI: it shows and hides menus and overlays, moves the camera between
 * targets, scales animation timing, and plays one UI sequence at a time. Each Start*Sequence
 * method wraps a coroutine that drains the queued showable events into a UISequence held in
 * _uiSequence. Update pumps that sequence every frame until it finishes, then clears it, verifies
 * the displayed state and raises onUISequenceFinished. T, UnscaledT and
 * ConvertNonskippingToSkippingT all read the showable event manager's skip flag and the saved UI
 * speed. OnEnable wires GameManager and collapse-manager events to the reset, start, end and
 * wobble-warning handlers, and OnDisable removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public const int SCREEN_OUTER_WIDTH = 1463;

    /// <summary>
    /// Raised only through TriggerOnBeastEndangeredChanged, which passes the beast straight through
    /// and does nothing when there are no subscribers.
    /// </summary>
    public delegate void OnBeastEndangeredChanged(Beast beast);
    public event OnBeastEndangeredChanged onBeastEndangeredChanged;

    public delegate void OnUISequenceStarted();
    public event OnUISequenceStarted onUISequenceStarted;

    /// <summary>
    /// Carries the type of the sequence that just ended. Update reads this type before it clears
    /// _uiSequence.
    /// </summary>
    public delegate void OnUISequenceFinished(SequenceType sequenceType);
    public event OnUISequenceFinished onUISequenceFinished;

    /// <summary>
    /// Raised only from SkipUI, and only while a sequence is running.
    /// </summary>
    public delegate void OnCancelUI();
    public event OnCancelUI onCancelUI;

    /// <summary>
    /// Chooses the multiplier that T applies to raw times: Slow 1.5, Medium 1.1, Fast 0.75.
    /// ConvertNonskippingToSkippingT divides by the same numbers, so the two tables must be changed
    /// together.
    /// </summary>
    public enum UISpeed
    {
        Slow,
        Medium,
        Fast
    }

    /// <summary>
    /// Tag given to StartUISequence and handed back in onUISequenceFinished. The world card
    /// sequence and the cave card sequence both report Card.
    /// </summary>
    public enum SequenceType
    {
        StartOfTurn,
        PiecePlaced,
        ChallengePiecePlaced,
        Card,
        PiecePresented,
        PostCollapse,
        DrawUpCompleted
    }

    public UIWorld uiWorld;
    public Canvas mainCanvas;
    public WorldCamera worldCamera;

    public UITutorialIntro tutorialIntro;
    public UITutorialOverlay tutorialOverlay;
    public UITutorialVolcanoOverlay tutorialVolcanoOverlay;
    public UIStoreDemo storeDemoOverlay;
    public GameObject preConnect;
    /// <summary>
    /// Set only when ShowPreConnect builds the prefab at runtime, so it is not saved with the
    /// scene.
    /// </summary>
    [NonSerialized]
    public UIPreConnect uiPreConnect;
    public UISplash splash;
    public GameObject bestiaryGO;
    public UISendTicket sendTicket;
    public GameObject appSettingsGO;
    public UIParentalLock parentalLock;
    public GameObject creditsGO;
    public UIDIYMode diyMode;
    public GameObject diyModeUnlocked;
    public UIBestiaryManager bestiary;
    public UICooperativeGameOver cooperativeGameOver;
    public UICompetitiveGameOver competitiveGameOver;
    public UIBecomeFab becomeFab;
    public UIVolcano volcano;
    public SoundSettingsUI soundSettingsUI;
    public UIVictoryTransition victoryTransition;
    public UIGuardianSelect guardianSelect;
    public GameObject moreFunGO;
    public Color decrementColor;
    public UICameraManager cameraManager;
    public Camera warningScreensCamera;


    public UIPlatformDisappeared platformDisconnected;
    public ZeroWeight zeroWeight;
    public UIAppSettings appSettings;

    public SVGImporter.SVGAsset beastIconAir;
    public SVGImporter.SVGAsset beastIconEarth;
    public SVGImporter.SVGAsset beastIconWater;
    public SVGImporter.SVGAsset beastIconDead;

    public Color neutralColor;
    public Color fireColor;
    public Color airColor;
    public Color seaColor;
    public Color landColor;
    public Color actionColor;
    public Color instantColor;
    public Color counterColor;

    public GameObject tutorialButton;
    public GameObject errorButtons;

    [NonSerialized]
    public UIBecomeFab uiBecomeFab;

    /// <summary>
    /// Running score shown on screen. It changes only by the deltas passed to UpdateScoreDisplay,
    /// and OnResetGame and OnGameEnd set it back to zero.
    /// </summary>
    [NonSerialized]
    public int displayedScore = 0;

    public DisplayStateVerifier _displayStateVerifier;
    public UIPlayWithoutCardsOverlay _uiPlayWithoutCardsOverlay;
    public ShowableEventManager _showableEventManager;

    /// <summary>
    /// The single active sequence, or null when none is running. StartUISequence overwrites it, and
    /// a sequence replaced this way never raises onUISequenceFinished.
    /// </summary>
    UISequence _uiSequence = null;

    public UIPlayWithoutCardsOverlay uiPlayWithoutCardsOverlay => _uiPlayWithoutCardsOverlay;

    /// <summary>
    /// Read by T, UnscaledT and ConvertNonskippingToSkippingT, so skipping shortens every duration
    /// computed after the flag turns on.
    /// </summary>
    public bool skippingShowableEvents => _showableEventManager.skipping;

    public void ShowMainCanvas()
    {
        mainCanvas.enabled = true;
    }

    /// <summary>
    /// Goes to the main menu when the platform link is up, or in the editor with the pretend flag
    /// set. Otherwise it goes back to the pre-connect screen.
    /// </summary>
    public void ShowMainMenu()
    {
        HideMoreFun ();

        if (GameManager.instance.bluetooth.connected || (Application.isEditor && GameManager.instance.editorOnlyPretendWeHaveABTConnection))
        {
            GameManager.instance.SetState(GameManager.State.MainMenu);
        }
        else
        {
            GameManager.instance.SetState(GameManager.State.PreConnect);
        }
    }

    public void TriggerOnBeastEndangeredChanged(Beast beast)
    {
        onBeastEndangeredChanged?.Invoke(beast);
    }

    public bool InUISequence()
    {
        return _uiSequence != null;
    }

    /// <summary>
    /// Only Air, Land and Sea have a colour here. Any other element value throws ArgumentException.
    /// </summary>
    public Color GetElementColor(BeastModel.Element element)
    {
        switch (element)
        {
            case BeastModel.Element.Air: return airColor;
            case BeastModel.Element.Land: return landColor;
            case BeastModel.Element.Sea: return seaColor;
            default: throw new ArgumentException();
        }
    }

    /// <summary>
    /// Land maps to the earth icon. Any element other than Air, Land or Sea throws.
    /// </summary>
    public SVGImporter.SVGAsset GetBeastIcon(BeastModel.Element element)
    {
        switch (element)
        {
            case BeastModel.Element.Air: return beastIconAir;
            case BeastModel.Element.Land: return beastIconEarth;
            case BeastModel.Element.Sea: return beastIconWater;
            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Shows the splash instantly first so it is on screen, then starts the game-type transition.
    /// The callback runs when that tween ends.
    /// </summary>
    public void ShowSplashAnimated(BaseTween.OnTweenEnd onDoneAnimating)
    {
        ShowSplashInstant();
        splash.TransitionGameTypeIn(onDoneAnimating);
    }

    /// <summary>
    /// In competitive mode the guardian select is activated in the background (foreground false),
    /// so the guardians themselves are not shown yet.
    /// </summary>
    public void ShowSplashInstant()
    {
        if (GameManager.instance.competitive)
        {
            ShowGuardianSelect (false);
        }
        else
        {
            HideGuardianSelect();
        }

        uiWorld.TurnOn();
        splash.Show();
    }

    public void HideSplash()
    {
        splash.Hide();
    }

    /// <summary>
    /// The world camera is turned off while the bestiary is open, and HideBestiary turns it back
    /// on.
    /// </summary>
    public void ShowBestiary()
    {
        bestiaryGO.SetActive(true);
        bestiary.Show();
        worldCamera.cam.enabled = false;
    }

    public void HideBestiary()
    {
        // The bestiary's background is torn down before the view is hidden and its object
        // deactivated.
        bestiary.BackgroundDestroy(this);
        bestiary.Hide();
        bestiaryGO.SetActive(false);
        worldCamera.cam.enabled = true;
    }

    public void ShowSendTicket()
    {
        sendTicket.gameObject.SetActive(true);
        sendTicket.ShowPage(UISendTicket.Page.SendTicket);
    }

    public void HideSendTicket()
    {
        sendTicket.gameObject.SetActive(false);
    }

    public void ShowParentalLock()
    {
        parentalLock.gameObject.SetActive(true);
    }

    public void HideParentalLock()
    {
        parentalLock.gameObject.SetActive(false);
    }

    public void ShowCredits()
    {
        creditsGO.SetActive(true);
    }

    public void HideCredits()
    {
        creditsGO.SetActive(false);
    }

    public void ShowDIYMode()
    {
        diyMode.gameObject.SetActive(true);
        diyMode.Show();
    }

    public void HideDIYMode()
    {
        diyMode.gameObject.SetActive(false);
        diyMode.Hide();
    }

    /// <summary>
    /// App settings are refreshed only when the game is in that state, so an open settings screen
    /// shows the newly unlocked mode.
    /// </summary>
    public void ShowDIYUnlockedOverlay()
    {
        diyModeUnlocked.gameObject.SetActive(true);
        if (GameManager.instance.state == GameManager.State.AppSettings)
        {
            appSettingsGO.GetComponent<UIAppSettings>().RefreshDIYModeState();
        }
    }

    public void HideDIYUnlockedOverlay()
    {
        diyModeUnlocked.gameObject.SetActive(false);
    }

    public void ShowAppSettings()
    {
        appSettingsGO.SetActive(true);
        appSettings.Show();
    }

    public void HideAppSettings()
    {
        appSettingsGO.SetActive(false);
        appSettings.Hide();
    }

    public void TransitionToGame(BaseTween.OnTweenEnd onDoneTransitioning)
    {
        splash.TransitionSplashOut(onDoneTransitioning);
        MusicManager.instance.StartTransitionToGame();
    }

    /// <summary>
    /// Every warning overlay change ends with RefreshCamerasForWarningScreens, so the active camera
    /// always matches which warnings are visible.
    /// </summary>
    public void ShowZeroWeight()
    {
        zeroWeight.Show();
        RefreshCamerasForWarningScreens();
    }

    public void HideZeroWeight()
    {
        zeroWeight.Hide();
        RefreshCamerasForWarningScreens();
    }

    /// <summary>
    /// Called when the link comes back. It hides the disconnected overlay, tells the music to
    /// recover and switches back to the world camera if no other warning is showing.
    /// </summary>
    public void BluetoothConnected()
    {
        platformDisconnected.Hide();
        MusicManager.instance.PlatformReconnected();
        RefreshCamerasForWarningScreens();
    }

    public void ShowDisconnected()
    {
        platformDisconnected.Show();
        MusicManager.instance.PlatformDisconnected();
        RefreshCamerasForWarningScreens();
    }

    /// <summary>
    /// Activates the game root only when it is inactive, and also hides the big message.
    /// </summary>
    public void ShowGameBeforePiece()
    {
        if (!uiWorld.game.activeSelf)
        {
            uiWorld.game.SetActive(true);
        }

        uiWorld.bigMessage.Hide();
    }

    public void ShowGamePiecePresented()
    {
        if (!uiWorld.game.activeSelf)
        {
            uiWorld.game.SetActive(true);
        }
    }

    public void ShowGamePiecePlayed()
    {
        if (!uiWorld.game.activeSelf)
        {
            uiWorld.game.SetActive(true);
        }
    }

    public void HideGameBeforePiece()
    {
    }

    public void HideGamePiecePresented()
    {
    }

    public void HideGamePiecePlayed()
    {
    }

    /// <summary>
    /// Builds the screen on first use by loading the PreConnect prefab from Resources as a child of
    /// this object. A zero sizeDelta makes it fill the parent if its anchors stretch. Sibling index
    /// 2 sets its draw order among the siblings.
    /// </summary>
    public void ShowPreConnect()
    {
        if (preConnect == null)
        {
            var prefab = Resources.Load<GameObject>("PreConnect");
            preConnect = Instantiate(prefab, transform);
            preConnect.GetRectTransform().sizeDelta = Vector2.zero;
            preConnect.transform.SetSiblingIndex(2);
            uiPreConnect = preConnect.GetComponent<UIPreConnect>();
        }

        preConnect.SetActive(true);
    }

    /// <summary>
    /// Destroys the instance rather than just hiding it, so the next ShowPreConnect loads the
    /// prefab again. It is safe to call when nothing was created.
    /// </summary>
    public void HidePreConnect()
    {
        if (preConnect != null)
        {
            preConnect.SetActive(false);
            Destroy(preConnect);
            preConnect = null;
        }
    }

    /// <summary>
    /// Hides the tutorial overlay so it does not sit on top of the intro.
    /// </summary>
    public void ShowTutorialIntro()
    {
        tutorialIntro.go.SetActive(true);
        tutorialIntro.Show();
        tutorialOverlay.go.SetActive(false);
    }

    public void HideTutorialIntro()
    {
        Logging.LogInfo("hide tut intro");
        tutorialIntro.go.SetActive(false);
    }

    /// <summary>
    /// Turns the world on and resets it before activating the selector. Guardians are shown only
    /// when foreground is true.
    /// </summary>
    public void ShowGuardianSelect(bool foreground)
    {
        uiWorld.TurnOn();
        uiWorld.Reset();
        guardianSelect.gameObject.SetActive(true);
        if (foreground)
        {
            guardianSelect.ShowGuardians();
        }
    }

    public void HideGuardianSelect()
    {
        guardianSelect.gameObject.SetActive(false);
    }

    public void ShowMoreFun()
    {
        moreFunGO.SetActive(true);
    }

    public void HideMoreFun()
    {
        moreFunGO.SetActive(false);
    }

    public void ShowStoreDemo()
    {
        storeDemoOverlay.gameObject.SetActive(true);
        storeDemoOverlay.Setup();
    }

    public void HideStoreDemo()
    {
        storeDemoOverlay.gameObject.SetActive(false);
    }

    public void ShowPiecePresentation(PieceStackEntry pieceStackEntry)
    {
        ShowPiecePresentation(pieceStackEntry.pieceToResolve);
    }

    /// <summary>
    /// Sets up the constellation and then decides how the camera moves in. Migrate, Cross and the
    /// four fire element pieces target a beast. If the beast held by the scan-select sprite has a
    /// UI beast, the sprite is marked as used and the camera moves over 0.7s after a 0.5s delay.
    /// Every other case marks it unused and moves at once.
    /// </summary>
    public void ShowPiecePresentation(PieceManager.Piece pieceType)
    {
        SetupConstellation(pieceType);

        bool usesTargetedBeast = false;
        switch (pieceType)
        {
            case PieceManager.Piece.Migrate:
            case PieceManager.Piece.Cross:
            case PieceManager.Piece.ElementFireFire:
            case PieceManager.Piece.ElementFireAir:
            case PieceManager.Piece.ElementFireLand:
            case PieceManager.Piece.ElementFireSea:
                usesTargetedBeast = true;
                break;
        }

        if (usesTargetedBeast)
        {
            if (uiWorld.GetUIBeastForBeast(uiWorld.scanSelectSprite.beast) != null)
            {
                uiWorld.scanSelectSprite.UsedToSelect();
                AddConstellationCameraTargetOnDelay(0.7f, 0.5f);
            }
            else
            {
                uiWorld.scanSelectSprite.NotUsedToSelect();
                AddConstellationCameraTarget(0.7f);
            }
        }
        else
        {
            uiWorld.scanSelectSprite.NotUsedToSelect();
            AddConstellationCameraTarget(0.7f);
        }
    }

    /// <summary>
    /// Returns the WaitForTween so a coroutine can yield on the camera move.
    /// </summary>
    public WaitForTween AddConstellationCameraTarget(float duration)
    {
        return cameraManager.AddCameraTarget(UICameraManager.CameraTarget.Constellation, duration);
    }

    public void AddConstellationCameraTargetOnDelay(float duration, float delay)
    {
        cameraManager.AddConstellationCameraTargetOnDelay(duration, delay);
    }

    public WaitForTween RemoveConstellationCameraTarget(float duration)
    {
        return cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.Constellation, duration);
    }

    public void AddCardAreaCameraTarget()
    {
        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.CardArea, 0.7f);
    }

    public void RemoveCardAreaCameraTarget()
    {
        cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CardArea, 0.7f);
    }

    public void AddDeepSpaceCameraTarget()
    {
        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.DeepSpace, 0.7f);
    }

    public void RemoveDeepSpaceCameraTarget()
    {
        cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.DeepSpace, 0.7f);
    }

    /// <summary>
    /// Idle only when the camera manager and the world camera have both stopped moving.
    /// </summary>
    public bool IsCameraIdle()
    {
        return cameraManager.IsIdle () && worldCamera.IsIdle();
    }

    /// <summary>
    /// Does nothing when no sequence runs. Otherwise it skips the events first so the skip flag is
    /// read when the camera tween is shortened. A scaled 0.7s at Medium becomes 0.7 / 1.1 * 0.15 ≈
    /// 0.095s. It then skips the sequence and raises onCancelUI.
    /// </summary>
    public void SkipUI()
    {
        Logging.LogInfo("SkipUI");

        if (_uiSequence != null)
        {
            _showableEventManager.Skip();

            cameraManager.ChangeTweenDuration (ConvertNonskippingToSkippingT (new BaseDurational.Duration (0.7f, true)));
            _uiSequence.Skip();

            onCancelUI?.Invoke();
        }
    }

    /// <summary>
    /// Only clears the event manager's skip state. A sequence that has already been skipped stays
    /// skipped.
    /// </summary>
    public void CancelSkipUI()
    {
        _showableEventManager.CancelSkip();
    }

    /// <summary>
    /// Returns the number of seconds that should be consumed with the given raw time. Animations
    /// such as fade ins and outs should use this to compute their length, and if they do they should
    /// use absolute positioning of their timers based on assuming they started on the exact same frame
    /// as their ancestors.
    /// </summary>
    public float T(float t)
    {
        // While skipping, every duration drops to 15%, so T(2) gives 0.3s. Otherwise T(2) gives 3s
        // at Slow, 2.2s at Medium and 1.5s at Fast. An unknown speed is treated as Slow.
        if (skippingShowableEvents)
        {
            return t * 0.15f;
        }
        else
        {
            switch (GameManager.instance.persistenceManager.uiSpeed)
            {
                case UISpeed.Slow: return t * 1.5f;
                case UISpeed.Medium: return t * 1.1f;
                case UISpeed.Fast: return t * 0.75f;
                default: return t * 1.5f;
            }
        }
    }

    /// <summary>
    /// Unlike T, it ignores the speed setting and marks the result as unscaled. It shortens the
    /// time to 15% only while skipping during a collapse, so 2s becomes 0.3s.
    /// </summary>
    public BaseDurational.Duration UnscaledT(float t)
    {
        // if we're skipping then show the UI, else it will get stuck at the "skipping" screen for 
        // the duration of the unscaled tween.
        if (GameManager.instance.uiManager.skippingShowableEvents && GameManager.instance.collapseManager.collapsed)
        {
            t *= 0.15f;
        }

        return new BaseDurational.Duration(t, false);
    }

    public float ConvertNonskippingToSkippingT(BaseDurational.Duration duration)
    {
        // This is meant to be called only while skipping. Outside a skip it logs an error but
        // still returns a converted value.
        if (!skippingShowableEvents)
        {
            Logging.LogError("ConvertNonskippingToSkippingT, not currently skipping");
        }

        var seconds = duration.duration;

        // Unscaled durations outside a collapse are returned unchanged, because UnscaledT would
        // not have shortened them.
        if (!duration.scaled && !GameManager.instance.collapseManager.collapsed)
        {
            return seconds;
        }

        // A scaled duration first has the speed multiplier divided back out to recover the raw
        // time, then gets the 15% skip factor. For example, 1.5s at Slow gives raw 1.0s and then
        // 0.15s. An unscaled 2s during a collapse gives 0.3s.
        if (duration.scaled)
        {
            switch (GameManager.instance.persistenceManager.uiSpeed)
            {
                case UISpeed.Slow: seconds /= 1.5f; break;
                case UISpeed.Medium: seconds /= 1.1f; break;
                case UISpeed.Fast: seconds /= 0.75f; break;
                default: seconds /= 1.5f; break;
            }
        }

        return seconds * 0.15f;
    }

    /// <summary>
    /// Allows for lengthening or changing tween durations. Pauses the durational and effectively restarts it using a modified
    /// version of its running time such that if the time has been spent at a given percentage of the original duration, then
    /// it will now be spent at the same percentage of the new duration.
    /// </summary>
    public void ChangeDuration(BaseDurational durational)
    {
        // Durationals that are not running are left alone. The new length comes from the skip
        // conversion of the durational's current duration.
        if(durational.running)
        {
            durational.ChangeDuration(ConvertNonskippingToSkippingT(durational.duration));
        }
    }

    /// <summary>
    /// True when the showable event manager has events queued, which is what the sequence
    /// coroutines will pump.
    /// </summary>
    public bool HasSequence()
    {
        return _showableEventManager.HasShowableEvents();
    }

    public void StartStartOfTurnSequence()
    {
        // The tutorial overlay animates out before every sequence start except the challenge piece
        // placement.
        GameManager.instance.uiManager.tutorialOverlay.AnimateOut();

        StartUISequence(StartOfTurnSequenceCoroutine(), SequenceType.StartOfTurn);
    }

    public void StartPresentedPieceSequence()
    {
        GameManager.instance.uiManager.tutorialOverlay.AnimateOut();

        Logging.LogInfo("StartPresentedPieceSequence");

        // The camera moves to the card-sequence target only when there are events to show.
        if (HasSequence())
        {
            // wait for camera to get into position
            cameraManager.AddCameraTarget(UICameraManager.CameraTarget.WorldCardSequence, 0.7f);
        }

        StartUISequence(PiecePresentedSequenceCoroutine(), SequenceType.PiecePresented);
    }

    public void StartPlacedPieceSequence(PieceManager.PieceData currentPiece)
    {
        GameManager.instance.uiManager.tutorialOverlay.AnimateOut();

        // wait for camera to get into position
        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.ArtefactSequence, T(0.7f));

        StartUISequence(PiecePlacedSequenceCoroutine (currentPiece), SequenceType.PiecePlaced);
    }

    public void StartPlacedChallengePieceSequence(PieceManager.PieceData currentPiece)
    {
        // wait for camera to get into position
        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.ArtefactSequence, T(0.7f));

        StartUISequence(PiecePlacedSequenceCoroutine(currentPiece), SequenceType.ChallengePiecePlaced);
    }

    public void StartCardSequence()
    {
        Logging.LogInfo("StartCardSequence");

        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.WorldCardSequence, 0.7f);
        
        StartUISequence(CardSequenceCoroutine(), SequenceType.Card);
    }

    public void StartCaveCardSequence()
    {
        Logging.LogInfo("StartCaveCardSequence");

        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.CardCaveSequence, 0.7f);

        StartUISequence(CardSequenceCoroutine(), SequenceType.Card);
    }

    public void StartPostCollapseSequence()
    {
        Logging.LogInfo("StartPostCollapseSequence");

        StartUISequence(PostCollapseSequenceCoroutine(), SequenceType.PostCollapse);
    }

    public void StartDrawUpCompletedSequence()
    {
        Logging.LogInfo("StartDrawUpCompletedSequence");

        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.WorldCardSequence, 0.7f);

        StartUISequence(DrawUpCompletedSequenceCoroutine(), SequenceType.DrawUpCompleted);
    }

    /// <summary>
    /// Replaces _uiSequence and raises onUISequenceStarted. The coroutine first advances when
    /// Update pumps it.
    /// </summary>
    private void StartUISequence(IEnumerator coroutine, SequenceType sequenceType)
    {
        _uiSequence = new UISequence(coroutine, sequenceType);

        onUISequenceStarted?.Invoke();
    }

    public void AddShowableEvent(BaseShowableEvent showableEvent)
    {
        _showableEventManager.AddShowableEvent(showableEvent);
    }

    public void AddLegacyShowableEvent(LegacyShowableEvent legacyShowableEvent)
    {
        _showableEventManager.AddLegacyShowableEvent(legacyShowableEvent);
    }

    /// <summary>
    /// Resets the volcano's tick index and time before showing it, so a warning always starts from
    /// zero. It then sets the sky text for the collapse type.
    /// </summary>
    public void ShowWobbleWarning(WeightManager.CollapseType type)
    {
        Logging.LogInfo("show volcano ", type, " ", Time.frameCount);

        volcano.gameObject.SetActive(true);
        volcano.tickI = -1;
        volcano.SetTime(0);

        SetWobbleWarningReason(type);
    }

    public void ShowGuardianSpeech(CompetitivePlayer player, string text)
    {
        // Looks up the guardian by the player's region.
        ShowGuardianSpeech (player.region, text);
    }

    public void ShowGuardianSpeech(BeastModel.Element region, string text)
    {
        uiWorld.competitive.GetGuardian (region).speechBubble.Show (text);
    }

    /// <summary>
    /// Does nothing outside competitive mode. In competitive mode it hides all three guardians'
    /// bubbles.
    /// </summary>
    public void HideGuardianSpeech()
    {
        if (GameManager.instance.competitive)
        {
            uiWorld.competitive.airGuardian.speechBubble.Hide();
            uiWorld.competitive.seaGuardian.speechBubble.Hide ();
            uiWorld.competitive.landGuardian.speechBubble.Hide ();
        }
    }

    /// <summary>
    /// Plays smoke and sparks, shows the competitive figure and moves the camera to the competitive
    /// collapse target within 0.1s. HideWobbleWarning undoes the figure and the camera move.
    /// </summary>
    public void ShowWobbleWarningCompetitive(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        uiWorld.volcanoSmoke.Play();
        uiWorld.volcanoSparks.Play();
        uiWorld.competitive.alberick.Show();
        cameraManager.AddCameraTarget(UICameraManager.CameraTarget.CompetitiveCollapse, 0.1f);
    }

    /// <summary>
    /// Spawns a star at the beast, cursed if the beast is cursed, and flies it to a random offset
    /// inside the stars' fade-out ranges while fading it. Returns T(2), the flight and fade time,
    /// so callers can wait. When moveStarInPause is true the star keeps moving while paused.
    /// </summary>
    public float FadeOutStar(UIBeast uiBeast, bool moveStarInPause = false)
    {
        Vector3 vecFrom = uiBeast.transform.position;
        var fromScore = uiBeast.beast.identity.cursed ? Star.Variety.Cursed : Star.Variety.Normal;
        var star = uiWorld.stars.CreateStar (vecFrom, (Star.Variety)fromScore);
        star.SetDestination(star.transform.position + new Vector3(UnityEngine.Random.Range(uiWorld.stars.fadeOutOffsetXMin, uiWorld.stars.fadeOutOffsetXMax), UnityEngine.Random.Range(uiWorld.stars.fadeOutOffsetYMin, uiWorld.stars.fadeOutOffsetYMax), 0));
        star.SetTangents(Star.TangentHintState.Beast, Star.TangentHintState.FadeOut);
        star.SetTimeToTarget(1);
        star.ComplicateCurve();
        star.StartMoving(T(2));
        star.FadeOut(T(2));
        star.ignorePauseFlow = moveStarInPause;
        GameManager.instance.sfxManager.PlayDefinitionWithName("ScoreDecrease");

        // The star is only deactivated, not destroyed, when its path ends.
        star.onPathEnd += () =>
        {
            star.gameObject.SetActive(false);
        };

        return T(2);
    }

    /// <summary>
    /// The reverse of FadeOutStar: the star starts at a random offset around the target and flies
    /// onto it over T(2). The finish sound plays when the path ends, not when the flight starts.
    /// </summary>
    public Star FadeInStar(Transform target, Star.Variety variety, float sfxGain)
    {
        var star = uiWorld.stars.CreateStar (target.position + new Vector3 (UnityEngine.Random.Range (uiWorld.stars.fadeOutOffsetXMin, uiWorld.stars.fadeOutOffsetXMax), UnityEngine.Random.Range (uiWorld.stars.fadeOutOffsetYMin, uiWorld.stars.fadeOutOffsetYMax), 0), variety);
        star.SetParticleTrailColor(null, variety);
        star.SetDestination(target.position);
        star.SetTangents(Star.TangentHintState.FadeIn, Star.TangentHintState.Beast);
        star.SetTimeToTarget(1);
        star.ComplicateCurve();
        star.StartMoving(T(2));
        star.FadeIn(T(2));

        star.onPathEnd += () =>
        {
            star.gameObject.SetActive(false);

            // Normal and Cursed stars play the increase sound, and any other variety plays the
            // decrease sound, both scaled by sfxGain.
            if (variety == Star.Variety.Normal || variety == Star.Variety.Cursed)
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("ScoreIncrease", 1.0f * sfxGain);
            }
            else
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("ScoreDecrease", 1.0f * sfxGain);
            }
        };

        return star;
    }

    public void SetWobbleWarningReason(WeightManager.CollapseType type)
    {
        // Over-weight stable or live states show the stable warning, and wrong-piece placements
        // show the wrong-piece text. Every other named type shows the rebuild warning. Unknown
        // shows the stable warning only before any piece has been played. An unlisted type throws.
        switch (type)
        {
            case WeightManager.CollapseType.PlacingSteadyUnder:
                volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                break;
            case WeightManager.CollapseType.PlacingSteadyBetween:
                volcano.SetSkyText(Localizer.Value("game.wrongpiecewarning"));
                break;
            case WeightManager.CollapseType.PlacingSteadyOver:
                volcano.SetSkyText(Localizer.Value("game.wrongpiecewarning"));
                break;
            case WeightManager.CollapseType.PlacingLiveUnder:
                volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                break;
            case WeightManager.CollapseType.Unstable:
                volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                break;
            case WeightManager.CollapseType.StableOver:
                volcano.SetSkyText(Localizer.Value("game.stablewarning"));
                break;
            case WeightManager.CollapseType.StableUnder:
                volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                break;
            case WeightManager.CollapseType.LiveOver:
                volcano.SetSkyText(Localizer.Value("game.stablewarning"));
                break;
            case WeightManager.CollapseType.LiveUnder:
                volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                break;
            case WeightManager.CollapseType.Unknown:
                if (GameManager.instance.pieceManager.piecesPlayed == 0)
                {
                    volcano.SetSkyText(Localizer.Value("game.stablewarning"));
                }
                else
                {
                    volcano.SetSkyText(Localizer.Value("game.rebuildwarning"));
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The competitive figure and the camera target are removed only in competitive mode. The
    /// volcano object is deactivated in either mode.
    /// </summary>
    public void HideWobbleWarning()
    {
        Logging.LogInfo("hide volcano ", Time.frameCount);
        volcano.gameObject.SetActive(false);

        if (GameManager.instance.competitive)
        {
            uiWorld.competitive.alberick.Hide();
            cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CompetitiveCollapse, 0.1f);
        }
    }

    public void ShowVolcanoAftereffects(float volcanoUnitDuration)
    {
        // Chooses the sound by duration: below 3 is soft, 3 up to 6 is medium, and 6 or more is
        // the full sound. For example, 4.5 plays the medium one.
        if (volcanoUnitDuration < 3)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("TowerRecoveredSoft");
            Logging.LogInfo("TowerRecoveredSoft");
        }
        else if (volcanoUnitDuration < 6)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("TowerRecoveredMedium");
            Logging.LogInfo("TowerRecoveredMedium");
        }
        else
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("TowerRecovered");
            Logging.LogInfo("TowerRecoveredHard");
        }

        Logging.LogInfo("volcanoUnitDuration: " + volcanoUnitDuration);

        uiWorld.volcanoSmoke.Play();
        uiWorld.volcanoSparks.Play();
    }

    /// <summary>
    /// Clears the wobble warning first, then chooses the end screen: competitive, cooperative
    /// victory or cooperative defeat. The sequence is dropped without raising onUISequenceFinished.
    /// </summary>
    public void ShowEnd()
    {
        HideWobbleWarning();

        if (GameManager.instance.competitive)
        {
            uiWorld.TurnOff();
            competitiveGameOver.ShowGameOver();
        }
        else if (GameManager.instance.victory)
        {
            cooperativeGameOver.ShowVictory();
        }
        else
        {
            cooperativeGameOver.ShowDefeat();
        }

        GameManager.instance.sfxManager.StopSoundEffect("StarWhoosh", -1);

        _uiSequence = null;
    }

    /// <summary>
    /// Uses the same three branches as ShowEnd. In competitive mode it always fires the defeat
    /// events of the competitive screen.
    /// </summary>
    public void FireEndEvents()
    {
        if (GameManager.instance.competitive)
        {
            competitiveGameOver.FireDefeatEvents();
        }
        else if (GameManager.instance.victory)
        {
            cooperativeGameOver.FireVictoryEvents();
        }
        else
        {
            cooperativeGameOver.FireDefeatEvents();
        }
    }

    /// <summary>
    /// The miracle is instantiated with no parent, so the caller must place it in the hierarchy.
    /// </summary>
    public UIMiracle AddMiracle(Miracle miracle)
    {
        var uiMiracleGameObject = Instantiate(uiWorld.miraclePrefab);
        var uiMiracle = uiMiracleGameObject.GetComponent<UIMiracle>();

        uiMiracle.Init(miracle);

        return uiMiracle;
    }

    /// <summary>
    /// Loads the piece's assets for the constellation, name and category. It then runs
    /// UpdateConstellation so the line fill is correct straight away, not only on the next frame.
    /// </summary>
    public void SetupConstellation(PieceManager.Piece piece)
    {
        var pieceAssets = GameManager.instance.pieceManager.GetPieceAssets(piece);

        uiWorld.constellation.Setup(pieceAssets.constellationPrefab);
        uiWorld.pieceName.text = pieceAssets.name;
        uiWorld.pieceType.text = pieceAssets.categoryString;

        UpdateConstellation();
    }

    /// <summary>
    /// Stars are created fully transparent, and then only the empty stars fade in, over T(1).
    /// </summary>
    public void ShowConstellation(int starCount,  int antiStarCount, int cursedStarCount)
    {
        uiWorld.stars.CreateStars(uiWorld.constellation.constellation, starCount, antiStarCount, cursedStarCount);

        uiWorld.stars.SetAlpha(0);
        uiWorld.stars.SetEmptyAlpha(0);

        uiWorld.stars.FadeInEmptyStars(T(1));
    }

    /// <summary>
    /// The same as the single-constellation overload, but spreads the stars across several
    /// constellations.
    /// </summary>
    public void ShowConstellation(ConstellationPrefab[] constellations, int starCount, int antiStarCount, int cursedStarCount)
    {
        uiWorld.stars.CreateStars (constellations, starCount, antiStarCount, cursedStarCount);

        uiWorld.stars.SetAlpha (0);
        uiWorld.stars.SetEmptyAlpha (0);

        uiWorld.stars.FadeInEmptyStars (T (1));
    }

    /// <summary>
    /// Adds the delta to the running total, not to the model's score. When uiWorld has a
    /// competitive part, the guardian for that region also moves by the same delta from its own
    /// displayed score.
    /// </summary>
    public void UpdateScoreDisplay(int popChange, BeastModel.Element regionForUpdate)
	{
		displayedScore += popChange;
        uiWorld.scoreDisplay.SetScore(displayedScore);

        if (uiWorld.competitive)
        {
            var uiBeastGuardian = uiWorld.competitive.GetGuardian(regionForUpdate);
            uiBeastGuardian.SetScore(uiBeastGuardian.displayScore + popChange);
        }
	}

    /// <summary>
    /// The beast's population is also moved from its displayed value, so every change must go
    /// through these methods to keep the display in step. The flags are passed on to SetPop.
    /// </summary>
    public void UpdateScoreDisplayAndBeast(int popChange, BeastModel.Element regionForUpdate, UIBeast uiBeastForUpdate, bool ignoreEndangered = false, bool ignoreBecomeElemental = false, bool dontSetStack = false)
    {
        UpdateScoreDisplay(popChange, regionForUpdate);
        uiBeastForUpdate.SetPop(uiBeastForUpdate.displayPop + popChange, ignoreEndangered, ignoreBecomeElemental, dontSetStack);
    }

    /// <summary>
    /// Also passes the region, delta and message duration to the decoration manager.
    /// </summary>
    public void UpdateScoreDisplayAndBeastAndDecoration(int popChange, BeastModel.Element regionForUpdate, UIBeast uiBeastForUpdate, float decorationMessageDuration, bool ignoreEndangered = false, bool ignoreBecomeElemental = false, bool dontSetStack = false)
    {
        UpdateScoreDisplayAndBeast(popChange, regionForUpdate, uiBeastForUpdate, ignoreEndangered, ignoreBecomeElemental, dontSetStack);
        uiWorld.decorationManager.Change(regionForUpdate, popChange, decorationMessageDuration);
    }

    /// <summary>
    /// onInit is subscribed to both OnGameEnd and then OnResetGame. Since handlers run in the order
    /// they were added, init does the end cleanup before the reset.
    /// </summary>
    void OnEnable()
    {
        GameManager.instance.onGameEnd += OnGameEnd;
        GameManager.instance.onResetGame += OnResetGame;
        GameManager.instance.onGameStart += OnGameStart;
        GameManager.instance.onInit += OnGameEnd;
        GameManager.instance.onInit += OnResetGame;

        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += ShowWobbleWarningCompetitive;

        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer += ShowWobbleWarning;
        GameManager.instance.collapseManager.onUpdateCollapseType += SetWobbleWarningReason;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer += HideWobbleWarning;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += HideWobbleWarning;

        // The error-forcing buttons appear only when GameManager has error forcing enabled.
        if (GameManager.instance.enableErrorForcing)
        {
            errorButtons.SetActive(true);
        }
        else
        {
            errorButtons.SetActive(false);
        }
    }

    void OnDisable()
    {
        // GameManager.instance may already be null when this runs, so unsubscribing is skipped in
        // that case.
        if (GameManager.instance != null)
        {
			GameManager.instance.onResetGame -= OnResetGame;
			GameManager.instance.onGameStart -= OnGameStart;
			GameManager.instance.onInit -= OnResetGame;
			GameManager.instance.onGameEnd -= OnGameEnd;
			GameManager.instance.onInit -= OnGameEnd;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= ShowWobbleWarningCompetitive;

			GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer -= ShowWobbleWarning;
			GameManager.instance.collapseManager.onUpdateCollapseType -= SetWobbleWarningReason;
			GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer -= HideWobbleWarning;
			GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= HideWobbleWarning;
        }
    }

    /// <summary>
    /// The order each frame is: check the sequence's requirements, refresh the constellation fill,
    /// track the volcano latch in a cooperative collapse, then pump the sequence.
    /// </summary>
    void Update()
    {
        _uiSequence?.CheckRequirements();
        
		UpdateConstellation ();

        if (GameManager.instance.collapseManager.collapsed && !GameManager.instance.competitive)
        {
            volcano.SetTime(GameManager.instance.collapseManager.cooperativeCollapseManager.collapseLatchPosition);
        }

        if (_uiSequence != null)
        {
            _uiSequence.Pump();

            // _uiSequence is cleared before verifying and raising the event. A handler can then
            // start the next sequence without it being overwritten back to null.
            if (_uiSequence.IsFinished())
            {
                var finishedSequenceType = _uiSequence.sequenceType;
                _uiSequence = null;
                _displayStateVerifier.Verify();
                onUISequenceFinished?.Invoke(finishedSequenceType);
            }               
        }
    }

	/// <summary>
	/// Runs only while a piece entry is waiting to be placed. A null latch position draws the lines
	/// empty, and otherwise the fill follows the latch value.
	/// </summary>
	void UpdateConstellation()
	{
		if (GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace () != null)
		{
			var bestPossibleLatchPosition = GameManager.instance.piecePlacementManager.placeLatchPosition;

			if (bestPossibleLatchPosition != null)
			{
				uiWorld.constellation.SetLinesFill((float)bestPossibleLatchPosition);
			}
			else
			{
				uiWorld.constellation.SetLinesFill(0);
			}
		}
	}

    /// <summary>
    /// Hides every screen and overlay, puts the world camera back in place of the warning camera,
    /// and sets the score to zero. The sound settings object is reactivated only if one is
    /// assigned.
    /// </summary>
    void OnResetGame()
    {
        uiWorld.TurnOn();
        uiWorld.Reset();
        HidePreConnect();
        HideBestiary();
        HideSendTicket();
        HideAppSettings();
        HideGameBeforePiece();
        HideGamePiecePlayed();
        HideGamePiecePresented();
        HideWobbleWarning();
        HideTutorialIntro();
        HideParentalLock();
        HideZeroWeight();
        HideCredits();
        HideDIYMode();
        HideDIYUnlockedOverlay();
        HideGuardianSelect();
        HideGuardianSpeech();
        tutorialOverlay.Hide();
        cooperativeGameOver.Hide();
        competitiveGameOver.Hide();
        platformDisconnected.Hide();
        becomeFab.Hide();
        victoryTransition.Hide();
        tutorialVolcanoOverlay.Hide();
        storeDemoOverlay.Hide ();
        worldCamera.cam.enabled = true;
        warningScreensCamera.enabled = false;
        if (soundSettingsUI != null)
        {
            soundSettingsUI.gameObject.SetActive(true);
        }
        volcano.gameObject.SetActive(false);
        cameraManager.ResetCameraOnResetGame();
        displayedScore = 0;
    }

    /// <summary>
    /// Makes the disconnected overlay match GameManager's flag at game start, then switches cameras
    /// to match.
    /// </summary>
    void OnGameStart()
    {
        if (GameManager.instance.platformDisconnected)
        {
            platformDisconnected.Show();
        }
        else
        {
            platformDisconnected.Hide();
        }

        RefreshCamerasForWarningScreens();
    }

    /// <summary>
    /// Drops the running sequence without a finish event and clears the queued events, so the next
    /// game starts with nothing pending.
    /// </summary>
    void OnGameEnd()
    {
        uiWorld.EndGame();
        displayedScore = 0;
        _uiSequence = null;
        _showableEventManager.ClearShowableEvents();
    }

    /// <summary>
    /// Pieces with two elements play both element sounds. Two miracle pieces use different sounds
    /// in competitive mode. Pieces not listed play nothing extra.
    /// </summary>
    void PlaySuccessfullyPlacedSfx(PieceManager.Piece type)
    {
        switch (type)
        {
            case PieceManager.Piece.Migrate:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceMigrate");
                break;
            case PieceManager.Piece.Cross:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceCross");
                break;
            case PieceManager.Piece.MiracleDistraction:
                if (GameManager.instance.competitive)
                {
                    GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceLife");
                }
                else
                {
                    GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceDistraction");
                }
                break;
            case PieceManager.Piece.MiracleTiming:
                if (GameManager.instance.competitive)
                {
                    GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceBalance");
                }
                else
                {
                    GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceHaste");
                }
                break;
            case PieceManager.Piece.MiracleWeight:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceWeight");
                break;
            case PieceManager.Piece.ElementFireFire:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementFire");
                break;
            case PieceManager.Piece.ElementFireAir:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementFire");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementAir");
                break;
            case PieceManager.Piece.ElementFireLand:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementFire");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementLand");
                break;
            case PieceManager.Piece.ElementFireSea:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementFire");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementSea");
                break;
            case PieceManager.Piece.ElementAirAir:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementAir");
                break;
            case PieceManager.Piece.ElementAirLand:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementAir");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementLand");
                break;
            case PieceManager.Piece.ElementAirSea:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementAir");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementSea");
                break;
            case PieceManager.Piece.ElementLandLand:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementLand");
                break;
            case PieceManager.Piece.ElementLandSea:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementSea");
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementLand");
                break;
            case PieceManager.Piece.ElementSeaSea:
                GameManager.instance.sfxManager.PlayDefinitionWithName("PlaceElementSea");
                break;
        }
    }

    public void VerifyDisplayedState()
    {
        _displayStateVerifier.Verify();
    }

    /// <summary>
    /// Exactly one of the two cameras is enabled. The world camera is used only when both the
    /// disconnected and zero-weight overlays are hidden.
    /// </summary>
    void RefreshCamerasForWarningScreens()
    {
        if (platformDisconnected.hidden && zeroWeight.hidden)
        {
            worldCamera.cam.enabled = true;
            warningScreensCamera.enabled = false;
        }
        else
        {
            worldCamera.cam.enabled = false;
            warningScreensCamera.enabled = true;
        }
    }

    /*
     * UISequences here
     */
    IEnumerator StartOfTurnSequenceCoroutine()
    {
        // Each coroutine passes on every result from PumpShowableEvents, so the sequence ends only
        // when the event queue is drained.
        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }

        // Removes the music filter only after all events have been shown.
        MusicManager.instance.ChangeToSnapshot(MusicManager.instance.config.noFilter, 1f);
    }

    IEnumerator PiecePresentedSequenceCoroutine()
    {
        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }

        MusicManager.instance.ChangeToSnapshot(MusicManager.instance.config.noFilter, 1f);
    }

    IEnumerator PiecePlacedSequenceCoroutine(PieceManager.PieceData currentPiece)
    {
        // Both placement sounds play on the first pump, before any event is shown.
        GameManager.instance.sfxManager.PlayDefinitionWithName("SuccessfullyPlaced");
        PlaySuccessfullyPlacedSfx(currentPiece.type);

        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }
    }

    IEnumerator CardSequenceCoroutine()
    {
        // The card-action music snapshot fades in over 0.5s at the start and is replaced by
        // noFilter over 1s at the end.
        MusicManager.instance.ChangeToSnapshot(MusicManager.instance.config.cardAction, 0.5f);

        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }

        MusicManager.instance.ChangeToSnapshot(MusicManager.instance.config.noFilter, 1f);
    }

    IEnumerator PostCollapseSequenceCoroutine()
    {
        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }
    }

    IEnumerator DrawUpCompletedSequenceCoroutine()
    {
        foreach (var showableEventResult in _showableEventManager.PumpShowableEvents())
        {
            yield return showableEventResult;
        }
    }

    /// <summary>
    /// Starts play first, then lets the tutorial manager decide whether to reset.
    /// </summary>
    public void OnPressStart()
    {
        GameManager.instance.BeginPlay();
        GameManager.instance.cooperativeTutorialManager.MaybeReset();
    }

    public void OnPressChangeMode()
    {
        GameManager.instance.ChangeMode();
    }

    public void OnPressShowAppSettings()
    {
        GameManager.instance.SetState(GameManager.State.AppSettings);
    }

    public void OnPressShowBestiary()
    {
        GameManager.instance.SetState(GameManager.State.Bestiary);
    }

    public void OnPressShowStore()
    {
        // When a parental lock is set, and the platform flag is not, the shop opens only after the
        // passcode is entered. The state in effect before the lock screen is saved first so that a
        // failed or cancelled check returns to it.
        if (!AmazonFireTV.Platform.AmazonFireTV && GameManager.instance.persistenceManager.hasParentalLock)
        {
            var thenState = GameManager.instance.state;

            GameManager.instance.SetState(GameManager.State.ParentalLock);
            GameManager.instance.uiManager.parentalLock.CheckPasscode(() =>
            {
                GameManager.instance.OpenShop();
            }, () =>
            {
                GameManager.instance.SetState(thenState);
            });
        }
        else
        {
            GameManager.instance.OpenShop();
        }
    }

    public void OnPressStartTutorial()
    {
        GameManager.instance.StartTutorial(false);
    }

    public void OnPressOutboundPrompt()
    {
        // Uses the same passcode gate as the store, but with no platform exception.
        if (GameManager.instance.persistenceManager.hasParentalLock)
        {
            var thenState = GameManager.instance.state;

            GameManager.instance.SetState(GameManager.State.ParentalLock);
            GameManager.instance.uiManager.parentalLock.CheckPasscode(() =>
            {
                UIOutboundPrompt.OpenOutboundUrl();
            }, () =>
            {
                GameManager.instance.SetState(thenState);
            });
        }
        else
        {
            UIOutboundPrompt.OpenOutboundUrl();
        }
    }
}
