/*
 * Removal variant in which both slots' beasts move. Both portals descend, the inherited SwapBeasts
 * exchanges the UI beasts, which may be null, and updates the score displays, and both portals
 * ascend. The base class then handles the portal glow, the activation or removal of each portal,
 * and the teardown.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class RemoveBaitAndSwitchShowableEvent : BaseRemoveBaitAndSwitchShowableEvent
{
    private readonly UIBeast _maybeUIBeast1;
    private readonly UIBeast _maybeUIBeast2;

    public RemoveBaitAndSwitchShowableEvent(UIBeast maybeUIBeast1, UIBeast maybeUIBeast2, UIBeastSlot slot1, UIBeastSlot slot2) : base(slot1, slot2)
    {
        _maybeUIBeast1 = maybeUIBeast1;
        _maybeUIBeast2 = maybeUIBeast2;
    }

    /// <summary>
    /// This override and the inherited SwapBeasts share a name but take different parameters, so
    /// the call below resolves to the inherited synchronous swap rather than recursing.
    /// </summary>
    protected override IEnumerator SwapBeasts(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        var animateDescentsCoroutine = AnimateDescents(uiManager, sfxManager, portal1, portal2);
        while (animateDescentsCoroutine.MoveNext())
        {
            yield return animateDescentsCoroutine.Current;
        }

        SwapBeasts(uiManager, _maybeUIBeast1, _maybeUIBeast2, portal1, portal2);

        var animateAscentsCoroutine = AnimateAscents(uiManager, sfxManager, portal1, portal2);
        while (animateAscentsCoroutine.MoveNext())
        {
            yield return animateAscentsCoroutine.Current;
        }
    }
}
