/*
 * Plays the on-screen sequence for applying a bait-and-switch card between two UI beasts. It gets
 * or creates a pair of portals and flags them as animating. The portals animate in, both beasts
 * descend, they swap and the score displays update, both ascend, and the portals activate. The
 * portals are then released, and a success dialogue is chosen from the player's region and the two
 * beasts' elements. Each stage is a nested coroutine drained with MoveNext, so its yielded Delay
 * or null values reach whatever runs Play, and the stages play strictly one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ApplyBaitAndSwitchShowableEvent : BaseBaitAndSwitchShowableEvent
{
    /// <summary>
    /// Read only for its region, which becomes the first key of the dialogue lookup.
    /// </summary>
    private readonly CompetitivePlayer _player;
    private readonly UIBeast _uiBeast1;
    private readonly UIBeast _uiBeast2;
    /// <summary>
    /// The model beasts are read only for their elements in ShowPostEffectDialogue; the animation
    /// works on the UI beasts.
    /// </summary>
    private readonly Beast _beast1;
    private readonly Beast _beast2;

    public ApplyBaitAndSwitchShowableEvent(CompetitivePlayer player, UIBeast uiBeast1, UIBeast uiBeast2, Beast beast1, Beast beast2)
    {
        _player = player;
        _uiBeast1 = uiBeast1;
        _uiBeast2 = uiBeast2;
        _beast1 = beast1;
        _beast2 = beast2;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        // Draining a nested coroutine by hand forwards each value it yields to the outer runner,
        // so the runner waits on it as if Play had yielded it.
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        UIBeastPortal portal1;
        UIBeastPortal portal2;
        // A reused pair may come back with usedCount above zero, and AnimatePortalsIn uses that
        // count to choose between the flash-in and region-switch branches.
        uiManager.uiWorld.competitive.GetOrCreatePortalPair(_uiBeast1, _uiBeast2, out portal1, out portal2);

        // Both portals stay flagged for every stage up to activation and are unflagged in reverse
        // order afterwards.
        portal1.SetAnimating(true);
        portal2.SetAnimating(true);

        var animatePortalsInCoroutine = AnimatePortalsIn(uiManager, sfxManager, portal1, portal2);
        while (animatePortalsInCoroutine.MoveNext())
        {
            yield return animatePortalsInCoroutine.Current;
        }

        var animateDescentsCoroutine = AnimateDescents(uiManager, sfxManager, portal1, portal2);
        while (animateDescentsCoroutine.MoveNext())
        {
            yield return animateDescentsCoroutine.Current;
        }

        // The swap runs only after AnimateDescents has waited out the full descent and before
        // AnimateAscents, which itself waits one frame before ascending.
        SwapBeasts(uiManager, _uiBeast1, _uiBeast2, portal1, portal2);

        var animateAscentsCoroutine = AnimateAscents(uiManager, sfxManager, portal1, portal2);
        while (animateAscentsCoroutine.MoveNext())
        {
            yield return animateAscentsCoroutine.Current;
        }

        var animatePortalActivationsCoroutine = AnimatePortalActivations(uiManager, portal1, portal2);
        while (animatePortalActivationsCoroutine.MoveNext())
        {
            yield return animatePortalActivationsCoroutine.Current;
        }

        portal2.SetAnimating(false);
        portal1.SetAnimating(false);

        // The dialogue plays after the portals are unflagged, so the animating state does not
        // cover the speech.
        var showPostEffectDialogueCoroutine = ShowPostEffectDialogue(uiManager, dialogueManager);
        while (showPostEffectDialogueCoroutine.MoveNext())
        {
            yield return showPostEffectDialogueCoroutine.Current;
        }

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }

    /// <summary>
    /// Staggers the two portals so portal2 starts one offset after portal1 in either branch. With T
    /// leaving values unchanged, a new portal1 waits 0.2 for the flash plus 0.25 - 0.2 = 0.05, and
    /// a reused one waits 0.1 for the region switch plus 0.15. Both reach 0.25. It ends by waiting
    /// for the longer of glow and enaction, 0.5.
    /// </summary>
    private IEnumerator AnimatePortalsIn(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var slot1 = portal1.GetSlot();
        var slot2 = portal2.GetSlot();
        // A usedCount of zero marks a fresh portal. A fresh portal flashes in with its region
        // applied instantly, while a reused portal fades to the new region and plays an enaction.
        var portal1WasNew = portal1.usedCount == 0;
        var portal2WasNew = portal2.usedCount == 0;
        var portalFlashHalfDuration = 0.2f;
        var portalGlowLowDuration = 0.5f;
        var portalEnactionDuration = 0.2f;
        var portalRegionSwitchDuration = 0.1f;
        var portalOffsetDelay = _portalOffsetBaseDelay;

        if (portal1WasNew)
        {
            // The portals are cross-connected: each shows the region of the other portal's slot.
            portal1.ApplyConnectedRegion(slot2.region, 0);
            portal1.AnimatePortalIn(sfxManager, uiManager.T(portalFlashHalfDuration), true);

            yield return new Delay(uiManager.T(portalFlashHalfDuration));

            portal1.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));

            // The offset is subtracted before scaling, so T is applied to the difference rather
            // than to each part.
            yield return new Delay(uiManager.T(portalOffsetDelay - portalFlashHalfDuration));
        }
        else
        {
            portal1.ApplyConnectedRegion(slot2.region, uiManager.T(portalRegionSwitchDuration));

            yield return new Delay(uiManager.T(portalRegionSwitchDuration));

            portal1.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));
            portal1.AnimateEnaction(uiManager.T(portalEnactionDuration));

            yield return new Delay(uiManager.T(portalOffsetDelay - portalRegionSwitchDuration));
        }

        if (portal2WasNew)
        {
            portal2.ApplyConnectedRegion(slot1.region, 0);
            portal2.AnimatePortalIn(sfxManager, uiManager.T(portalFlashHalfDuration), true);

            yield return new Delay(uiManager.T(portalFlashHalfDuration));

            portal2.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));
        }
        else
        {
            portal2.ApplyConnectedRegion(slot1.region, uiManager.T(portalRegionSwitchDuration));

            yield return new Delay(uiManager.T(portalRegionSwitchDuration));

            portal2.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));
            portal2.AnimateEnaction(uiManager.T(portalEnactionDuration));
        }

        // This wait uses the same maximum even when portal2 was new and played no enaction, so it
        // is 0.5 either way.
        yield return new Delay(Mathf.Max(uiManager.T(portalGlowLowDuration), uiManager.T(portalEnactionDuration)));
    }

    /// <summary>
    /// Activates portal2 first and portal1 one offset later, the same order AnimateAscents uses.
    /// </summary>
    private IEnumerator AnimatePortalActivations(UIManager uiManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var portalGlowFullDuration = 0.5f;
        var portalActivationDuration = 0.2f;
        // Here the offset is scaled once up front, so unlike AnimatePortalsIn no subtraction
        // happens before T.
        var portalOffsetDelay = uiManager.T(_portalOffsetBaseDelay);

        portal2.AnimatePortalGlowFull(uiManager.T(portalGlowFullDuration));
        portal2.AnimateActivation(uiManager.T(portalActivationDuration));

        yield return new Delay(portalOffsetDelay);

        portal1.AnimatePortalGlowFull(uiManager.T(portalGlowFullDuration));
        portal1.AnimateActivation(uiManager.T(portalActivationDuration));

        // With T unchanged this final wait is max(0.5, 0.2) = 0.5 after the second activation
        // starts.
        yield return new Delay(Mathf.Max(uiManager.T(portalGlowFullDuration), uiManager.T(portalActivationDuration)));
    }

    /// <summary>
    /// Builds the lookup key as [player region, lower element, higher element]. Sorting the two
    /// elements makes beast1 and beast2 interchangeable. This method is not an iterator, so the
    /// lookup runs as soon as it is called, and it hands back ShowDialogue's enumerator.
    /// </summary>
    private IEnumerator ShowPostEffectDialogue(UIManager uiManager, DialogueManager dialogueManager)
    {
        var elements = new List<BeastModel.Element> { _beast1.element, _beast2.element };
        elements.Sort();
        // The region and the beast elements share the BeastModel.Element type, so they fit in one
        // list.
        elements.Insert(0, _player.region);

        var dialogueSequence = dialogueManager.GetCardSuccessDialogueSequence(CardDefinition.CardAction.BaitAndSwitch, elements);

        return ShowDialogue(uiManager, dialogueSequence);
    }
}
