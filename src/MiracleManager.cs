/*
 * Tracks the miracles in play, deals their definitions and turns them into scoring effects.
 * AddMiracle creates each Miracle, capped at two per beneficiary player, and announces it through
 * the UI event queue and the onAddMiracle event. Update and DealNewMiracles forward per-frame
 * updates and rerolls to every current miracle. DealMiracleDefinition chooses a definition from
 * the coop or competitive list. The multiplier, cumStoredFab and GetBoostForPlayer read the shared
 * currentMiracles list to turn miracle state into numbers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MiracleManager : MonoBehaviour
{
    [Header("Miracle Settings")]
    public int miraclesStartWith;
    public List<MiracleDefinition> _possibleMiraclesCoop;
    public List<MiracleDefinition> _possibleMiraclesCompetitive;
    /// <summary>
    /// Indexed by a miracle's turn count minus one, with the index clamped to the list, so later
    /// turns reuse the last row.
    /// </summary>
    public List<MiracleWeatherBoost> _weatherBoostsByTurn;

    public enum MiracleCategory
    {
        Haste,
        Distraction,
        Weight
    }
    [System.Serializable]
    public class MiracleDefinition
    {
        public string label;
        public MiracleCategory category;
        public MiracleBehaviour behaviour;
        /// <summary>
        /// A definition is eligible while turnCountFrom &lt;= turn &lt; turnCountTo; the default
        /// int.MaxValue leaves the range open-ended.
        /// </summary>
        public int turnCountFrom;
        public int turnCountTo = int.MaxValue;
        public float duration;
        public int count;
        public float minMoonWaitInterval;
        public float maxMoonWaitInterval = 2;
        public float moonDuration = 5;
        public float fullMoonChance = 0.5f;
    }

    public delegate void OnAddMiracle(MiracleCategory category);

    public int miraclesPlayed;

    /// <summary>
    /// how many turns have passed where miracles were active 
    /// </summary>
    public int miraclesTurns;


    public List<Miracle> currentMiracles;

    public BeastSoundtrackDefinition hasteTick, urgentHasteTick;

    /// <summary>
    /// Two to the power of the miracles that are neither Failed nor NewlyPlaced: two such miracles
    /// give 4, none gives 1.
    /// </summary>
    public int multiplier => Mathf.RoundToInt(Mathf.Pow(2, currentMiracles.Count(m => m.state != Miracle.State.Failed && m.behaviour != MiracleBehaviour.NewlyPlaced)));

    /// <summary>
    /// Sums stored over every miracle, failed ones included, although BeastDecrement only adds to
    /// miracles that have not failed.
    /// </summary>
    public int cumStoredFab => currentMiracles.Sum(m => m.stored);

    public event OnAddMiracle onAddMiracle;

    public bool HaveDistractionMiracleActive
    {
        // Matches any current miracle of the Distraction category, whatever its state.
        get{
            if (currentMiracles == null || currentMiracles.Count <= 0) {
                return false;
            }

            for (int i = 0; i < currentMiracles.Count; i++) {
                if (currentMiracles[i].definition.category == MiracleCategory.Distraction)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// always adds at the end, do not expect to replace miracles
    /// </summary>
    public void AddPossibleMiracles(List<MiracleDefinition> additionalMiracles) {
        // Only the coop list grows; the competitive list is left unchanged.
        _possibleMiraclesCoop.AddRange(additionalMiracles);
    }

    public void ClearFailedMiracles() {
        // Queues a MiracleFailed UI event for each failed miracle; currentMiracles itself is left
        // unchanged here.
        foreach (Miracle miracle in currentMiracles) {
            if(miracle.state == Miracle.State.Failed) {
                GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent() {
                    type = LegacyShowableEvent.Type.MiracleFailed,
                    miracle = miracle
                });
            }
        }
    }

    void OnEnable() {
        // Paired with the unsubscriptions in OnDisable so a disabled manager no longer reacts to
        // game end or reset.
        GameManager.instance.onGameEnd += OnGameEnd;
        GameManager.instance.onResetGame += Reset;
    }

    void OnDisable() {
        GameManager.instance.onGameEnd -= OnGameEnd;
        GameManager.instance.onResetGame -= Reset;
    }

    void OnGameEnd() {
        // Walks backward so the loop stays valid if Remove takes the miracle out of
        // currentMiracles.
        for (int i = currentMiracles.Count - 1; i >= 0; --i) {
            var miracle = currentMiracles[i];
            miracle.Remove();
        }
    }

    void Reset() {
        miraclesPlayed = 0;
        miraclesTurns = 0;
    }

    public void Update() {
        // Iterates in reverse for the same reason as OnGameEnd, in case a miracle's Update changes
        // the list.
        for (int i = currentMiracles.Count - 1; i >= 0; --i) {
            var miracle = currentMiracles[i];
            miracle.Update();
        }
    }

    [ContextMenu("Add Timing Miracle")]
    public void AddTimingMiracle() {
        AddMiracle(MiracleCategory.Haste, null);
    }
    [ContextMenu("Add Weight Miracle")]
    public void AddWeightMiracle() {
        AddMiracle(MiracleCategory.Weight, null);
    }
    [ContextMenu("Add Distraction Miracle")]
    public void AddDistractionMiracle() {
        AddMiracle(MiracleCategory.Distraction, null);
    }

    public void AddMiracle(MiracleCategory category, CompetitivePlayer beneficiaryPlayer) {
        // The cap is per beneficiary; the context-menu helpers pass null, so all null-beneficiary
        // miracles share one cap of two. At the cap, a CantUseBlock event is shown and
        // miraclesPlayed is not incremented.
        if (currentMiracles.Where(m => m.beneficiaryPlayer == beneficiaryPlayer).Count() < 2) {
            Miracle miracle = new Miracle(this, category, beneficiaryPlayer, hasteTick, urgentHasteTick);
            currentMiracles.Add(miracle);
            GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent() {
                type = LegacyShowableEvent.Type.MiracleAdded,
                miracle = miracle
            });
            if (onAddMiracle != null)
                onAddMiracle(category);

            miraclesPlayed++;
        }
        else {
            GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent() {
                type = LegacyShowableEvent.Type.CantUseBlock,
                text = Localizer.Value("game.miracleaddfailed.toomany")
            });
        }
    }

    public int GetBoostForPlayer(CompetitivePlayer competitivePlayer, BeastModel.ElementEffect elementEffect) {
        int boost = 0;
        foreach (var miracle in currentMiracles.Where(m => m.beneficiaryPlayer == competitivePlayer).Where(m => m.state != Miracle.State.Failed)) {
            // Turn count 1 reads row 0; with three rows, turn count 5 clamps to row 2.
            int row = Mathf.Clamp(miracle.turnCount - 1, 0, _weatherBoostsByTurn.Count - 1);
            var multiplierRow = _weatherBoostsByTurn[row];
            // Fire uses the fireBoost column, every other element uses elementBoost, and the
            // boosts of all the player's non-failed miracles add up.
            var multiplier = elementEffect == BeastModel.ElementEffect.Fire ? multiplierRow.fireBoost : multiplierRow.elementBoost;
            boost += multiplier;
        }
        return boost;
    }

    /// <summary>
    /// filter possible miracles by category, at the moment this is dependent on turn,
    /// but in the future it could also look at puzzle factors
    /// </summary>
    public MiracleDefinition DealMiracleDefinition(MiracleCategory category, int turnCount, MiracleDefinition previousDefinition, MiracleBehaviour previousBehaviour) {
        // jukedRandomness, fetch the pre-specified behaviour for this turn
        var possibleMiracles = GameManager.instance.competitive ? _possibleMiraclesCompetitive : _possibleMiraclesCoop;
        // The scripted path applies only to Distraction, only when the list has an entry for this
        // turn, and ignores the turn range. If no definition matches that behaviour, selection
        // falls through to the normal filter.
        if (GameManager.instance.useJukedRandomness) {
            if (category == MiracleCategory.Distraction) {
                if (GameManager.instance.jukeRandomness.distractionMiracleBehaviours.Count > turnCount) {
                    MiracleBehaviour behaviour = GameManager.instance.jukeRandomness.distractionMiracleBehaviours.ElementAtOrDefault<MiracleBehaviour>(turnCount);
                    MiracleDefinition jukedMiracle = possibleMiracles.FirstOrDefault<MiracleDefinition>(m => m.category == category && m.behaviour == behaviour);
                    if (jukedMiracle != null) {
                        return jukedMiracle;
                    }
                }
            }
        }

        // Normal selection keeps definitions of the requested category whose turn range contains
        // turnCount.
        var possibleMiraclesForTurnRange = possibleMiracles.Where(m => m.category == category &&
                            turnCount >= m.turnCountFrom && turnCount < m.turnCountTo).ToList();

        // Avoids repeating the previous behaviour when an alternative exists. For example, with
        // candidates A(X), B(X) and C(Y) and previous behaviour X, only C remains.
        if (possibleMiraclesForTurnRange.Count > 1 && possibleMiraclesForTurnRange.Any(m => m.behaviour != previousBehaviour))
            possibleMiraclesForTurnRange = possibleMiraclesForTurnRange.Where(m => m.behaviour != previousBehaviour).ToList();

        // Excludes the previous definition only when more than one candidate is left, so a single
        // match can still repeat.
        if (possibleMiraclesForTurnRange.Count > 1)
            possibleMiraclesForTurnRange = possibleMiraclesForTurnRange.Where(m => m != previousDefinition).ToList();

        if(possibleMiraclesForTurnRange.Any())
            return possibleMiraclesForTurnRange.PickRandom();

        // Reached when no definition fits the category and turn; callers receive null.
        Logging.LogError("no valid miracles");
        return null;
    }

    [ContextMenu("Deal New Miracles")]
    public void DealNewMiracles() {
        foreach (Miracle miracle in currentMiracles) {
            // miraclesTurns grows by one per current miracle on each deal, not once per call.
            miracle.QueueReroll();
            miraclesTurns++;
        }
    }

    public void BeastDecrement(int amount) {
        foreach (Miracle miracle in currentMiracles) {
            // Failed miracles stop accumulating.
            if (miracle.state != Miracle.State.Failed)
                miracle.stored += amount;
        }
    }
}

/// <summary>
/// One row of per-turn boosts read by GetBoostForPlayer.
/// </summary>
[System.Serializable]
public class MiracleWeatherBoost
{
    public int elementBoost;
    public int fireBoost;
}
