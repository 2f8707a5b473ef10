/*
 * Wraps a ManualTween in a YieldInstruction object that keeps the tween.
 */
using UnityEngine;

public class WaitForTween : YieldInstruction
{
    public ManualTween tween;
    public WaitForTween(ManualTween tween)
    {
        this.tween = tween;
    }


}
