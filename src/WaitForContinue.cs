using System;
using UnityEngine;

/// <summary>
/// Holds a UISequence while isWaiting returns true.
/// </summary>
public class WaitForContinue : YieldInstruction
{
    public Func<bool> isWaiting;

    public WaitForContinue(Func<bool> isWaiting)
    {
        this.isWaiting = isWaiting;
    }
}
