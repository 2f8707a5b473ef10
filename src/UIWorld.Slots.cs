using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The half of UIWorld that finds a place for a new beast.
/// </summary>
public partial class UIWorld
{
    /// <summary>
    /// A slot of the region that holds no beast yet, of the highest fill priority left, chosen at
    /// random among equals; once every slot holds one, a slot holding the fewest, highest fill
    /// priority first, at a local position apart from the beasts it holds. Throws when the region has no slots.
    /// </summary>
    UIBeastSlot GetFreeSlot(BeastModel.Element element, out Vector3 localPosition)
    {
        List<UIBeastSlot> slots = element == BeastModel.Element.Air ? airSlots : element == BeastModel.Element.Land ? landSlots : element == BeastModel.Element.Sea ? seaSlots : null;
        if (slots == null)
        {
            throw new ArgumentException("no slots for " + element);
        }
        int Held(UIBeastSlot slot) => beasts.Count(b => b.transform.IsChildOf(slot.transform));
        var freeSlot = slots
            .Where(slot => Held(slot) == 0)
            .OrderBy(slot => slot.fillPriority)
            .ThenBy(slot => UnityEngine.Random.value)
            .FirstOrDefault()
            ?? slots
            .OrderBy(Held)
            .ThenBy(slot => slot.fillPriority)
            .FirstOrDefault();
        if (freeSlot == null)
        {
            throw new InvalidOperationException("no slot for " + element);
        }
        // a beast that shares the slot stands beside the slot's other beasts, not on one of them
        var apart = Vector3.zero;
        while (beasts.Any(b => b.transform.parent == freeSlot.transform && b.transform.localPosition == apart)) apart += Vector3.right * 25;
        localPosition = apart;
        return freeSlot;
    }
}
