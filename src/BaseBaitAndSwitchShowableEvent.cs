/*
 * Shared timing and swap logic for the bait-and-switch events. The descent and ascent helpers
 * stagger the two portals by a fixed base offset and then wait out a full movement. SwapBeasts
 * moves each present UI beast into the opposite portal and pushes matching population changes to
 * both regions' score displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class BaseBaitAndSwitchShowableEvent : BaseShowableEvent
{
    /// <summary>
    /// The offset is unscaled; every user passes it through uiManager.T, so it follows the same
    /// time scaling as the durations.
    /// </summary>
    protected readonly float _portalOffsetBaseDelay = 0.25f;

    /// <summary>
    /// Portal1 starts descending, and portal2 starts one offset later. The final wait is a full
    /// descent after portal2 starts, so with T unchanged the whole stage takes 0.25 + 1 = 1.25.
    /// </summary>
    protected IEnumerator AnimateDescents(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var descentDuration = 1f;
        var portalOffsetDelay = uiManager.T(_portalOffsetBaseDelay);

        portal1.AnimateDescent(sfxManager, uiManager.T(descentDuration), true);

        yield return new Delay(portalOffsetDelay);

        portal2.AnimateDescent(sfxManager, uiManager.T(descentDuration), true);

        yield return new Delay(uiManager.T(descentDuration));
    }

    protected IEnumerator AnimateAscents(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        yield return null; // Secondary, takes a frame to create the beasts.

        var ascentDuration = 1f;
        var portalOffsetDelay = uiManager.T(_portalOffsetBaseDelay);

        // The ascent begins with portal2, the reverse of the descent order.
        portal2.AnimateAscent(sfxManager, uiManager.T(ascentDuration), true);

        yield return new Delay(portalOffsetDelay);

        portal1.AnimateAscent(sfxManager, uiManager.T(ascentDuration), true);

        yield return new Delay(uiManager.T(ascentDuration));
    }

    /// <summary>
    /// Either UI beast may be null; a missing beast simply contributes nothing. Beast1 goes to
    /// portal2 and beast2 to portal1. The score deltas mirror this: with displayPop 3 for beast1
    /// and 5 for beast2, slot1's region gets -3 + 5 = +2 and slot2's region gets +3 - 5 = -2.
    /// </summary>
    protected void SwapBeasts(UIManager uiManager, UIBeast maybeUIBeast1, UIBeast maybeUIBeast2, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        // The regions to update are taken from the portals' slots at the start of the swap.
        var slot1 = portal1.GetSlot();
        var slot2 = portal2.GetSlot();

        // Swap
        if (maybeUIBeast1 != null)
        {
            portal2.ApplyToBeastMidSwap(maybeUIBeast1);
        }

        if (maybeUIBeast2 != null)
        {
            portal1.ApplyToBeastMidSwap(maybeUIBeast2);
        }

        // Update
        var pop1 = 0;
        var pop2 = 0;

        if (maybeUIBeast1 != null)
        {
            pop1 -= maybeUIBeast1.displayPop;
            pop2 += maybeUIBeast1.displayPop;
        }

        if (maybeUIBeast2 != null)
        {
            pop1 += maybeUIBeast2.displayPop;
            pop2 -= maybeUIBeast2.displayPop;
        }

        uiManager.UpdateScoreDisplay(pop1, slot1.region);
        uiManager.UpdateScoreDisplay(pop2, slot2.region);
    }
}
