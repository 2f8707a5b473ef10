/*
 * Plays the removal of a bait-and-switch between two slots using the portals those slots already
 * hold. Both portals are flagged as animating and glow low. The subclass's SwapBeasts decides what
 * moves. Then each portal either reactivates, if its usedCount is above 1, or glows and animates
 * out. After that the connected regions are popped, and the competitive world is asked to destroy
 * the pair if it is unused. The subclasses move both beasts, one beast for a native, or nothing.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public abstract class BaseRemoveBaitAndSwitchShowableEvent : BaseBaitAndSwitchShowableEvent
{
    /// <summary>
    /// Only the slots are stored; the portals are looked up from them when Play runs.
    /// </summary>
    private readonly UIBeastSlot _slot1;
    private readonly UIBeastSlot _slot2;

    public BaseRemoveBaitAndSwitchShowableEvent(UIBeastSlot slot1, UIBeastSlot slot2)
    {
        _slot1 = slot1;
        _slot2 = slot2;
    }

    /// <summary>
    /// Runs between portal setup and activation while both portals are flagged as animating, and
    /// may yield nothing at all.
    /// </summary>
    protected abstract IEnumerator SwapBeasts(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2);

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        var portal1 = _slot1.GetPortal();
        var portal2 = _slot2.GetPortal();

        portal1.SetAnimating(true);
        portal2.SetAnimating(true);

        var setupPortalsCoroutine = SetupPortals(uiManager, portal1, portal2);
        while (setupPortalsCoroutine.MoveNext())
        {
            yield return setupPortalsCoroutine.Current;
        }

        var swapBeastsCoroutine = SwapBeasts(uiManager, sfxManager, portal1, portal2);
        while (swapBeastsCoroutine.MoveNext())
        {
            yield return swapBeastsCoroutine.Current;
        }

        var animatePortalActivationsCoroutine = AnimatePortalActivations(uiManager, sfxManager, portal1, portal2);
        while (animatePortalActivationsCoroutine.MoveNext())
        {
            yield return animatePortalActivationsCoroutine.Current;
        }

        var popPortalRegionsCoroutine = PopPortalRegions(uiManager, portal1, portal2);
        while (popPortalRegionsCoroutine.MoveNext())
        {
            yield return popPortalRegionsCoroutine.Current;
        }

        portal2.SetAnimating(false);
        portal1.SetAnimating(false);

        // The pair is offered for destruction only after both portals are unflagged and the
        // regions have been popped.
        uiManager.uiWorld.competitive.DestroyPortalPairIfUnused(portal2, portal1);

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }

    /// <summary>
    /// Portal1 glows first and portal2 one scaled offset later, then both are given max(0.5, 0.2) =
    /// 0.5 to finish.
    /// </summary>
    private IEnumerator SetupPortals(UIManager uiManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var portalEnactionDuration = 0.2f;
        var portalGlowLowDuration = 0.5f;
        var portalOffsetDelay = uiManager.T(_portalOffsetBaseDelay);

        portal1.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));
        portal1.AnimateEnaction(uiManager.T(portalEnactionDuration));

        yield return new Delay(portalOffsetDelay);

        portal2.AnimatePortalGlowLow(uiManager.T(portalGlowLowDuration));
        portal2.AnimateEnaction(uiManager.T(portalEnactionDuration));

        yield return new Delay(Mathf.Max(uiManager.T(portalGlowLowDuration), uiManager.T(portalEnactionDuration)));
    }

    /// <summary>
    /// A usedCount above 1 keeps a portal: it glows full and activates again. Otherwise it glows
    /// out and animates out. Portal2 goes first, and portal1 follows one offset later.
    /// </summary>
    private IEnumerator AnimatePortalActivations(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var portal1IsUsedAgain = portal1.usedCount > 1;
        var portal2IsUsedAgain = portal2.usedCount > 1;
        var portalActivationDuration = 0.2f;
        var portalGlowFullDuration = 0.5f;
        var portalGlowOutDuration = 0.5f;
        var portalOutDuration = 0.25f;
        var portalOffsetDelay = uiManager.T(_portalOffsetBaseDelay);

        if (portal2IsUsedAgain)
        {
            portal2.AnimatePortalGlowFull(uiManager.T(portalGlowFullDuration));
            portal2.AnimateActivation(uiManager.T(portalActivationDuration));
        }
        else
        {
            portal2.AnimatePortalGlowOut(uiManager.T(portalGlowOutDuration));
            portal2.AnimatePortalOut(sfxManager, uiManager.T(portalOutDuration), true);
        }

        yield return new Delay(portalOffsetDelay);

        if (portal1IsUsedAgain)
        {
            portal1.AnimatePortalGlowFull(uiManager.T(portalGlowFullDuration));
            portal1.AnimateActivation(uiManager.T(portalActivationDuration));
        }
        else
        {
            portal1.AnimatePortalGlowOut(uiManager.T(portalGlowOutDuration));
            portal1.AnimatePortalOut(sfxManager, uiManager.T(portalOutDuration), true);
        }

        // The wait takes the longest of all four durations, so it covers whichever branch either
        // portal took; with T unchanged that is 0.5.
        yield return new Delay(Mathf.Max(
            Mathf.Max(uiManager.T(portalGlowFullDuration), uiManager.T(portalActivationDuration)),
            Mathf.Max(uiManager.T(portalGlowOutDuration), uiManager.T(portalOutDuration))
        ));
    }

    /// <summary>
    /// Portals that are still in use pop their region over a scaled 0.1, each followed by a scaled
    /// offset. Portals not in use pop theirs with zero duration at the very end, after their out
    /// animation has had its time.
    /// </summary>
    private IEnumerator PopPortalRegions(UIManager uiManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var portal1IsUsedAgain = portal1.usedCount > 1;
        var portal2IsUsedAgain = portal2.usedCount > 1;
        var portalRegionSwitchDuration = 0.1f;
        // The offset is kept unscaled here and scaled at each use.
        var portalOffsetDelay = _portalOffsetBaseDelay;

        // Because the offset is greater than the region switch duration, we do not need to wait for the second one to finish to run the first one. Therefore this timing only wait for the offset instead of the offset plus the region switch duration.

        if (portal2IsUsedAgain)
        {
            portal2.PopConnectedRegion(uiManager.T(portalRegionSwitchDuration));

            yield return new Delay(uiManager.T(portalOffsetDelay));
        }

        if (portal1IsUsedAgain)
        {
            portal1.PopConnectedRegion(uiManager.T(portalRegionSwitchDuration));

            yield return new Delay(uiManager.T(portalOffsetDelay));
        }

        if (portal1IsUsedAgain || portal2IsUsedAgain)
        {
            yield return new Delay(uiManager.T(portalRegionSwitchDuration - portalOffsetDelay));
        }

        // A zero duration applies the pop at once, since this portal has already animated out.
        if (portal2IsUsedAgain == false)
        {
            portal2.PopConnectedRegion(0);
        }

        if (portal1IsUsedAgain == false)
        {
            portal1.PopConnectedRegion(0);
        }
    }
}
