/*
 * Removal variant in which only one beast moves. That beast descends through its own portal, is
 * replaced in the world by a native UI beast, and the native beast ascends through the same
 * portal. The native beast is made extinct if its display population is zero. Before playing,
 * ProcessQueue flags every queued seen-new-beast event for the native beast's definition as
 * ignored. The base class still sets up and tears down both slots' portals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

[Serializable]
public class RemoveSingleBlockedBaitAndSwitchShowableEvent : BaseRemoveBaitAndSwitchShowableEvent, IQueueAwareShowableEvent
{
    private readonly UIBeast _uiBeast;
    private readonly UIBeast _nativeUIBeast;
    private readonly Beast _nativeBeast;

    public RemoveSingleBlockedBaitAndSwitchShowableEvent(UIBeast uiBeast, UIBeast nativeUIBeast, Beast nativeBeast, UIBeastSlot slot1, UIBeastSlot slot2) : base(slot1, slot2)
    {
        _uiBeast = uiBeast;
        _nativeUIBeast = nativeUIBeast;
        _nativeBeast = nativeBeast;
    }

    public void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents)
    {
        // Every match is flagged, not just the first as in BaseSuccessAddBeastShowableEvent.
        var newBeastIsSeenShowableEvents = showableEvents.Where(se =>
            se.maybeLegacyShowableEvent != null &&
            se.maybeLegacyShowableEvent.type == LegacyShowableEvent.Type.SeenNewBeast &&
            se.maybeLegacyShowableEvent.beast.definition == _nativeBeast.definition
        );

        foreach (var se in newBeastIsSeenShowableEvents)
        {
            se.ignore = true;
        }
    }

    protected override IEnumerator SwapBeasts(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        // The portal used here comes from the moving beast itself, not from the portal1 and
        // portal2 arguments.
        var occupiedPortal = _uiBeast.GetPortal();
        var descentDuration = uiManager.T(1f);

        occupiedPortal.AnimateDescent(sfxManager, descentDuration, true);

        yield return new Delay(descentDuration);

        // The substitution happens only after the full descent has been waited out.
        SwapWithNativeBeast(uiManager, _uiBeast, _nativeUIBeast, occupiedPortal);

        yield return null; // Required because UIWorld, on late update, might still reference the old UIBeast model.

        var ascentDuration = uiManager.T(1f);

        occupiedPortal.AnimateAscent(sfxManager, ascentDuration, true);

        yield return new Delay(ascentDuration);
    }

    private void SwapWithNativeBeast(UIManager uiManager, UIBeast originalUIBeast, UIBeast nativeUIBeast, UIBeastPortal portal)
    {
        uiManager.uiWorld.SubstituteUIBeast(originalUIBeast, nativeUIBeast);

        // The extinction check runs after the native beast has been substituted into the world and
        // before the original is removed.
        if (nativeUIBeast.displayPop == 0) nativeUIBeast.MakeExtinct();

        uiManager.uiWorld.RemoveBeast(originalUIBeast);
    }
}
