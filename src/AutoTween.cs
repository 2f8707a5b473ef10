/*
 * Tween that advances itself once per frame through a coroutine on the passed MonoBehaviour, and
 * passes each value from the base tween's update on to onTweenUpdate subscribers.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AutoTween : BaseTween
{
    public AutoTween(MonoBehaviour parent, float duration = 0.3f, float start = 0f, float end = 1f, float? startTime = null)
    {
        Start(duration, start, end, startTime);
        parent.StartCoroutine(UpdateCoroutine());
    }

    public AutoTween(MonoBehaviour parent, BaseDurational.Duration duration, float start = 0f, float end = 1f, float? startTime = null)
    {
        Start(duration, start, end, startTime);
        parent.StartCoroutine(UpdateCoroutine());
    }

    public delegate void OnTweenUpdate(float val);
    public event OnTweenUpdate onTweenUpdate;

    /// <summary>
    /// Base handling runs first, then listeners get the same t; with clearEvent set, subscribers
    /// are dropped after this call so they receive no further values.
    /// </summary>
    protected override void OnUpdate(float t, bool clearEvent = false)
    {
        base.OnUpdate(t, clearEvent);

        if (onTweenUpdate != null)
        {
            onTweenUpdate(t);
        }

        if (clearEvent)
        {
            onTweenUpdate = null;
        }
    }

    IEnumerator UpdateCoroutine()
    {
        while (running)
        {
            Update();
            yield return null;
        }
    }
}
