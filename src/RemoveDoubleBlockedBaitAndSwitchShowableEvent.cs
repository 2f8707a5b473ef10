/*
 * Removal variant in which no beast moves: SwapBeasts finishes at once, so Play goes straight from
 * portal setup to activation and teardown.
 */
using System;
using System.Collections;

[Serializable]
public class RemoveDoubleBlockedBaitAndSwitchShowableEvent : BaseRemoveBaitAndSwitchShowableEvent
{
    public RemoveDoubleBlockedBaitAndSwitchShowableEvent(UIBeastSlot slot1, UIBeastSlot slot2) : base(slot1, slot2)
    {
    }

    protected override IEnumerator SwapBeasts(UIManager uiManager, SfxManager sfxManager, UIBeastPortal portal1, UIBeastPortal portal2)
    {
        yield break;
    }
}
