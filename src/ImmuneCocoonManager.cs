/*
 * Tracks immune cocoons on beasts; while a beast has one, the damage hook sets all damage to it to
 * zero. AdvanceTurns counts each effect down and queues UI events. An effect that reaches zero
 * detonates, turning a non-legendary beast into a related hybrid, and expired effects are then
 * dropped. The beast model hooks are attached on each reset, and only in competitive games.
 * Extinction or debug removal of a beast cancels its effect.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ImmuneCocoonManager : MonoBehaviour
{
    /// <summary>
    /// Turn count each new cocoon starts with; with 3, the third AdvanceTurns call after
    /// ApplyEffect detonates it.
    /// </summary>
    public int _turns = 3;
    public List<ImmuneCocoonEffect> _immuneCocoonEffects;

    public void ApplyEffect(CompetitivePlayer player, Beast beast)
    {
        var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
        _immuneCocoonEffects.Add(new ImmuneCocoonEffect(player, beast, _turns));
        GameManager.instance.uiManager.AddShowableEvent(new ApplyImmuneCocoonShowableEvent(player,uiBeast, beast.Clone(), _turns));
    }

    /// <summary>
    /// Every effect is decremented and shown before the zero check, so the detonation event follows
    /// its final countdown event in the UI queue.
    /// </summary>
    public void AdvanceTurns()
    {
        foreach (var effect in _immuneCocoonEffects)
        {
            effect.DecrementTurns();
                
            Decrement(effect);

            if (effect.remainingTurns == 0)
            {
                Detonate(effect);
            }
        }

        // Expired effects are filtered out after the loop, because the list cannot change while
        // the foreach is walking it.
        _immuneCocoonEffects = _immuneCocoonEffects.Where(e => e.remainingTurns > 0).ToList();
    }

    public bool DoesBeastHaveImmuneCocoon(Beast beast)
    {
        return _immuneCocoonEffects.Any(e => e.beast == beast);
    }

    /// <summary>
    /// If one beast has several effects, the last one in the list sets its remaining turns.
    /// </summary>
    public Dictionary<Beast,int> GetAffectedBeastsAndRemainingTurns()
    {
        Dictionary<Beast, int> affectedBeasts = new Dictionary<Beast, int>();
        foreach(var effect in _immuneCocoonEffects)
        {
            affectedBeasts[effect.beast] = effect.remainingTurns;
        }
        return affectedBeasts;
    }

    void Start()
    {
        GameManager.instance.onResetGame += OnResetGame;
    }

    void OnDestroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
        ClearEventHandlers();
    }

    /// <summary>
    /// Handlers are removed before being added, so repeated resets never subscribe twice, and
    /// non-competitive games end up with none attached.
    /// </summary>
    void OnResetGame()
    {
        _immuneCocoonEffects.Clear();

        ClearEventHandlers();

        if (GameManager.instance.competitive)
        {
            GameManager.instance.beastModel.onGetModifiedBeastDamage += OnGetModifiedBeastDamage;
            GameManager.instance.beastModel.onDebugBeastRemoved += OnDebugBeastRemoved;
            GameManager.instance.beastModel.onBeastExtinction += OnBeastExtinction;
        }
    }
    
    /// <summary>
    /// Any cocoon on the target sets damage to zero, whatever value earlier handlers left.
    /// </summary>
    void OnGetModifiedBeastDamage(Beast targetBeast, ref int damage)
    {
        foreach (var effect in _immuneCocoonEffects)
        {
            if (effect.beast == targetBeast)
            {
                damage = 0;
                break;
            }
        }
    }
    void OnBeastExtinction(Beast beast)
    {
        CancelEffect(beast);
    }

    void ClearEventHandlers() {

        GameManager.instance.beastModel.onGetModifiedBeastDamage -= OnGetModifiedBeastDamage;
        GameManager.instance.beastModel.onDebugBeastRemoved -= OnDebugBeastRemoved;
        GameManager.instance.beastModel.onBeastExtinction -= OnBeastExtinction;
    }

    void CancelEffect(Beast beast)
    {
        _immuneCocoonEffects = _immuneCocoonEffects.Where(e => e.beast != beast).ToList();
    }

    void Decrement(ImmuneCocoonEffect effect)
    {
        UIBeast uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(effect.beast);
        GameManager.instance.uiManager.AddShowableEvent(new DecrementImmuneCocoonCountdownShowableEvent(uiBeast));
    }

    /// <summary>
    /// Legendary beasts are not transformed, so the event then carries null for the new beast and
    /// CheckNewBeast is skipped. Clones record each beast's state when the event is queued.
    /// </summary>
    void Detonate(ImmuneCocoonEffect effect)
    {
        var beast = effect.beast;
        UIBeast transformUIBeast = null;
        if (!beast.definition.isLegendary)
        {
            transformUIBeast = GameManager.instance.beastModel.TransformToRelatedHybridBeast(beast);
        }

        UIBeast uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
        GameManager.instance.uiManager.AddShowableEvent(new DetonateImmuneCocoonShowableEvent(uiBeast, beast.Clone(), transformUIBeast, transformUIBeast == null ? null : transformUIBeast.beast.Clone()));

        if (transformUIBeast != null)
        {
            GameManager.instance.beastModel.CheckNewBeast(transformUIBeast.beast, transformUIBeast);
        }
    }

    void OnDebugBeastRemoved(Beast beast)
    {
        CancelEffect(beast);
    }
}
