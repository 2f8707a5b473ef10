using System;
using UnityEngine;

/// <summary>
/// A tween that its owner advances by calling Update each frame, unlike AutoTween, which runs on a coroutine.
/// An easing equation given to the constructor reshapes the progress that BaseTween computes.
/// </summary>
[Serializable]
public class ManualTween : BaseTween
{
    [NonSerialized] private Func<float, float> _equation;

    public ManualTween() { }

    public ManualTween(Func<float, float> equation)
    {
        _equation = equation;
    }

    public new void Start(float duration, float start = 0f, float end = 1f, float? startTime = null)
    {
        base.Start(duration, start, end, startTime);
    }

    public new void Start(Duration duration, float start = 0f, float end = 1f, float? startTime = null)
    {
        base.Start(duration, start, end, startTime);
    }

    public new float Update() { return Update(Time.time); }

    public new float Update(float time)
    {
        float value = base.Update(time);
        if (_equation == null || start == end) {
            return value;
        }
        return Mathf.LerpUnclamped(start, end, _equation(Mathf.InverseLerp(start, end, value)));
    }

    public new void Cancel(bool doEvents = false)
    {
        base.Cancel(doEvents);
    }
}
