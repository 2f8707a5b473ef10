/*
 * Holds a duration, built from seconds or given directly, that callers read through GetDuration;
 * no waiting logic appears here.
 */
using UnityEngine;

/// <summary>
/// Just a normal delay.
/// </summary>
public class Delay : YieldInstruction
{
    public BaseDurational.Duration normalDelay;

    public Delay(float normalDelay)
    {
        this.normalDelay = new BaseDurational.Duration(normalDelay, true);
    }

    public Delay(BaseDurational.Duration duration)
    {
        normalDelay = duration;
    }

    public float GetDuration()
    {
        return normalDelay.duration;
    }
}
