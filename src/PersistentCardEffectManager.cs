/*
 * Keeps the card effects that outlive the turn they were played in. It ages them on each
 * AdvanceTurns call and drops those whose elapsed turns reach their lifespan. Other code asks it
 * whether a beast or piece carries an effect, and who benefits from an InYourElement effect. In
 * competitive games, each reset clears the list and attaches handlers that move AlbericksFury onto
 * new beasts, override the boosted element, add extra collapse damage targets and fire BoobyTrap
 * damage.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class PersistentCardEffectManager : MonoBehaviour
{
    #region fields

    /// <summary>
    /// RefillAlbericksFuryForBeast copies this into an effect's cardActionDuration, which sets how
    /// many extra collapse damage entries the beast gets.
    /// </summary>
    public float _albericksFuryDuration;
    public int _elementalGrowthDuration;

    #endregion

    #region fields


    /// <summary>
    /// Several handlers replace this list with a filtered copy, so a wrapper taken from
    /// persistentCardEffects earlier keeps showing the old list.
    /// </summary>
    public List<PersistentCardEffect> _persistentCardEffects;

    #endregion

    #region properties

    public ReadOnlyCollection<PersistentCardEffect> persistentCardEffects { get { return _persistentCardEffects.AsReadOnly(); } }
    public float albericksFuryDuration { get { return _albericksFuryDuration; } }
    public int elementalGrowthDuration { get { return _elementalGrowthDuration; } }

    #endregion

    #region public methods

    /// <summary>
    /// Effects with lifespan -1 never age or expire. With lifespan 2, the first call raises elapsed
    /// to 1 and keeps the effect, and the second raises it to 2 and removes it.
    /// </summary>
    public void AdvanceTurns()
    {
        foreach (PersistentCardEffect persistentCardEffect in _persistentCardEffects)
        {
            if (persistentCardEffect.lifespanTurns != -1)
            {
                persistentCardEffect.elapsedTurns++;
            }
        }

        // Collected into a separate list first, since removing from the list while this query
        // enumerates it would throw.
        List<PersistentCardEffect> expiredEffects = _persistentCardEffects
            .Where(pce => pce.elapsedTurns >= pce.lifespanTurns && !(pce.lifespanTurns == -1))
            .ToList();

        foreach (PersistentCardEffect persistentCardEffect in expiredEffects)
        {
            _persistentCardEffects.Remove(persistentCardEffect);
            ApplyEffectOnRemove(persistentCardEffect);
        }
        GameManager.instance.beastModel.CheckExtinction();
    }

    public bool DoesBeastHavePersistentEffect(Beast beast, CardDefinition.CardAction cardAction)
    {
        return _persistentCardEffects.Any(p => p.maybeAffectedBeast == beast && p.cardAction == cardAction);
    }

    public bool DoesPieceHavePersistentEffect(PieceManager.Piece piece, CardDefinition.CardAction cardAction)
    {
        return _persistentCardEffects.Any(p => p.maybeAffectedPiece == piece && p.maybeAffectedPiece != null && p.cardAction == cardAction);
    }

    /// <summary>
    /// Returns the player of the first InYourElement effect in list order, or null when there is
    /// none.
    /// </summary>
    public CompetitivePlayer AttemptGetForcedElementBenificary()
    {
        PersistentCardEffect persistentEffect = persistentCardEffects.FirstOrDefault(effect => effect.cardAction == CardDefinition.CardAction.InYourElement);
        if (persistentEffect == null)
        {
            return null;
        }
        return persistentEffect.player;
    }

    /// <summary>
    /// Appends without looking for an existing effect of the same action and target, so duplicates
    /// can coexist.
    /// </summary>
    public void AddPersistentCardEffect(CardDefinition.CardAction cardAction, int lifetimeTurns, Beast maybeAffectedBeast, PieceManager.Piece? maybeAffectedPiece, CompetitivePlayer player = null, float cardActionDuration = float.NaN)
    {
        PersistentCardEffect persistentCardEffect = new PersistentCardEffect(cardAction, lifetimeTurns, maybeAffectedBeast, maybeAffectedPiece, player, cardActionDuration);
        _persistentCardEffects.Add(persistentCardEffect);
    }

    /// <summary>
    /// The predicate runs over a snapshot list, so removal inside the loop is allowed. Each match
    /// gets its removal action before it leaves the list.
    /// </summary>
    public void RemoveEffects(System.Func<PersistentCardEffect, bool> pred)
    {
        foreach (PersistentCardEffect persistentCardEffect in _persistentCardEffects.Where(pred).ToList())
        {
            ApplyEffectOnRemove(persistentCardEffect);
            _persistentCardEffects.Remove(persistentCardEffect);
        }
    }

    public void RefillAlbericksFuryForBeast(Beast beast)
    {
        // First throws when the beast has no AlbericksFury effect, so one must exist. The
        // countdown is reset to the full configured duration.
        PersistentCardEffect persistentEffect = _persistentCardEffects.First(p => p.maybeAffectedBeast == beast && p.cardAction == CardDefinition.CardAction.AlbericksFury);
        persistentEffect.cardActionDuration = _albericksFuryDuration;
    }

    #endregion

    #region private methods

    private void Start()
    {
        GameManager.instance.onResetGame += OnResetGame;
    }

    private void OnDestroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
        ClearEventHandlers();
    }

    /// <summary>
    /// Handlers are removed before being added again, so repeated resets leave one subscription per
    /// event, and a non-competitive game ends up with none.
    /// </summary>
    private void OnResetGame()
    {
        _persistentCardEffects.Clear();
        ClearEventHandlers();
        if (GameManager.instance.competitive)
        {
            GameManager.instance.beastModel.onBeastCreatedFromMigrate += OnBeastCreatedFromMigrate;
            GameManager.instance.beastModel.onBeastCreatedFromResurrect += OnBeastCreatedFromResurrect;
            GameManager.instance.beastModel.onBeastExtinction += OnBeastExtinction;
            GameManager.instance.beastModel.onDebugBeastRemoved += OnDebugBeastRemoved;
            GameManager.instance.beastModel.onAreElementsOverriden += OnAreElementsOverriden;
            GameManager.instance.piecePresentingManager.onPiecePresented += OnPiecePresented;
            GameManager.instance.collapseManager.competitiveCollapseManager.onGetPriorityDamageTargets += OnGetPriorityDamageTargets;
            GameManager.instance.collapseManager.competitiveCollapseManager.onCollapseDamageStepCompleted += OnCollapseDamageStepCompleted;
        }
    }

    private void OnBeastCreatedFromResurrect(Beast beast, UIBeast uiBeast, Beast sourceBeast)
    {
        OnBeastCreatedFromSourceBeast(beast, uiBeast, sourceBeast);
    }

    private void OnBeastCreatedFromMigrate(Beast beast, UIBeast uiBeast)
    {
        OnBeastCreatedFromSourceBeast(beast, uiBeast, beast.fromMigrate);
    }

    private void OnBeastExtinction(Beast beast)
    {
        // Goes through RemoveEffects so each removed effect's on-remove action runs.
        RemoveEffects(pce => pce.maybeAffectedBeast == beast);
    }

    private void OnDebugBeastRemoved(Beast beast)
    {
        // Filters the list directly, so unlike extinction no on-remove action runs for the dropped
        // effects.
        _persistentCardEffects = _persistentCardEffects.Where(pce => !(pce.maybeAffectedBeast == beast)).ToList();
    }

    /// <summary>
    /// Only AlbericksFury effects on the source beast move to the new beast, and its marker is
    /// redrawn with the remaining count truncated to int. Effects of other actions stay on the
    /// source.
    /// </summary>
    private void OnBeastCreatedFromSourceBeast(Beast beast, UIBeast uiBeast, Beast sourceBeast)
    {
        foreach (PersistentCardEffect persistentCardEffect in _persistentCardEffects)
        {
            switch (persistentCardEffect.cardAction)
            {
                case CardDefinition.CardAction.AlbericksFury:
                    if (persistentCardEffect.maybeAffectedBeast == sourceBeast)
                    {
                        persistentCardEffect.maybeAffectedBeast = beast;
                        GameManager
                            .instance
                            .uiManager
                            .uiWorld
                            .GetUIBeastForBeast(beast)
                            .GetAlbericksFuryMarker()
                            .SetPips((int)persistentCardEffect.cardActionDuration);
                    }
                    break;
                default:
                    continue;
            }
        }
    }

    /// <summary>
    /// Every InYourElement effect writes the ref value in turn, so the last one in the list wins.
    /// With none, regionToBoost is left as the caller set it.
    /// </summary>
    private void OnAreElementsOverriden(ref BeastModel.Element? regionToBoost)
    {
        foreach (PersistentCardEffect persistantCardEffect in _persistentCardEffects)
        {
            switch (persistantCardEffect.cardAction)
            {
                case CardDefinition.CardAction.InYourElement:
                    regionToBoost = persistantCardEffect.player.region;
                    break;
            }
        }
    }

    private void OnPiecePresented(PieceStackEntry pieceStackEntry)
    {
        ApplyBoobyTrapOnPiecePresented(pieceStackEntry);
    }

    /// <summary>
    /// Replaces the caller's collection outright. Each AlbericksFury beast is listed once per
    /// remaining count, so counts 3 for A and 1 for B give A, A, A, B. With no such effect, the
    /// result is empty.
    /// </summary>
    private void OnGetPriorityDamageTargets(ref ReadOnlyCollection<Beast> targetBeasts)
    {
        List<Beast> priorityTargetBeasts = new List<Beast>();
        foreach (PersistentCardEffect persistentCardEffect in _persistentCardEffects)
        {
            switch (persistentCardEffect.cardAction)
            {
                case CardDefinition.CardAction.AlbericksFury:
                    Beast targetBeast = persistentCardEffect.maybeAffectedBeast;
                    // A count of 2.5 yields three entries, and NaN yields none because every
                    // comparison with NaN is false.
                    for (int i = 0; i < persistentCardEffect.cardActionDuration; i++)
                    {
                        priorityTargetBeasts.Add(targetBeast);
                    }
                    break;
            }
        }
        targetBeasts = priorityTargetBeasts.AsReadOnly();
    }

    private void OnCollapseDamageStepCompleted(Beast beast)
    {
        // Only the first AlbericksFury effect on the beast is counted down per completed damage
        // step.
        PersistentCardEffect persistantCardEffect = _persistentCardEffects
            .Where(pce => pce.cardAction == CardDefinition.CardAction.AlbericksFury)
            .Where(pce => pce.maybeAffectedBeast == beast)
            .FirstOrDefault();

        if (persistantCardEffect != null)
        {
            persistantCardEffect.cardActionDuration--;

            // Counts down by one per step, e.g. 2, then 1, then 0. At zero the effect is dropped
            // by filtering, without any on-remove action.
            if (persistantCardEffect.cardActionDuration == 0)
            {
                _persistentCardEffects = _persistentCardEffects.Where(pce => !(pce == persistantCardEffect)).ToList();
            }
        }
    }

    private void ApplyEffectOnRemove(PersistentCardEffect persistentEffect)
    {
        switch (persistentEffect.cardAction)
        {
            case CardDefinition.CardAction.InYourElement:
                RemoveInYourElementMarkerOnRemove(persistentEffect);
                break;
        }
    }

    /// <summary>
    /// Fires every BoobyTrap effect set on the presented piece's type. Each one damages a beast of
    /// the benefiting player's element by that beast's pop. All matching effects are used up, even
    /// when there are fewer beasts than effects.
    /// </summary>
    void ApplyBoobyTrapOnPiecePresented(PieceStackEntry pieceStackEntry)
    {
        List<PersistentCardEffect> persistentEffects = _persistentCardEffects
            .Where(
                pe => pe.cardAction == CardDefinition.CardAction.BoobyTrap &&
                pe.maybeAffectedPiece == pieceStackEntry.maybePieceData.type && pe.maybeAffectedPiece != null
            )
            .ToList();

        if (persistentEffects.Count == 0)
        {
            return;
        }

        CompetitivePlayer beneficiaryPlayer = pieceStackEntry.maybeCompetitivePlayerToBenefit;
        // The candidates are reordered with Shuffle and then drawn from the end with PopLast, one
        // per effect while any remain.
        List<Beast> selectableBeasts = GameManager
            .instance
            .beastModel
            .GetSelectableBeasts()
            .Where(b => b.element == beneficiaryPlayer.region)
            .Shuffle()
            .ToList();

        List<Beast> beforeEffectClones = new List<Beast>();
        List<UIBeast> uiBeasts = new List<UIBeast>();
        List<int> damages = new List<int>();

        foreach (PersistentCardEffect persistentEffect in persistentEffects)
        {
            if (selectableBeasts.Count > 0)
            {
                Beast beast = selectableBeasts.PopLast();
                damages.Add(GameManager.instance.beastModel.ApplyModifiedDamage(beast, beast.pop));
                beforeEffectClones.Add(beast.Clone());
                uiBeasts.Add(GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast));
            }
        }
        
        ApplyBoobyTrapShowableEvent event_ = new ApplyBoobyTrapShowableEvent(
            beforeEffectClones,
            uiBeasts,
            damages
        );
        // The event is queued even when no beast was hit, in which case its lists are empty.
        GameManager.instance.uiManager.AddShowableEvent(event_);

        if (persistentEffects.Count > 0)
        {
            GameManager.instance.beastModel.CheckExtinction();
        }
        // Consumed traps are filtered out directly, without ApplyEffectOnRemove.
        _persistentCardEffects = _persistentCardEffects.Where(pe => !persistentEffects.Contains(pe)).ToList();
    }

    private void RemoveInYourElementMarkerOnRemove(PersistentCardEffect persistentCardEffect)
    {
        GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(persistentCardEffect.player.region).HideElementEffectMarker();
    }

    /// <summary>
    /// Removing a handler that was never added does nothing for standard C# events, so this can run
    /// on both reset and destroy.
    /// </summary>
    private void ClearEventHandlers()
    {
        GameManager.instance.beastModel.onBeastCreatedFromMigrate -= OnBeastCreatedFromMigrate;
        GameManager.instance.beastModel.onBeastCreatedFromResurrect -= OnBeastCreatedFromResurrect;
        GameManager.instance.beastModel.onBeastExtinction -= OnBeastExtinction;
        GameManager.instance.beastModel.onDebugBeastRemoved -= OnDebugBeastRemoved;
        GameManager.instance.beastModel.onAreElementsOverriden -= OnAreElementsOverriden;
        GameManager.instance.piecePresentingManager.onPiecePresented -= OnPiecePresented;
        GameManager.instance.collapseManager.competitiveCollapseManager.onGetPriorityDamageTargets -= OnGetPriorityDamageTargets;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCollapseDamageStepCompleted -= OnCollapseDamageStepCompleted;
    }

    #endregion
}
