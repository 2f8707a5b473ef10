/*
 * Swaps the board regions of two beasts for a limited time, then tries to swap them back, which
 * cocoon protection or other effects can block. ApplyEffect exchanges the two beasts' regions and
 * stores a BaitAndSwitchEffect holding fresh selections on both beasts and the slot each moved
 * into. While effects are stored, the manager's Swap, Replace and Break methods forward to each
 * one so its selections keep following the beasts. AdvanceTurns resolves every stored effect,
 * newest first. A game reset clears the list without reversing anything.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BaitAndSwitchEffect
{
    /// <summary>
    /// Selections tracking the two swapped beasts. The Swap, Replace and Break methods rewrite
    /// their targets as beasts change, and a broken selection means the beast no longer counts.
    /// </summary>
    public readonly BeastSelection beastSelection1;
    public readonly BeastSelection beastSelection2;

    /// <summary>
    /// ApplyEffect passes the slots crosswise, so slot1 is the slot beast one moved into (beast
    /// two's old slot) and slot2 is the one beast two moved into.
    /// </summary>
    public UIBeastSlot slot1;
    public UIBeastSlot slot2;

    public BaitAndSwitchEffect(BeastSelection beastSelection1, BeastSelection beastSelection2, UIBeastSlot slot1, UIBeastSlot slot2)
    {
        this.beastSelection1 = beastSelection1;
        this.beastSelection2 = beastSelection2;
        this.slot1 = slot1;
        this.slot2 = slot2;
    }

    public void SwapBeastSelections(Beast maybeBeast1, Beast maybeBeast2)
    {
        SwapBeastSelection(beastSelection1, maybeBeast1, maybeBeast2);
        SwapBeastSelection(beastSelection2, maybeBeast1, maybeBeast2);
    }

    public void ReplaceBeastSelections(List<Beast> maybeBeasts1, List<Beast> maybeBeasts2)
    {
        ReplaceBeastSelections(beastSelection1, maybeBeasts1, maybeBeasts2);
        ReplaceBeastSelections(beastSelection2, maybeBeasts1, maybeBeasts2);
    }

    public void BreakBeastSelections(Beast maybeBeast)
    {
        BreakBeastSelection(beastSelection1, maybeBeast);
        BreakBeastSelection(beastSelection2, maybeBeast);
    }

    private void SwapBeastSelection(BeastSelection beastSelection, Beast maybeBeast1, Beast maybeBeast2)
    {
        // The else-if matters: a selection moved from beast one to beast two must not then be
        // moved straight back. The null checks stop a null argument from matching a selection
        // whose target is null.
        if (maybeBeast1 != null && beastSelection.targetBeast == maybeBeast1) {
            beastSelection.SetTargetBeast(maybeBeast2);
        }
        else if (maybeBeast2 != null && beastSelection.targetBeast == maybeBeast2) {
            beastSelection.SetTargetBeast(maybeBeast1);
        }
    }

    private void ReplaceBeastSelections(BeastSelection beastSelection, List<Beast> fromBeasts, List<Beast> toBeasts)
    {
        // Lists are paired by index up to the shorter length, and only the first match is applied.
        // With from [A, B] and to [B, C], a selection on A becomes B, and the break stops it from
        // also becoming C.
        for (int i = 0; i < fromBeasts.Count && i < toBeasts.Count; i++) {
            if (beastSelection.targetBeast == fromBeasts[i]) {
               beastSelection.SetTargetBeast(toBeasts[i]);
               break;
            }
        }
    }

    private void BreakBeastSelection(BeastSelection beastSelection, Beast maybeBeast)
    {
        // Marks the selection broken instead of retargeting it. RemoveBaitAndSwitch and
        // DoesBeastHaveEffect then treat the beast as gone.
        if (maybeBeast != null && beastSelection.targetBeast == maybeBeast) {
            beastSelection.BreakSelection();
        }
    }
}

public class BaitAndSwitchManager : MonoBehaviour
{
    public List<BaitAndSwitchEffect> _baitAndSwitchEffects;

    public void ApplyEffect(CompetitivePlayer player, BeastSelection beastSelection1, BeastSelection beastSelection2)
    {
        var beast1 = beastSelection1.targetBeast;
        var beast2 = beastSelection2.targetBeast;

        var uiBeast1 = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast1);
        var uiBeast2 = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast2);
        var slot1 = uiBeast1.GetSlot();
        var slot2 = uiBeast2.GetSlot();

        // Each beast takes the other's region. Both slots were read before either move, so both
        // regions are the pre-swap ones.
        beast1.ChangeRegion(slot2.region);
        beast2.ChangeRegion(slot1.region);

        GameManager.instance.beastModel.SwapBeastSelections(beast1, beast2);
        // The slots go in reversed to record where each beast landed. RemoveBaitAndSwitch later
        // sends beast one to effect.slot2, which is its original region.
        _baitAndSwitchEffects.Add(new BaitAndSwitchEffect(new BeastSelection(beast1), new BeastSelection(beast2), slot2, slot1));
        GameManager.instance.uiManager.AddShowableEvent(
            new ApplyBaitAndSwitchShowableEvent(player, uiBeast1, uiBeast2, beast1.Clone(), beast2.Clone())
        );
    }

    public void AdvanceTurns()
    {
        // Iterates a reversed copy so the list can be edited during the loop and newer effects
        // unwind before older ones. Each effect leaves the list before it is resolved, so
        // DoesBeastHaveEffect sees only effects still pending, not the one being undone.
        var copyEffects = _baitAndSwitchEffects.AsEnumerable().Reverse().ToList();
        foreach (var effect in copyEffects) {
            _baitAndSwitchEffects.Remove(effect);
            RemoveBaitAndSwitch(effect);
        }
    }

    public void SwapBeastSelections(Beast maybeBeast1, Beast maybeBeast2)
    {
        foreach (var baitAndSwitch in _baitAndSwitchEffects) {
            baitAndSwitch.SwapBeastSelections(maybeBeast1, maybeBeast2);
        }
    }

    public void ReplaceBeastSelections(List<Beast> maybeBeasts1, List<Beast> maybeBeasts2)
    {
        foreach (var baitAndSwitch in _baitAndSwitchEffects) {
            baitAndSwitch.ReplaceBeastSelections(maybeBeasts1, maybeBeasts2);
        }
    }

    public void BreakBeastSelections(Beast beast)
    {
        foreach (var baitAndSwitch in _baitAndSwitchEffects) {
            baitAndSwitch.BreakBeastSelections(beast);
        }
    }

    private void Start()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed manager no longer receives
        // resets.
        GameManager.instance.onResetGame += OnResetGame;
    }

    private void OnDestroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
    }

    private void OnResetGame()
    {
        _baitAndSwitchEffects.Clear();
    }

    private void RemoveBaitAndSwitch(BaitAndSwitchEffect effect)
    {
        var beastSelection1 = effect.beastSelection1;
        var beastSelection2 = effect.beastSelection2;

        // A broken selection counts as the beast having left the board, the same as having no UI
        // beast.
        var beast1 = beastSelection1.broken ? null : beastSelection1.targetBeast;
        var beast2 = beastSelection2.broken ? null : beastSelection2.targetBeast;

        var uiBeast1 = beast1 == null ? null : GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast1);
        var uiBeast2 = beast2 == null ? null : GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast2);

        var slot1 = effect.slot1;
        var slot2 = effect.slot2;

        // A beast with no UI beast counts as unprotected, so a missing beast never blocks the
        // return by itself.
        var beast1Unprotected = uiBeast1 == null || !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(beast1); 
        var beast2Unprotected = uiBeast2 == null || !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(beast2);

        if ((!beast1Unprotected && !beast2Unprotected) || (uiBeast1 == null && uiBeast2 == null)) {
            // Both beasts are protected by a cocoon, or neither is still on the board
            GameManager.instance.uiManager.AddShowableEvent(new RemoveDoubleBlockedBaitAndSwitchShowableEvent(slot1, slot2));
            return;
        }

        if (beast1Unprotected && beast2Unprotected) {
            // Neither beast is protected, swap them back
            GameManager.instance.beastModel.SwapBeastSelections(beast1, beast2);
            // One side may be gone, either broken or without a UI beast. Only the beasts still
            // present move back, beast one to effect.slot2, its original slot.
            if (beast1 != null) {
                beast1.ChangeRegion(slot2.region);
            }
            if (beast2 != null) {
                beast2.ChangeRegion(slot1.region);
            }
            GameManager.instance.uiManager.AddShowableEvent(new RemoveBaitAndSwitchShowableEvent(uiBeast1, uiBeast2, slot1, slot2));
            return;
        }

        // Reaching here means exactly one beast is cocooned and the other is unprotected. If that
        // other beast has no UI beast, none is chosen and the effect ends as double-blocked.
        UIBeast uiBeastWithoutSwitch = null;
        if (beast1Unprotected && uiBeast1 != null) {
            uiBeastWithoutSwitch = uiBeast1;
        } else if (beast2Unprotected && uiBeast2 != null) {
            uiBeastWithoutSwitch = uiBeast2;
        }

        // An unprotected beast still targeted by an older pending effect is left alone. That
        // effect is resolved later in the same AdvanceTurns loop.
        if (uiBeastWithoutSwitch == null || DoesBeastHaveEffect(uiBeastWithoutSwitch.beast)) {
            // The incumbent beast has an effect on it, so can't poke back
            GameManager.instance.uiManager.AddShowableEvent(new RemoveDoubleBlockedBaitAndSwitchShowableEvent(slot1, slot2));
            return;
        }

        var nativeBeast = GameManager.instance.beastModel.MaybeTransformToNativeBeast(uiBeastWithoutSwitch);
        if (nativeBeast == null) {
            // The incumbent beast can't poke back
            GameManager.instance.uiManager.AddShowableEvent(new RemoveDoubleBlockedBaitAndSwitchShowableEvent(slot1, slot2));
            return;
        }

        var newBeast = nativeBeast.beast;

        // Only one beast is protected by a cocoon
        GameManager.instance.uiManager.AddShowableEvent(
            new RemoveSingleBlockedBaitAndSwitchShowableEvent(uiBeastWithoutSwitch, nativeBeast, 
                newBeast.Clone(), slot1, slot2)
        );
        GameManager.instance.beastModel.CheckNewBeast(newBeast, nativeBeast);
    }

    private bool DoesBeastHaveEffect(Beast beast)
    {
        // Broken selections are skipped, so a beast whose selection was broken no longer counts as
        // under an effect.
        return _baitAndSwitchEffects.Any(e => 
           (!e.beastSelection1.broken && e.beastSelection1.targetBeast == beast) ||
           (!e.beastSelection2.broken && e.beastSelection2.targetBeast == beast)
        );
    }
}
