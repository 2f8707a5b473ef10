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
    /// random among equals. Throws when the region is full or has no slots.
    /// </summary>
    UIBeastSlot GetFreeSlot(BeastModel.Element element, out Vector3 localPosition)
    {
        List<UIBeastSlot> slots = element == BeastModel.Element.Air ? airSlots : element == BeastModel.Element.Land ? landSlots : element == BeastModel.Element.Sea ? seaSlots : null;
        if (slots == null)
        {
            throw new ArgumentException("no slots for " + element);
        }
        var freeSlot = slots
            .Where(slot => !beasts.Any(b => b.transform.IsChildOf(slot.transform)))
            .OrderBy(slot => slot.fillPriority)
            .ThenBy(slot => UnityEngine.Random.value)
            .FirstOrDefault();
        if (freeSlot == null)
        {
            throw new InvalidOperationException("no free slot for " + element);
        }
        localPosition = Vector3.zero;
        return freeSlot;
    }
}
