/*
 * Compares what the UI shows against game state and forces the display back into line wherever
 * they differ, usually logging an error. Showable events are recorded through LogShowableEvent as
 * they play. Verify then walks element-effect markers, queued element increases, per-beast pop,
 * countdowns and markers, scores and miracle stores, and empties the record at its end. Awake has
 * to run first, since it creates the event list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DisplayStateVerifier : MonoBehaviour {

  /// <summary>
  /// Events recorded since the last Verify; used only as context for error messages.
  /// </summary>
  private List<ShowableEventManager.ShowableEvent> _loggedShowableEvents;

  public void LogShowableEvent(ShowableEventManager.ShowableEvent showableEvent) {
    _loggedShowableEvents.Add(showableEvent);
  }

  public void Verify() {
    // Deferred query, re-enumerated for each player below; a player counts as affected if any
    // matching effect names them.
    var inYourElementEffects = GameManager.instance.persistentCardEffectManager.persistentCardEffects.Where(effects => effects.cardAction == CardDefinition.CardAction.InYourElement);
    foreach (var player in GameManager.instance.playerManager.players) {
      // The guardian marker should be active exactly when the player has such an effect; either
      // mismatch is forced and logged.
      if (inYourElementEffects.Any(effect => effect.player == player)) {
        UIWorldGuardian guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(player.region);
        if (!guardian.elementEffectMarker.IsActive) {
          guardian.ShowElementEffectMarker(0);
          LogVerifyError($"In Your Element Marker was not displayed for {guardian.region.GetName()}!");
        }
      } else {
        UIWorldGuardian guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(player.region);
        if (guardian.elementEffectMarker.IsActive) {
          guardian.HideElementEffectMarker();
          LogVerifyError($"In Your Element Marker was displayed for {guardian.region.GetName()}!");
        }
      }
    }

    // Element increases still queued at this point count as an error and are discarded.
    if (GameManager.instance.uiManager.uiWorld.elementIncreases.Count > 0) {
      GameManager.instance.uiManager.uiWorld.elementIncreases.Clear();
      LogVerifyError("Element Increases were not cleared!");
    }

    // Maps each Alberick's Fury beast to its remaining duration; expects at most one such effect
    // per beast, since ToDictionary throws on a repeated key.
    var albericksFuryAffectedBeastsAndRemainingTurns = GameManager.instance.persistentCardEffectManager.persistentCardEffects.Where(pce => pce.cardAction == CardDefinition.CardAction.AlbericksFury).ToDictionary(pce => pce.maybeAffectedBeast, pce => (int)pce.cardActionDuration);
    // These lookups are read the same way below: a beast absent from one counts as 0 turns.
    var immuneCocoonAffectedBeastsAndRemainingTurns = GameManager.instance.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns();
    var theHexAffectedBeastsAndRemainingTurns = GameManager.instance.theHexManager.GetAffectedBeastsAndRemainingTurns();
    foreach (var uiBeast in GameManager.instance.uiManager.uiWorld.beasts) {
      if (uiBeast.displayPop != uiBeast.beast.pop) {
        LogVerifyError(new object[] {"inconsistent displayed beast score for ", uiBeast, " . displayed:", uiBeast.displayPop, " actual:", uiBeast.beast.pop});
        uiBeast.SetPop(uiBeast.beast.pop, false);
      }

      // Example: a cocoon beast with 2 turns showing 0 gets countdown 2 and ApplyImmuneCocoon; a
      // beast absent from the lookup showing 1 gets 0 and ResetImmuneCocoon.
      int immuneCountdown = immuneCocoonAffectedBeastsAndRemainingTurns.ContainsKey(uiBeast.beast) ? immuneCocoonAffectedBeastsAndRemainingTurns[uiBeast.beast] : 0;
      if (uiBeast.immuneCocoon.displayCountdown != immuneCountdown) {
        LogVerifyError(new object[] { "inconsistent displayed immune cocoon countdown for ", uiBeast, " . displayed:", uiBeast.immuneCocoon.displayCountdown, " actual:", immuneCountdown });
        uiBeast.immuneCocoon.SetCountdown(immuneCountdown);
        if (immuneCountdown > 0) {
          uiBeast.ApplyImmuneCocoon();
        } else {
          uiBeast.ResetImmuneCocoon();
        }
      }

      // Same pattern for The Hex: the countdown is set first, then shown if turns remain or reset
      // at 0.
      int theHexCountdown = theHexAffectedBeastsAndRemainingTurns.ContainsKey(uiBeast.beast) ? theHexAffectedBeastsAndRemainingTurns[uiBeast.beast] : 0;
      if (uiBeast.theHexCountdown.displayCountdown != theHexCountdown) {
        LogVerifyError(new object[] { "inconsistent displayed the hex countdown for ", uiBeast, " . displayed:", uiBeast.theHexCountdown.displayCountdown, " actual:", theHexCountdown });
        uiBeast.theHexCountdown.SetCountdown(theHexCountdown);
        if (theHexCountdown > 0) {
          uiBeast.theHexCountdown.Show();
        } else {
          uiBeast.theHexCountdown.Reset();
        }
      }


      // With a marker, its pips must match remaining turns; without one, only a beast that has the
      // effect is an error, and it is given pips through GetAlbericksFuryMarker.
      if (uiBeast.HasAlbericksFuryMarker()) {
        // A beast with no active Alberick's Fury effect counts as 0 remaining turns.
        int albericksFuryTurns = albericksFuryAffectedBeastsAndRemainingTurns.ContainsKey(uiBeast.beast) ? albericksFuryAffectedBeastsAndRemainingTurns[uiBeast.beast] : 0;
        if (uiBeast.GetAlbericksFuryMarker().GetPips() != albericksFuryTurns) {
          uiBeast.GetAlbericksFuryMarker().SetPips(albericksFuryTurns);
          LogVerifyError(new object[] { "inconsistent displayed albericks fury for ", uiBeast });
        }
      }
      else {
        if (albericksFuryAffectedBeastsAndRemainingTurns.ContainsKey(uiBeast.beast)) {
          uiBeast.GetAlbericksFuryMarker().SetPips(albericksFuryAffectedBeastsAndRemainingTurns[uiBeast.beast]);
          LogVerifyError(new object[] { "inconsistent displayed albericks fury for ", uiBeast });
        }
      }

      // Omnibeast and cursed markers follow the beast's identity flags; these mismatches are
      // corrected without logging.
      if (uiBeast.HasOmnibeastMarker() != uiBeast.beast.identity.omnibeast) {
        if (uiBeast.HasOmnibeastMarker()) {
          uiBeast.RemoveOmnibeastMarker();
        } else {
          uiBeast.GetOmnibeastMarker().Show();
        }
      }

      if (uiBeast.HasCursedMarker() != uiBeast.beast.identity.cursed) {
        if (uiBeast.HasCursedMarker()) {
          uiBeast.RemoveCursedMarker();
        } else {
          uiBeast.GetCursedMarker().Show();
        }
      }
    }

    // Competitive games check each region's guardian score and reaction; others check the single
    // score, both the stored number and the text shown.
    if (GameManager.instance.competitive) {
      VerifyRegionScore(BeastModel.Element.Land);
      VerifyRegionScore(BeastModel.Element.Sea);
      VerifyRegionScore(BeastModel.Element.Air);

      VerifyGuardianReaction(BeastModel.Element.Land);
      VerifyGuardianReaction(BeastModel.Element.Sea);
      VerifyGuardianReaction(BeastModel.Element.Air);
    } else {
      int displayedScore = GameManager.instance.uiManager.displayedScore;
      int score = GameManager.instance.scoreManager.score;
      if (displayedScore != score) {
        LogVerifyError(new object[] { "inconsistent displayed score. displayed:", displayedScore, " actual:", score });
        GameManager.instance.uiManager.displayedScore = score;
      }

      // Checked separately from displayedScore, so a correct number with stale text is still
      // caught and redrawn.
      if (GameManager.instance.uiManager.uiWorld.scoreDisplay.text.text != score.ToString()) {
        LogVerifyError(new object[] { "inconsistent displayed score string. displayed:", GameManager.instance.uiManager.uiWorld.scoreDisplay.text.text, " actual:", score });
        GameManager.instance.uiManager.uiWorld.scoreDisplay.SetScore(score, true);
      }
    }

    // Miracles without a UI are skipped; otherwise the displayed value and its label text are both
    // overwritten.
    foreach (var miracle in GameManager.instance.miracleManager.currentMiracles) {
      if (miracle.ui != null) {
        if (miracle.stored != miracle.ui.displayedStored) {
          LogVerifyError(new object[] { "miracle ", miracle.category, " has inconsistent stored values ", miracle.stored, " != ", miracle.ui.displayedStored});
          miracle.ui.displayedStored = miracle.stored;
          miracle.ui.stored.text = miracle.ui.displayedStored.ToString();
        }
      }
    }

    // Cleared last so every error above still lists these events.
    _loggedShowableEvents.Clear();
  }

  /// <summary>
  /// LogShowableEvent or Verify called before Awake would find the list null.
  /// </summary>
  void Awake() {
    _loggedShowableEvents = new List<ShowableEventManager.ShowableEvent>();
  }

  /// <summary>
  /// Sums pop over beasts of the region's element, e.g. Land pops 3 and 5 give 8, and compares with
  /// the guardian score in competitive mode or the decoration manager's otherwise; the decoration
  /// path is corrected by the difference, so if 6 is shown, Change receives 2 rather than the
  /// target 8.
  /// </summary>
  void VerifyRegionScore(BeastModel.Element region) {
    UIWorld uiWorld = GameManager.instance.uiManager.uiWorld;
    int score = GameManager.instance.beastModel.beasts.Where(b => b.element == region).Sum(b => b.pop);
    int displayedScore = 0;
    if (GameManager.instance.competitive) {
      displayedScore = uiWorld.competitive.GetGuardian(region).displayScore;
    } else {
      displayedScore = uiWorld.decorationManager.GetDisplayedScore(region);
    }

    if (score != displayedScore) {
      LogVerifyError(new object[] {"displayed & actual " + region.ToString() + " score inconsistent. displayed:", displayedScore, " actual:" + score});
      if (GameManager.instance.competitive) {
        uiWorld.competitive.GetGuardian(region).SetScore(score);
      } else {
        uiWorld.decorationManager.Change(region, score - displayedScore, 0);
      }
    }
  }

  /// <summary>
  /// After showable events finish a guardian should hold no reaction; a leftover one is logged and
  /// cleared.
  /// </summary>
  void VerifyGuardianReaction(BeastModel.Element region) {
    var guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(region);
    if (guardian.maybeReaction != null) {
      LogVerifyError(region + " Guardian has reaction " + guardian.maybeReaction + ". Should have no reaction following ShowableEvents");
      guardian.ClearReaction();
    }
  }

  /// <summary>
  /// Appends the recorded events, one per line, after the message, so the log shows what played
  /// before the mismatch.
  /// </summary>
  void LogVerifyError(string text) {
    string eventsText = string.Join("\n", _loggedShowableEvents.Select(se => se.ToString()).ToArray());
    Logging.LogError( text + "\n" + eventsText);
  }

  /// <summary>
  /// string.Concat formats each value with ToString, treating null as empty, before the string
  /// overload logs it.
  /// </summary>
  void LogVerifyError(params object[] texts) {
    LogVerifyError(string.Concat(texts));
  }
}
