/*
 * Shows a localized, region-specific speech bubble from the drawing player's guardian to ask for
 * card draws, points the camera at that guardian and toggles the play-without-cards overlay. Show
 * moves to Showing and Hide back to Hidden. A competitive collapse moves a Showing prompt to
 * Suspended, and ResumeFollowingCollapse restores it from the stored _text and _player. The stored
 * player and draw-up type also let ShowCardAlreadyInHand rebuild the current prompt. When the game
 * enters DrawUpAtStart, the start-of-game prompt appears for the current player.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class GuardianDrawUpPromptManager : MonoBehaviour
{
    public enum State
    {
        Hidden,
        Showing,
        Suspended,
    }

    public enum DrawUpType
    {
        StartOfGame,
        EndOfTurn,
        AdHoc
    }

    public State _state;

    public DrawUpType _drawUpType;
    public string _text;
    /// <summary>
    /// Hide and suspend/resume read this player's guardian, so Show must have run at least once
    /// before they do.
    /// </summary>
    public CompetitivePlayer _player;

    UIPlayWithoutCardsOverlay playWithoutCardsOverlay
    {
        get { return GameManager.instance.uiManager.uiPlayWithoutCardsOverlay; }
    }

    /// <summary>
    /// The text is chosen by how many cards the player holds. Counts of 2 or more below
    /// startHandSize log an error and show a null text. The option to disable cards is offered only
    /// while no player has drawn anything.
    /// </summary>
    public void PromptDrawUpAtStartOfGame(CompetitivePlayer player)
    {
        int cardsDrawn = player.cardCount;
        int totalCardsDrawn = GameManager.instance.playerManager.players.Sum(p =>
        {
            return p.cardCount;
        });

        string text = null;
        if (cardsDrawn == 0)
        {
            text = Localizer.Value("card.prompt.start.drawUp.first.for" + player.region);
        }
        else if(cardsDrawn == 1)
        {
            text = Localizer.Value("card.prompt.start.drawUp.second.for" + player.region);
        }
        else if (cardsDrawn < GameManager.instance.cardManager.startHandSize)
            Logging.LogError("draw up prompt needed, but no localized text! cardsDrawn is ", cardsDrawn.ToString());

        Show(player, DrawUpType.StartOfGame, text);

        if(totalCardsDrawn == 0)
        {
            playWithoutCardsOverlay.ShowDisableCardsOption();
        }
        else
        {
            playWithoutCardsOverlay.HideDisableCardsOption();
        }
    }

    /// <summary>
    /// Only hands of 0, 1 or 2 cards have text; any larger count logs an error and shows a null
    /// text.
    /// </summary>
    public void PromptDrawUpAtEndOfTurn(CompetitivePlayer player)
    {
        int cardsDrawn = player.cardCount;

        string text = null;
        if (cardsDrawn == 0)
        {
            text = Localizer.Value("card.prompt.drawUp.first.for" + player.region);
        }
        else if (cardsDrawn == 1)
        {
            text = Localizer.Value("card.prompt.drawUp.second.for" + player.region);
        }
        else if (cardsDrawn == 2)
        {
            text = Localizer.Value("card.prompt.drawUp.third.for" + player.region);
        }
        else
            Logging.LogError("draw up prompt needed, but no localized text! cardsDrawn is ", cardsDrawn.ToString());

        Show(player, DrawUpType.EndOfTurn, text);
    }

    public void PromptAdHocDrawUp(AdHocDrawUpStackEntry drawUpStackEntry)
    {
        string text = Localizer.Value("card.prompt.oldTricks.drawUp.for" + drawUpStackEntry.player.region);

        Show(drawUpStackEntry.player, DrawUpType.AdHoc, text);

        // This effect sound keeps playing until Hide stops it.
        GameManager.instance.sfxManager.PlayDefinitionWithName("OldTricksSparks", 1);
    }

    /// <summary>
    /// Builds the key from the active draw-up type, whose hand holds the card and the scanner's
    /// region. For example, at start of game with the scanner holding the card itself and region R,
    /// the key is "card.prompt.start.drawUp.cardInYourHandAlready.by" plus R. An unknown type
    /// throws.
    /// </summary>
    public void ShowCardAlreadyInHand(CompetitivePlayer cardScannedByPlayer, CompetitivePlayer cardHeldByPlayer, CardDefinition cardDefinition)
    {
        CompetitivePlayer currentPlayer = GameManager.instance.playerManager.currentPlayer;

        Dictionary<string, string> typeReplacements= new Dictionary<string, string>() {
            { "playerwithcard", cardHeldByPlayer.region.GetName() },
            { "card", Localizer.Value("card.name."+cardDefinition.action)},
        };

        string text = null;
        string key=null;

        var scannedPlayerIsHeldPlayer= cardHeldByPlayer == cardScannedByPlayer;

        switch (_drawUpType)
        {
            case DrawUpType.StartOfGame:
                key = "card.prompt.start.drawUp.";
                break;
            case DrawUpType.EndOfTurn:
                key = "card.prompt.drawUp.";
                break;
            case DrawUpType.AdHoc:
                key = "card.prompt.oldTricks.drawUp.";
                break;

        default:
                throw new ArgumentOutOfRangeException("Invalid used in _drawUpType in ShowCardAlreadyInHand");

        }

        if (scannedPlayerIsHeldPlayer)
            key += "cardInYourHandAlready.by";
        else
            key += "cardInSomeonesHandAlready.by";

        key +=  cardScannedByPlayer.region;

        text = Localizer.Value(key,typeReplacements);

        // While a prompt is active, the warning goes to that prompt's player, and the draw-up type
        // is kept so later warnings use the same key prefix.
        Show(IsDrawingUp() ? _player : currentPlayer, _drawUpType, text);
    }

    public void DrawUpCompleted()
    {
        Hide();
    }

    public void ResumeFollowingCollapse()
    {
        AttemptResumePrompt();
    }

    /// <summary>
    /// Suspended counts as drawing up, so a prompt hidden by a collapse still directs warnings to
    /// its player.
    /// </summary>
    public bool IsDrawingUp()
    {
        return _state == State.Showing || _state == State.Suspended;
    }

    void OnEnable()
    {
        GameManager.instance.onSetState += OnSetState;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCompetitiveCollapse;
    }

    void OnDisable()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.onSetState -= OnSetState;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnStartCompetitiveCollapse;
        }
    }

    void OnSetState(GameManager.State state)
    {
        if (state == GameManager.State.DrawUpAtStart)
        {
            PromptDrawUpAtStartOfGame(GameManager.instance.playerManager.currentPlayer);
        }
    }

    void OnStartCompetitiveCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        AttemptSuspendPrompt();
    }

    void OnCancelCompetitiveCollapse()
    {
        AttemptResumePrompt();
    }

    /// <summary>
    /// Acts only from Showing. The DrawUp camera target is not removed here, which is why Show only
    /// adds it when coming from Hidden.
    /// </summary>
    void AttemptSuspendPrompt()
    {
        if (_state == State.Showing)
        {
            _state = State.Suspended;
            playWithoutCardsOverlay.Hide();

            UIManager uiManager = GameManager.instance.uiManager;

            UIWorldGuardian targetGuardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);
            targetGuardian.HideTopSpeechBubble();

            uiManager.uiWorld.competitive.ShowAllPlayingGuardians();

            uiManager.worldCamera.CutToMainScreen();
        }
    }

    /// <summary>
    /// Acts only from Suspended and redisplays the stored text for the stored player.
    /// </summary>
    void AttemptResumePrompt()
    {
        if (_state == State.Suspended)
        {
            _state = State.Showing;
            playWithoutCardsOverlay.Show();

            UIManager uiManager = GameManager.instance.uiManager;

            UIWorldGuardian targetGuardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);
            targetGuardian.ShowTopSpeechBubble(_text);

            uiManager.uiWorld.competitive.HideAllGuardiansBut(targetGuardian);

            uiManager.worldCamera.CutToGuardian(targetGuardian);
        }
    }

    /// <summary>
    /// Text, guardian and camera are refreshed on every call. The overlay is shown and the state
    /// set only when not already Showing, and the camera target is added only from Hidden, because
    /// it is still registered while Suspended.
    /// </summary>
    void Show(CompetitivePlayer player, DrawUpType drawUpType,string text)
    {
        _text = text;
        _player = player;
        _drawUpType = drawUpType;

        UIManager uiManager = GameManager.instance.uiManager;

        UIWorldGuardian targetGuardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);

        if (_state != State.Showing)
        {
            if (_state == State.Hidden)
                uiManager.cameraManager.AddCameraTarget(UICameraManager.CameraTarget.DrawUp, 0.7f);

            _state = State.Showing;
            playWithoutCardsOverlay.Show();
        }

        uiManager.worldCamera.CutToGuardian(targetGuardian);

        targetGuardian.ShowTopSpeechBubble(_text);
        uiManager.uiWorld.competitive.HideAllGuardiansBut(targetGuardian);
    }

    /// <summary>
    /// Does nothing when already Hidden; otherwise removes the camera target that Show added.
    /// </summary>
    void Hide()
    {
        if (_state != State.Hidden)
        {
            _state = State.Hidden;
            playWithoutCardsOverlay.Hide();
            UIManager uiManager = GameManager.instance.uiManager;
            UIWorldGuardian targetGuardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);
            uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.DrawUp, 0.7f);
            uiManager.worldCamera.CutToMainScreen();
            targetGuardian.HideTopSpeechBubble();
            uiManager.uiWorld.competitive.ShowAllPlayingGuardians();

            GameManager.instance.sfxManager.StopSoundEffect("OldTricksSparks", -1f);
        }
    }
}
