/*
 * Takes each scanned card, whether from the Bluetooth NFC callback or a debug call, and sends it
 * to one handler picked by game state, turn step and stack contents. Those handlers cover drawing
 * at game start, drawing at end of turn, an ad hoc draw-up entry on the stack, scans during a UI
 * sequence, and playing a card. A played card is discarded by its owner, pushed onto the shared
 * stack and put in Ready state. The UI then collects beast or piece choices through BeastPicked
 * and PiecePicked, and CardConfirmed pops the entry and runs its action. Cards scanned during a UI
 * sequence wait in a cache until MaybePlayStackedCards pushes them. Bluetooth scans only arrive
 * after Init has run through the onInit event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class CardManager : MonoBehaviour
{
    /// <summary>
    /// Raised by CardPresented before routing, and only when the card's action is available;
    /// routing still happens when it is not.
    /// </summary>
    public delegate void OnCardPresented(CardDefinition cardDefinition);
    public event OnCardPresented onCardPresented;

    /// <summary>
    /// Raised by every SetState call, even when the state is unchanged, and also directly after an
    /// ad hoc draw-up.
    /// </summary>
    public delegate void OnStateChanged();
    public event OnStateChanged onStateChanged;

    /// <summary>
    /// Inspector context menu entry that scans this definition through DebugScanCard with uid 0.
    /// </summary>
    [ContextMenuItem("Scan", "DebugScanCard")]
    public CardDefinition debugScanCard;

    /// <summary>
    /// TryPresentingCard searches this list by cardID; a scanned ID with no match is logged and
    /// dropped.
    /// </summary>
    public List<CardDefinition> cards;

    public List<CardDefinition.CardAction> unlockableCards;

    /// <summary>
    /// CanDrawUpMoreAtStart compares a player's cardCount against _startHandSize; with 3,
    /// start-of-game drawing continues until the player holds 3 cards.
    /// </summary>
    public int _startHandSize;
    public int _maxHandSize;
    public int _maxDrawUpPerTurn;
    public int startHandSize { get { return _startHandSize; } }
    public int maxHandSize { get { return _maxHandSize; } }
    public int maxDrawUpPerTurn { get { return _maxDrawUpPerTurn; } }

    [Header("Internal")]
    public List<CardStackEntry> _cachedCards;

    public int fromAshesResurrectionPop = 19;


    /// <summary>
    /// Idle means no card is in progress, Ready means a card sits on the stack for selection and
    /// confirmation, and Confirmed is set while its action runs.
    /// </summary>
    public CardManager.State _state;
    public CardManager.State state { get { return _state; } }

    /// <summary>
    /// Time.time of the latest successful draw. For _deadTimeAfterDrawUp seconds after it, play
    /// scans are ignored: with a draw at 10.0 and 1 second, a scan at 10.8 is dropped and one at
    /// 11.1 is accepted.
    /// </summary>
    public float _lastDrawUpTime;
    public float _deadTimeAfterDrawUp = 1;

    /// <summary>
    /// Null when the stack is empty or its top entry is not a card entry, for example an ad hoc
    /// draw-up entry.
    /// </summary>
    CardStackEntry currentCard
    {
        get {
            var stackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry();
            return (stackEntry != null && stackEntry.IsCardStackEntry()) ? stackEntry.cardStackEntry : null;
        }
    }

    public enum State
    {
        Idle,
        Ready,
        Confirmed,
    }

    public void DebugScanCard()
    {
        CardPresented(0, debugScanCard);
    }

    public void DebugScanCardWithUID(ulong uid, CardDefinition cardDefinition)
    {
        CardPresented(uid,cardDefinition);
    } 

    /// <summary>
    /// Scans in any GameManager state not listed here are ignored. Inside a game the checks run in
    /// priority order: the DrawUp turn step first, then a running UI sequence, then an ad hoc
    /// draw-up on the stack, then idle versus a card already in progress.
    /// </summary>
    public void ProcessPresentedCard(ulong uid,CardDefinition card)
    {
        switch (GameManager.instance.state)
        {
            case (GameManager.State.DrawUpAtStart):
            {
                ScanCardInDrawUpAtStart(uid, card);
                break;
            }

            case (GameManager.State.GameBeforePiece):
            case (GameManager.State.GamePiecePresented):
            case (GameManager.State.GamePiecePlayed):
            {

                if (GameManager.instance.turnStepManager.turnStep == TurnStepManager.TurnStep.DrawUp)
                {
                    ScanCardInDrawUp(uid, card);
                }
                else if (GameManager.instance.uiManager.InUISequence())
                {
                    ScanCardInUIAnimation(uid, card);
                }
                else//For OldTricks card.
                if (GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry())
                {
                    ScanCardInAdHocDrawUp(uid, card);
                }
                else if (state == State.Idle)
                {
                    ScanCardInIdle(uid, card);
                }
                else
                {
                    ScanCardInActivatingCard(uid, card);
                }
                break;
            }
        }

    }

    /// <summary>
    /// Returns an empty list when no card entry is on top or its beast selections are complete.
    /// </summary>
    public ReadOnlyCollection<Beast> GetBeastSelectionCandidates()
    {
        if (currentCard != null && IsWaitingForBeastSelections())
        {
            return CardDefinition.GetSelectableBeastsForCard(currentCard).AsReadOnly();
        }
        else return new List<Beast>().AsReadOnly();
    }

    public bool CanDrawUpMoreAtStartForCurrentPlayer()
    {
        return CanDrawUpMoreAtStart(GameManager.instance.playerManager.currentPlayer);
    }
    /// <summary>
    /// Sets Confirmed, removes the top entry and runs its action, then updates the score. The state
    /// stays Confirmed until MaybePlayStackedCards or a reset changes it.
    /// </summary>
    public void CardConfirmed()
    {
        SetState(State.Confirmed);
        DoCardAction(GameManager.instance.stackManager.AttemptGetTopStackEntry());
        GameManager.instance.scoreManager.UpdateScore();
    }

    /// <summary>
    /// A turn may end only when no card is in progress, no scans are cached and the stack top is
    /// neither a card nor an ad hoc draw-up.
    /// </summary>
    public bool IsReadyToEndTurn()
    {
        return state == State.Idle &&
            _cachedCards.Count == 0 &&
            !GameManager.instance.stackManager.TopIsCardStackEntry() &&
            !GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry();
    }

    /// <summary>
    /// Example: a card needs 2 beasts, 1 is chosen and 3 are selectable, so 1 is still needed and
    /// this returns true. If no beast is selectable it returns false, so a card without enough
    /// targets does not wait for them.
    /// </summary>
    public bool IsWaitingForBeastSelections()
    {
        if (GameManager.instance.stackManager.TopIsCardStackEntry())
        {
            var cardStackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry().cardStackEntry;

            int cardSelectionCount = CardDefinition.GetRequiredSelectedBeastsCount(cardStackEntry.card.action);
            var currentSelectedCount = cardStackEntry.beastSelections.Count;

            var selectableBeastCount = CardDefinition.GetSelectableBeastsForCard(cardStackEntry).Count;

            int stillNeedToSelectCount = cardSelectionCount - currentSelectedCount;

            return (stillNeedToSelectCount > 0 && stillNeedToSelectCount <= selectableBeastCount);
        }
        else return false;
    }

    /// <summary>
    /// True only when the action needs a piece, at least one candidate piece exists and none has
    /// been chosen yet.
    /// </summary>
    public bool IsWaitingForPieceSelection()
    {
        if (GameManager.instance.stackManager.TopIsCardStackEntry())
        {
            var cardStackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry().cardStackEntry;

            return (CardDefinition.RequiresPieceSelection(cardStackEntry.action) &&
                CardDefinition.GetPiecesForSelection(cardStackEntry).Count > 0 &&
                !cardStackEntry.maybeSelectedPiece.HasValue);
        }
        else return false;
    }

    /// <summary>
    /// A beast outside the selectable set is ignored. The card becomes Ready once no more
    /// selections are needed.
    /// </summary>
    public void BeastPicked(Beast pickedBeast)
    {
        List<Beast> selectableBeasts = CardDefinition.GetSelectableBeastsForCard(currentCard);

        if (selectableBeasts.Contains(pickedBeast))
        {
            currentCard.AddBeastSelection(new BeastSelection(pickedBeast));
            if (!IsWaitingForBeastSelections())
            {
                SetState(State.Ready);
            }

            GameManager.instance.stackManager.NotifyStackChanged();
        }
    }

    /// <summary>
    /// Does not check the piece against GetPiecesForSelection; it sets Ready every time.
    /// </summary>
    public void PiecePicked(PieceManager.Piece piece)
    {
        currentCard.SetPiece(piece);
        SetState(State.Ready);

        GameManager.instance.stackManager.NotifyStackChanged();
    }

    public void SkipDrawUpAndDisableCards()
    {
        GameManager.instance.SwitchToCompetitiveWithoutCardsGameType();
    }

    /// <summary>
    /// Cached cards go onto the stack first, so the card played next is whatever entry then sits on
    /// top. With no card on top the manager returns to Idle.
    /// </summary>
    public void MaybePlayStackedCards()
    {
        PushCachedCardsToCardStack();

        if (GameManager.instance.stackManager.TopIsCardStackEntry())
        {
            PlayTopCard();
        }
        else
        {
            SetState(State.Idle);
        }
    }

    /// <summary>
    /// The Bluetooth subscription is made later in Init, not here.
    /// </summary>
    void OnEnable()
    {
        GameManager.instance.onResetGame += OnResetGame;
        GameManager.instance.onInit += Init;

        GameManager.instance.piecePresentingManager.onIsPiecePresentingBlocked += OnIsPiecePresentingBlocked;
        GameManager.instance.piecePlacementManager.onIsPiecePlacementBlocked += OnIsPiecePlacementBlocked;
    }

    void Init()
    {
        GameManager.instance.bluetooth.onCardPresented += TryPresentingCard;
    }

    void OnDisable()
    {
        GameManager.instance.onResetGame -= OnResetGame;
        GameManager.instance.onInit -= Init;
        GameManager.instance.piecePresentingManager.onIsPiecePresentingBlocked -= OnIsPiecePresentingBlocked;
        GameManager.instance.piecePlacementManager.onIsPiecePlacementBlocked -= OnIsPiecePlacementBlocked;
    }

    void SetState(State state)
    {
        _state = state;

        if (onStateChanged != null)
            onStateChanged();
    }

    /// <summary>
    /// The entry is removed before its action runs, so stack queries made during the action see the
    /// entry beneath it. Cascades are applied after the action.
    /// </summary>
    void DoCardAction(StackEntry stackEntry)
    {
        var cardStackEntry = stackEntry.cardStackEntry;

        Logging.LogInfo("doing action " + cardStackEntry.action);

        GameManager.instance.stackManager.RemoveTopStackEntry();

        CardActionHelper.DoCardAction(cardStackEntry);

        GameManager.instance.beastModel.ApplyCascades();
    }

    /// <summary>
    /// Only ever sets flags to true, so any block another handler has set stays in place. During an
    /// ad hoc draw-up, caching the piece is blocked as well as placing it.
    /// </summary>
    private void OnIsPiecePresentingBlocked(PieceManager.Piece piece, ref bool piecePlacementBlocked, ref bool cachingBlocked)
    {
        if (state != State.Idle)
        {
            piecePlacementBlocked = true;
        }

        if (GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry())
        {
            piecePlacementBlocked = true;
            cachingBlocked = true;
        }
    }

    private void OnIsPiecePlacementBlocked(PieceManager.Piece piece, ref bool piecePlacementBlocked)
    {
        if (state != State.Idle ||
            GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry())
        {
            piecePlacementBlocked = true;
        }
    }

    /// <summary>
    /// Drops cached scans and returns to Idle, raising onStateChanged.
    /// </summary>
    void OnResetGame()
    {
        _cachedCards.Clear();
        SetState(State.Idle);
    }

    /// <summary>
    /// errorCode and batchNumber are not used; only the card ID is matched.
    /// </summary>
    void TryPresentingCard(ulong uid,int cardID, BluetoothInterface.NFCErrorCode errorCode, int batchNumber)
    {
        var card = cards.FirstOrDefault(c => c.cardID == cardID);
        if (card != null)
        {
            CardPresented(uid, card);
        }
        else
        {
            Logging.LogError("card not recognized " + cardID);
        }
    }

    /// <summary>
    /// Scans are ignored entirely while collapsed. The draw-up handlers check availability again
    /// through CheckCardActionAvailability.
    /// </summary>
    void CardPresented(ulong uid, CardDefinition card)
    {
        if (GameManager.instance.collapseManager.collapsed)
            return;

        bool isCardActionAvailable = GameManager.instance.availabilityManager.IsCardActionAvailable(card.action);

        if (isCardActionAvailable && onCardPresented != null)
            onCardPresented(card);

        ProcessPresentedCard(uid,card);
    }

    /// <summary>
    /// card.GetPlayer(uid) returns the player already holding this physical card, if any. After a
    /// draw, once the current player reaches startHandSize play passes to the next player. When
    /// every player is full, placement and the first turn begin; otherwise the next player is
    /// prompted.
    /// </summary>
    void ScanCardInDrawUpAtStart(ulong uid,CardDefinition card)
    {
        if (GameManager.instance.availabilityManager.CheckCardActionAvailability(card.action))
        {
            CompetitivePlayer alreadyHaveIt = card.GetPlayer(uid);

            if (alreadyHaveIt != null)
            {
                GameManager.instance.guardianDrawUpPromptManager.ShowCardAlreadyInHand(GameManager.instance.playerManager.currentPlayer, alreadyHaveIt, card);
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUpFailed", 1);
            }
            else
            {

                // Starts the dead time that stops this same scan from also playing a card.
                _lastDrawUpTime = Time.time;

                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUp", 1);

                GameManager.instance.playerManager.currentPlayer.DrawCard(uid,card);

                GameManager.instance.SendStartDrawUpCardScanAnalytics(GameManager.instance.playerManager.currentPlayer, card);

                if (!CanDrawUpMoreAtStartForCurrentPlayer())
                {
                    GameManager.instance.guardianDrawUpPromptManager.DrawUpCompleted();

                    GameManager.instance.playerManager.IncrementPlayer();
                    GameManager.instance.uiManager.StartStartOfTurnSequence();

                    if (GameManager.instance.playerManager.players.All(p => !CanDrawUpMoreAtStart(p)))
                    {
                        GameManager.instance.StartNewPlacementCycle();
                        GameManager.instance.turnStepManager.StartNewTurn();
                    }
                    else
                    {
                        GameManager.instance.guardianDrawUpPromptManager.PromptDrawUpAtStartOfGame(GameManager.instance.playerManager.currentPlayer);
                    }
                }
                else
                {
                    GameManager.instance.guardianDrawUpPromptManager.PromptDrawUpAtStartOfGame(GameManager.instance.playerManager.currentPlayer);
                }
            }
        }

    }

    /// <summary>
    /// Drawing ends the turn once the hand is full or the turn's draw-up allowance is used up;
    /// otherwise the end-of-turn prompt is shown again.
    /// </summary>
    void ScanCardInDrawUp(ulong uid,CardDefinition card)
    {
        if (GameManager.instance.availabilityManager.CheckCardActionAvailability(card.action))
        {

            CompetitivePlayer alreadyHaveIt = card.GetPlayer(uid);

            if (alreadyHaveIt != null)
            {
                GameManager.instance.guardianDrawUpPromptManager.ShowCardAlreadyInHand(GameManager.instance.playerManager.currentPlayer, alreadyHaveIt, card);
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUpFailed", 1);
            }
            else
            {
                _lastDrawUpTime = Time.time;

                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUp", 1);

                GameManager.instance.playerManager.currentPlayer.DrawCard(uid,card);

                GameManager.instance.SendDrawUpCardScanAnalytics(GameManager.instance.playerManager.currentPlayer, card);

                if (GameManager.instance.playerManager.currentPlayer.HasFullHand() || !GameManager.instance.turnStepManager.CanDrawUpMoreThisTurn())
                {
                    GameManager.instance.guardianDrawUpPromptManager.DrawUpCompleted();
                    GameManager.instance.gameFlowManager.CompetitiveTurnEnded();
                }
                else
                {
                    GameManager.instance.guardianDrawUpPromptManager.PromptDrawUpAtEndOfTurn(GameManager.instance.playerManager.currentPlayer);
                }
            }
        }
    }

    /// <summary>
    /// The draw goes to the player stored in the ad hoc entry, not to the current player.
    /// </summary>
    void ScanCardInAdHocDrawUp(ulong uid,CardDefinition card)
    {
        if (GameManager.instance.availabilityManager.CheckCardActionAvailability(card.action))
        {

            // Read before RemoveTopStackEntry, because afterwards the top no longer holds this
            // entry.
            var adHocDrawUpStackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry().adHocDrawUpStackEntry;
            CompetitivePlayer alreadyHaveIt = card.GetPlayer(uid);

            if (alreadyHaveIt != null)
            {
                GameManager.instance.guardianDrawUpPromptManager.ShowCardAlreadyInHand(adHocDrawUpStackEntry.player, alreadyHaveIt, card);
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUpFailed", 1);
            }
            else
            {
                _lastDrawUpTime = Time.time;

                GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanUpForOldTricks", 1);

                GameManager.instance.stackManager.RemoveTopStackEntry();
                adHocDrawUpStackEntry.player.DrawCard(uid,card);

                GameManager.instance.SendAdHocCardScanAnalytics(adHocDrawUpStackEntry.player, card);

                // _state does not change here, so listeners are notified directly instead of
                // through SetState.
                if (onStateChanged != null)
                    onStateChanged();

                GameManager.instance.guardianDrawUpPromptManager.DrawUpCompleted();

                GameManager.instance.uiManager.AddShowableEvent(new DrawUpCompletedShowableEvent());
                GameManager.instance.uiManager.StartDrawUpCompletedSequence();
            }
        }
    }

    /// <summary>
    /// Only a card whose uid some player holds is played, and it is discarded from that owner, who
    /// need not be the current player.
    /// </summary>
    void ScanCardInIdle(ulong uid,CardDefinition cardDefinition)
    {
        Logging.LogInfo("ScanCardInIdle: " + cardDefinition);

        CompetitivePlayer cardOwner = cardDefinition.GetPlayer(uid);

        if(NotInPostDrawUpDeadTime() && cardOwner != null)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanPlayed", 1);
        
            cardOwner.DiscardCard(uid,cardDefinition);
            PlayCard(cardDefinition, cardOwner);    
        }
    }

    /// <summary>
    /// The card is cached rather than stacked, and the UI sequence is skipped whether or not the
    /// scan was accepted.
    /// </summary>
    void ScanCardInUIAnimation(ulong uid,CardDefinition cardDefintion)
    {

        CompetitivePlayer cardOwner = cardDefintion.GetPlayer(uid);

        if (!GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry() &&  cardOwner != null && NotInPostDrawUpDeadTime())
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanPlayed", 1);

            cardOwner.DiscardCard(uid,cardDefintion);
            var cardStackEntry = new CardStackEntry(cardDefintion, cardOwner);

            _cachedCards.Add(cardStackEntry);
        }
        
        GameManager.instance.uiManager.SkipUI();
    }

    /// <summary>
    /// Plays a further card while one is already in progress; the new entry goes on top of the
    /// stack.
    /// </summary>
    void ScanCardInActivatingCard(ulong uid,CardDefinition cardDefinition)
    {
        Logging.LogInfo("ScanCardInActivatingCard: " + cardDefinition);

        CompetitivePlayer cardOwner = cardDefinition.GetPlayer(uid);

        if (NotInPostDrawUpDeadTime() && cardOwner != null)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("CardScanPlayed", 1);

            cardOwner.DiscardCard(uid,cardDefinition);

            PlayCard(cardDefinition, cardOwner);
        }
    }

    /// <summary>
    /// Analytics reports the current player as the scanner alongside the card's owner.
    /// </summary>
    void PlayCard(CardDefinition card, CompetitivePlayer cardOwner)
    {
        var cardStackEntry = new CardStackEntry(card, cardOwner);
        var stackEntry = new StackEntry(cardStackEntry);
        GameManager.instance.stackManager.AddStackEntry(stackEntry);
        GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();

        PlayTopCard();

        GameManager.instance.SendPlayedCardScanAnalytics(GameManager.instance.playerManager.currentPlayer, cardOwner,card);
    }

    /// <summary>
    /// Requires a card entry on top of the stack, since the log line reads its card.
    /// </summary>
    void PlayTopCard()
    {
        var cardStackEntry = currentCard;

        SetState(State.Ready);

        MusicManager.instance.ChangeToSnapshot(MusicManager.instance.config.cardScanned, 0.5f);

        Logging.LogInfo("card: " + cardStackEntry.card + " - should be showing UI");
    }

    bool CanDrawUpMoreAtStart(CompetitivePlayer player)
    {
        return player.cardCount < _startHandSize;
    }

    /// <summary>
    /// Pushes in list order, then clears so the same cards are never pushed twice.
    /// </summary>
    void PushCachedCardsToCardStack()
    {
        foreach (var cachedCard in _cachedCards)
        {
            var stackEntry = new StackEntry(cachedCard);
            GameManager.instance.stackManager.AddStackEntry(stackEntry);
        }
        _cachedCards.Clear();
    }

    /// <summary>
    /// A strict comparison, so a scan at exactly the boundary time is still ignored.
    /// </summary>
    bool NotInPostDrawUpDeadTime()
    {
        return Time.time > _lastDrawUpTime + _deadTimeAfterDrawUp;
    }
}
