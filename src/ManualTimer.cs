using System;

/// <summary>
/// A timer that its owner advances by calling Update each frame, unlike AutoTimer, which runs on a coroutine.
/// </summary>
[Serializable]
public class ManualTimer : BaseTimer
{
    public new void Start(float duration, float? startTime = null)
    {
        base.Start(duration, startTime);
    }

    public new void Start(Duration duration, float? startTime = null)
    {
        base.Start(duration, startTime);
    }

    public new void Cancel(bool dispatchOnEnd = false)
    {
        base.Cancel(dispatchOnEnd);
    }
}
