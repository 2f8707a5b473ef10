/*
 * Resolves a card that has come off the stack. DoCardAction dispatches on the entry's action to
 * one handler per card. Each handler checks the entry's beast or piece selections and changes game
 * state through managers reached via GameManager.instance. It then queues a showable event on the
 * UI manager describing the outcome, or a failed-selection event or failure dialogue when the
 * selections don't fit. After the handler runs, one of two UI card sequences is started, chosen
 * from the stack as it stood before the handler. The class keeps no state of its own; everything
 * it reads or changes lives in the managers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Stateless helper with only static methods, so it can be called from anywhere without an
/// instance.
/// </summary>
public class CardActionHelper
{
    /// <summary>
    /// Entry point for resolving one card entry. The handler always runs before a sequence is
    /// started, so whatever it queued is already on the UI manager when the sequence begins.
    /// </summary>
    public static void DoCardAction(CardStackEntry cardStackEntry)
    {
        // Worked out before the switch because DoNopeAction can remove the top stack entry, which
        // is exactly what IsWorldCardSequence inspects for Nope; asking afterwards could give a
        // different answer.
        var isWorldCardSequence = IsWorldCardSequence(cardStackEntry);

        switch (cardStackEntry.action)
        {
            case CardDefinition.CardAction.BaitAndSwitch:
                DoBaitAndSwitchAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.PureChaos:
                DoPureChaosAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.ImmuneCocoon:
                DoImmuneCocoonAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.BoobyTrap:
                DoBoobyTrapAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.AlbericksFury:
                DoAlbericksFury(cardStackEntry);
                break;
            case CardDefinition.CardAction.FightFightFight:
                DoFightFightFightAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.LeechLife:
                DoLeechLifeAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.Nope:
                DoNopeAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.ThankYouKindly:
                DoThankYouKindlyAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.OldTricks:
                DoOldTricksAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.BrinkOfGreatness:
                DoBrinkOfGreatnessAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.FromAshes:
                DoFromAshesAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.CelestialChallenge:
                DoCelestialChallengeAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.Smite:
                DoSmiteAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.TheHex:
                DoTheHexAction(cardStackEntry);
                break;
            case CardDefinition.CardAction.InYourElement:
                DoInYourElementAction(cardStackEntry);
                break;
            // Any action without a case here, including ones with no handler at all, still
            // produces a placeholder event so the UI has something to show.
            default:
                DoPlaceholderCard(cardStackEntry);
                break;
        }

        if (isWorldCardSequence)
        {
            StartWorldCardSequence();
        }
        else
        {
            StartCaveCardSequence();
        }
    }

    /// <summary>
    /// Most actions use the world sequence. Nope uses the cave sequence when it has a card entry to
    /// counter. Thank You Kindly and Pure Chaos use it whenever the stack holds anything. Example:
    /// Nope played on top of another player's card gives false, so the cave sequence starts.
    /// </summary>
    private static bool IsWorldCardSequence(CardStackEntry cardStackEntry)
    {
        switch (cardStackEntry.action)
        {
            case CardDefinition.CardAction.Nope:
                return !GameManager.instance.stackManager.TopIsCardStackEntry();
            case CardDefinition.CardAction.ThankYouKindly:
            case CardDefinition.CardAction.PureChaos:
                return GameManager.instance.stackManager.IsStackEmpty();
            default:
                return true;
        }
    }

    /// <summary>
    /// Thin wrappers so DoCardAction chooses between the two UI sequences by name only.
    /// </summary>
    private static void StartCaveCardSequence()
    {
        GameManager.instance.uiManager.StartCaveCardSequence();
    }

    private static void StartWorldCardSequence()
    {
        GameManager.instance.uiManager.StartCardSequence();
    }

    /// <summary>
    /// Needs exactly two valid selections. Zero, one or three or more show the card's failure
    /// dialogue rather than the generic failed-selection event. The whole selection objects are
    /// passed on, not just their beasts.
    /// </summary>
    private static void DoBaitAndSwitchAction(CardStackEntry cardStackEntry)
    {
        var targetBeastsCount = GetNumValidSelections(cardStackEntry);

        if (targetBeastsCount == 2)
        {
            GameManager.instance.baitAndSwitchManager.ApplyEffect(cardStackEntry.player, cardStackEntry.beastSelections[0], cardStackEntry.beastSelections[1]);
        }
        else
        {
            ShowFailureDialogueSequence(cardStackEntry);
        }
    }

    /// <summary>
    /// Rewrites whatever is on top of the stack: a card entry gets a different card, a piece entry
    /// a different piece. Any other top, or an empty stack, gives the failed-selection event.
    /// </summary>
    private static void DoPureChaosAction(CardStackEntry card)
    {
        var cardManager = GameManager.instance.cardManager;
        var persistenceManager = GameManager.instance.persistenceManager;

        if (GameManager.instance.stackManager.TopIsCardStackEntry())
        {
            var entryToChange = GameManager.instance.stackManager.AttemptGetTopStackEntry().cardStackEntry;

            var allCards = cardManager.cards;

            // Candidate replacements leave out Pure Chaos itself, the card being played
            // and the card being replaced. An unlockable card only qualifies once the player has
            // seen it.
            var cardWhitelistForPureChaos = allCards
                .Where(c => c.action != CardDefinition.CardAction.PureChaos &&
                            c.action != card.card.action &&
                            c.action != entryToChange.card.action)
                .Where(c => persistenceManager.cardsSeen.Contains(c.action) ||
                            !cardManager.unlockableCards.Contains(c.action))
                .ToList();

            // The whole whitelist goes into the event along with the old and new card, so the UI
            // can show what the roll was drawn from.
            var newCard = cardWhitelistForPureChaos.PickRandom();
            // Captured before ChangeCard, since afterwards entryToChange.card holds the new card.
            var previousCard = entryToChange.card;
            entryToChange.ChangeCard(newCard);

            var showableEvent = new ApplyPureChaosToCardShowableEvent(entryToChange, cardWhitelistForPureChaos, newCard, previousCard, entryToChange.player);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else if (GameManager.instance.stackManager.TopIsPieceStackEntry())
        {
            var pieceManager = GameManager.instance.pieceManager;
            var entryToChange = GameManager.instance.stackManager.AttemptGetTopStackEntry().pieceStackEntry;

            // One entry per copy in the box mapping, so a piece type with a count of 3 appears
            // three times in the pool and one with a count of 1 appears once.
            var allPieces = new List<PieceManager.Piece>();
            foreach (var boxPieceMap in pieceManager.boxPieceToCountMapping)
            {
                for (var i = 0; i < boxPieceMap.count; i++)
                {
                    allPieces.Add(boxPieceMap.type);
                }
            }

            // Unlockable pieces are added once each, and only when the player has seen them and
            // they are not legendary.
            allPieces = allPieces.Concat(pieceManager.unlockablePieces
                .Where(p => persistenceManager.piecesSeen.Contains(p) && !pieceManager.legendaryPieces.Contains(p))
            ).ToList();

            // Every copy of the piece being replaced is dropped, so the drawn piece cannot equal
            // it.
            var artefactWhitelistForPureChaos = allPieces.Where(p => p != entryToChange.pieceToResolve).ToList();

            var newPiece = artefactWhitelistForPureChaos.PickRandom();
            var previousPiece = entryToChange.pieceToResolve;
            entryToChange.ChangePieceToResolve(newPiece);

            // The artefact event is tied to the entry's maybeCompetitivePlayerToBenefit, while the
            // card branch uses the entry's player.
            var showableEvent = new ApplyPureChaosToArtefactShowableEvent(entryToChange, artefactWhitelistForPureChaos, newPiece, previousPiece, entryToChange.maybeCompetitivePlayerToBenefit);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            DoFailedSelectionCard(card);
        }
    }

    /// <summary>
    /// Needs exactly one valid selection. Only that selection's beast is handed to the manager,
    /// along with the playing player.
    /// </summary>
    private static void DoImmuneCocoonAction(CardStackEntry cardStackEntry)
    {
        var targetBeastsCount = GetNumValidSelections(cardStackEntry);
        if (targetBeastsCount == 1)
        {
            GameManager.instance.immuneCocoonManager.ApplyEffect(cardStackEntry.player, cardStackEntry.beastSelections[0].targetBeast);
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// The persistent effect is added only when a piece was chosen. The selection event is queued
    /// either way, carrying the entry so the UI can reflect what was or wasn't picked.
    /// </summary>
    private static void DoBoobyTrapAction(CardStackEntry cardStackEntry)
    {
        if (cardStackEntry.maybeSelectedPiece != null)
        {
            var persistentCardEffectManager = GameManager.instance.persistentCardEffectManager;
            persistentCardEffectManager.AddPersistentCardEffect(CardDefinition.CardAction.BoobyTrap, -1, null, cardStackEntry.maybeSelectedPiece);
        }

        var showableEvent = new SelectBoobyTrapArtefactShowableEvent(cardStackEntry);
        GameManager.instance.uiManager.AddShowableEvent(showableEvent);
    }

    /// <summary>
    /// Needs exactly one valid beast. A beast that already has the effect is refilled instead of
    /// getting a second copy, so it never carries two Alberick's Fury effects.
    /// </summary>
    private static void DoAlbericksFury(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);
        if (targetBeastCount == 1)
        {
            var beastSelection = cardStackEntry.beastSelections[0];
            var selectedBeast = beastSelection.targetBeast;

            var persistentCardEffectManager = GameManager.instance.persistentCardEffectManager;

            if (persistentCardEffectManager.DoesBeastHavePersistentEffect(selectedBeast, CardDefinition.CardAction.AlbericksFury))
            {
                persistentCardEffectManager.RefillAlbericksFuryForBeast(selectedBeast);
            }
            else
            {
                // New effects take the manager's albericksFuryDuration, the same value the event
                // below displays.
                persistentCardEffectManager.AddPersistentCardEffect(CardDefinition.CardAction.AlbericksFury, -1, selectedBeast, cardStackEntry.maybeSelectedPiece, null, persistentCardEffectManager.albericksFuryDuration);
            }

            var targetBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(selectedBeast);
            var showableEvent = new ApplyAlbericksFuryShowableEvent(targetBeast, (int) persistentCardEffectManager.albericksFuryDuration);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// Two valid beasts fight; each one's damage is based on the other's pop and passed through
    /// GetModifiedDamage. Exactly one valid beast gives a region-specific text; any other count
    /// gives the failed-selection event.
    /// </summary>
    private static void DoFightFightFightAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);

        if (targetBeastCount == 2)
        {
            var beast1 = cardStackEntry.beastSelections[0].targetBeast;
            var beast2 = cardStackEntry.beastSelections[1].targetBeast;

            // Both damages are computed before either Decrease, so beast2's damage uses beast1's
            // pop before it is reduced. Swapping the order would weaken the second hit.
            var damageFor1 = GameManager.instance.beastModel.GetModifiedDamage(beast1, beast2.pop);
            var damageFor2 = GameManager.instance.beastModel.GetModifiedDamage(beast2, beast1.pop);

            // The value returned by Decrease replaces the computed damage. It is what the event
            // shows, negated.
            damageFor1 = beast1.Decrease(damageFor1);
            damageFor2 = beast2.Decrease(damageFor2);

            var showableEvent = new ApplyFightFightFightShowableEvent(GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast1),
                GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast2), beast1.element, beast2.element, -damageFor1, -damageFor2);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else if (targetBeastCount == 1)
        {
            // The localization key ends in the player's region name, so each region has its own
            // line for this case.
            var showableEvent = new LegacyShowableEvent
            {
                type = LegacyShowableEvent.Type.CardResultGuardianCutinCustomText,
                playedCard = cardStackEntry,
                text = Localizer.Value($"card.results.FightFightFight.unsuccessful.onlyOneBeast.by{cardStackEntry.player.region.ToString()}")
            };
            GameManager.instance.uiManager.AddLegacyShowableEvent(showableEvent);
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// Half of the first beast's pop rounded up, then passed through GetModifiedDamage. Example:
    /// pop 7 gives 3.5, then 4 before modification. Reads selections 0 and 1 without checking, so
    /// the entry must hold at least two.
    /// </summary>
    public static int GetLeechLifeDamage(CardStackEntry cardStackEntry)
    {
        var beast1 = cardStackEntry.beastSelections[0].targetBeast;
        var beast2 = cardStackEntry.beastSelections[1].targetBeast;

        var maybeModifierDamage = Mathf.CeilToInt(beast1.pop * 0.5f);
        var damage = GameManager.instance.beastModel.GetModifiedDamage(beast1, maybeModifierDamage);

        return damage;
    }

    /// <summary>
    /// Two valid beasts: the first always loses half its pop rounded up, and that amount goes to
    /// the second. Example: pop 9 drains 5. Fewer or more valid beasts give the failed-selection
    /// event.
    /// </summary>
    private static void DoLeechLifeAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);

        if (targetBeastCount == 2)
        {
            var beast1 = cardStackEntry.beastSelections[0].targetBeast;
            var beast2 = cardStackEntry.beastSelections[1].targetBeast;

            var element1 = beast1.element;
            var element2 = beast2.element;

            var damage = Mathf.CeilToInt(beast1.pop * 0.5f);
            // When the source beast is cursed and the target is not, the target loses the amount
            // instead of gaining it.
            var oppositeDirection = beast1.identity.cursed && !beast2.identity.cursed;
            // The event is built before any pop changes, and beast1 is cloned, so it holds the
            // values from before the drain.
            var showableEvent = new ApplyLeechLifeShowableEvent(cardStackEntry.player, beast1.Clone(),
                GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast1), GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast2),
                element1, element2, damage, oppositeDirection);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);

            beast1.Decrease(damage);
            if (oppositeDirection)
            {
                beast2.Decrease(damage);
            }
            else
            {
                beast2.Increase(damage);
            }
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// A card entry on top is countered and removed from the stack. Otherwise the attempt fails;
    /// the event also carries the top piece when the top is a piece entry, or null for any other
    /// top.
    /// </summary>
    private static void DoNopeAction(CardStackEntry cardStackEntry)
    {
        var stackManager = GameManager.instance.stackManager;

        if (stackManager.TopIsCardStackEntry())
        {
            var cardStackEntryToNope = stackManager.AttemptGetTopStackEntry().cardStackEntry;

            // Built from the entry fetched before RemoveTopStackEntry, so it still refers to the
            // countered card and its owner.
            var showableEvent = new ApplyNopeShowableEvent(cardStackEntry.player.region, cardStackEntryToNope.player.region, cardStackEntryToNope);

            stackManager.RemoveTopStackEntry();

            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            PieceManager.Piece? pieceToRemove = null;
            if (stackManager.TopIsPieceStackEntry())
            {
                pieceToRemove = stackManager.AttemptGetTopStackEntry().pieceStackEntry.pieceToResolve;
            }
            
            var showableEvent = new UnsuccessfulNopeShowableEvent(cardStackEntry.player, pieceToRemove);
            
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
    }

    /// <summary>
    /// Takes over the top stack entry for the playing player. A card entry changes owner and a
    /// piece entry is marked stolen. An empty stack gives the failed-selection event.
    /// </summary>
    private static void DoThankYouKindlyAction(CardStackEntry cardStackEntry)
    {
        if (!GameManager.instance.stackManager.IsStackEmpty())
        {
            var stackEntryToSteal = GameManager.instance.stackManager.AttemptGetTopStackEntry();
            // The previous owner is read before ChangePlayer or SetStolen overwrite it, so the
            // event can name both sides.
            CompetitivePlayer fromAdHocSource = null;
            if (GameManager.instance.stackManager.TopIsCardStackEntry())
            {
                fromAdHocSource = stackEntryToSteal.cardStackEntry.player;
                stackEntryToSteal.cardStackEntry.ChangePlayer(cardStackEntry.player);
            }
            else if (GameManager.instance.stackManager.TopIsPieceStackEntry())
            {
                fromAdHocSource = stackEntryToSteal.pieceStackEntry.maybeCompetitivePlayerToPlace;
                stackEntryToSteal.pieceStackEntry.SetStolen(cardStackEntry.player);
            }
            else
            {
                // Any other entry kind is only logged. The stack notification and event below
                // still run, with a null source.
                Logging.LogError("Trying to activate Thank You Kindly on DrawUpCardStackEntry");
            }
            
            // Listeners are told after the owner changes, so they see the new owner.
            GameManager.instance.stackManager.NotifyStackChanged();
            var showableEvent = new ApplyThankYouKindlyShowableEvent(stackEntryToSteal, fromAdHocSource, cardStackEntry.player);
            
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);

        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// Pushes a draw-up entry for the playing player onto the stack and queues the event. No
    /// selection is checked, so this card never fails.
    /// </summary>
    private static void DoOldTricksAction(CardStackEntry cardStackEntry)
    {
        var drawUpStackEntry = new AdHocDrawUpStackEntry(cardStackEntry.player);
        GameManager.instance.stackManager.AddStackEntry(new StackEntry(drawUpStackEntry));
        var showableEvent = new ApplyOldTricksShowableEvent();
        GameManager.instance.uiManager.AddShowableEvent(showableEvent);
    }

    /// <summary>
    /// Sets one valid beast's pop to exactly 19 by increasing or decreasing by the difference.
    /// Example: pop 12 gives +7; pop 25 gives a decrease of 6; pop 19 changes nothing, and the
    /// event still shows with amount 0. Any other count shows the failure dialogue.
    /// </summary>
    private static void DoBrinkOfGreatnessAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);

        if (targetBeastCount == 1)
        {
            var beast = cardStackEntry.beastSelections[0].targetBeast;
            var targetPowerLevel = 19;

            // Cloned before the change so the event can show the starting pop.
            var originalBeast = beast.Clone();
            var amount = targetPowerLevel - beast.pop;

            if (amount > 0)
            {
                beast.Increase(amount);
            }
            else if (amount < 0)
            {
                beast.Decrease(-amount);
            }

            var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
            var showableEvent = new ApplyBrinkOfGreatnessShowableEvent(cardStackEntry.player, uiBeast, originalBeast, amount);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            ShowFailureDialogueSequence(cardStackEntry);
        }
    }

    /// <summary>
    /// Counts selections with GetNumValidResurrectionSelections, not the usual check, because the
    /// target must already be extinct. The beast returns at the card manager's
    /// fromAshesResurrectionPop.
    /// </summary>
    private static void DoFromAshesAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidResurrectionSelections(cardStackEntry);

        if (targetBeastCount == 1)
        {
            var beast = cardStackEntry.beastSelections[0].targetBeast;
            beast.ResurrectAtPop(GameManager.instance.cardManager.fromAshesResurrectionPop);
            var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
            // Cloned after resurrection, so the event holds the revived state.
            var showableEvent = new ApplyFromAshesShowableEvent(cardStackEntry.player, uiBeast, beast.Clone());
            
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }

    /// <summary>
    /// The chosen piece must be one the card currently offers. The challenge entry goes to the
    /// player manager's current player, while the fallback event names the card's player.
    /// </summary>
    private static void DoCelestialChallengeAction(CardStackEntry cardStackEntry)
    {
        if (cardStackEntry.maybeSelectedPiece != null &&
            CardDefinition.GetPiecesForSelection(cardStackEntry).Contains(cardStackEntry.maybeSelectedPiece.Value))
        {
            var pieceStackEntry = PieceStackEntry.CreateChallengePieceStackEntry(GameManager.instance.playerManager.currentPlayer, cardStackEntry.maybeSelectedPiece.Value);
            GameManager.instance.stackManager.AddStackEntry(new StackEntry(pieceStackEntry));
        
            var showableEvent = new ApplyCelestialChallengeShowableEvent();
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
        else
        {
            // Shown both when no piece was chosen and when the chosen piece is no longer offered.
            var showableEvent = new ShowOutOfPiecesForCelestialChallengeShowableEvent(cardStackEntry.player);
            GameManager.instance.uiManager.AddShowableEvent(showableEvent);
        }
    }

    /// <summary>
    /// Needs one valid beast, which is hit for its own full pop through ApplyModifiedDamage. A
    /// returned amount of zero shows the region-specific no-damage text instead of the smite event.
    /// </summary>
    private static void DoSmiteAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);
        
        if (targetBeastCount == 1)
        {
            var beast = cardStackEntry.beastSelections[0].targetBeast;

            var amount = GameManager.instance.beastModel.ApplyModifiedDamage(beast, beast.pop);

            if (amount != 0)
            {
                var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
                var showableEvent = new ApplySmiteShowableEvent(cardStackEntry.player, uiBeast, amount);
                GameManager.instance.uiManager.AddShowableEvent(showableEvent);
            }
            else
            {
                var showableEvent = new LegacyShowableEvent
                {
                    type = LegacyShowableEvent.Type.CardResultGuardianCutinCustomText,
                    playedCard = cardStackEntry,
                    text = Localizer.Value($"card.results.Smite.unsuccessful.noDamage.by{cardStackEntry.player.region.ToString()}")
                };
                GameManager.instance.uiManager.AddLegacyShowableEvent(showableEvent);
            }
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }
    
    /// <summary>
    /// Needs one valid beast. A beast that already carries the hex gets the placeholder event
    /// rather than a second application.
    /// </summary>
    private static void DoTheHexAction(CardStackEntry cardStackEntry)
    {
        var targetBeastCount = GetNumValidSelections(cardStackEntry);
        
        if (targetBeastCount == 1)
        {
            var theHexManager = GameManager.instance.theHexManager;
            var selectedBeast = cardStackEntry.beastSelections[0].targetBeast;

            if (theHexManager.DoesBeastHaveTheHex(selectedBeast))
            {
                DoPlaceholderCard(cardStackEntry);
            }
            else
            {
                theHexManager.ApplyEffect(cardStackEntry.player, selectedBeast);
            }
        }
        else
        {
            DoFailedSelectionCard(cardStackEntry);
        }
    }
    
    /// <summary>
    /// Every existing In Your Element effect is removed first, whoever played it, so only the new
    /// one, tied to this player for elementalGrowthDuration, remains.
    /// </summary>
    private static void DoInYourElementAction(CardStackEntry cardStackEntry)
    {
        var persistentCardEffectManager = GameManager.instance.persistentCardEffectManager;
        persistentCardEffectManager.RemoveEffects(c => c.cardAction == CardDefinition.CardAction.InYourElement);
        persistentCardEffectManager.AddPersistentCardEffect(CardDefinition.CardAction.InYourElement, persistentCardEffectManager.elementalGrowthDuration, null, null, cardStackEntry.player);
        GameManager.instance.uiManager.AddShowableEvent(new ApplyInYourElementShowableEvent(cardStackEntry.player));
    }

    private static void DoLegendaryAction(CardStackEntry cardStackEntry)
    {
        DoPlaceholderCard(cardStackEntry);
    }

    /// <summary>
    /// Shared fallback for cards with no distinct effect; DoCardAction's default case and an
    /// already-hexed target both end here.
    /// </summary>
    private static void DoPlaceholderCard(CardStackEntry cardStackEntry)
    {
        var showableEvent = new LegacyShowableEvent
        {
            type = LegacyShowableEvent.Type.ApplyPlaceholderCard,
            playedCard = cardStackEntry
        };
        GameManager.instance.uiManager.AddLegacyShowableEvent(showableEvent);
    }

    /// <summary>
    /// Generic result for a card whose selections don't meet its handler's count or checks.
    /// </summary>
    private static void DoFailedSelectionCard(CardStackEntry cardStackEntry)
    {
        var showableEvent = new LegacyShowableEvent
        {
            type = LegacyShowableEvent.Type.FailedSelection,
            playedCard = cardStackEntry
        };
        GameManager.instance.uiManager.AddLegacyShowableEvent(showableEvent);
    }

    private static void ShowFailureDialogueSequence(CardStackEntry cardStackEntry)
    {
        // The dialogue is chosen by both card action and player region, so each region can have
        // its own failure lines.
        var failureDialogueSequence = GameManager.instance.dialogueManager.GetCardFailureDialogueSequence(cardStackEntry.action, cardStackEntry.player.region);
        var showableEvent = new ShowDialogueSequenceShowableEvent(failureDialogueSequence);
        GameManager.instance.uiManager.AddShowableEvent(showableEvent);
    }

    /// <summary>
    /// Counts selections that are not broken and whose beast the beast model reports as selectable.
    /// Callers compare this count, then read beastSelections from index 0.
    /// </summary>
    private static int GetNumValidSelections(CardStackEntry cardStackEntry)
    {
        return cardStackEntry.beastSelections
            .Where(bs => !bs.broken && GameManager.instance.beastModel.IsBeastSelectable(bs.targetBeast))
            .Count();
    }

    /// <summary>
    /// Valid resurrection targets are unbroken, extinct and not under an immune cocoon.
    /// IsBeastSelectable is not consulted here.
    /// </summary>
    private static int GetNumValidResurrectionSelections(CardStackEntry cardStackEntry)
    {
        return cardStackEntry.beastSelections
            .Where(bs => !bs.broken && bs.targetBeast.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(bs.targetBeast))
            .Count();
    }
}
