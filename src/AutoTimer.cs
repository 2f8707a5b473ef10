/*
 * Timer that drives itself: each Start arms the base timer, then runs a coroutine on the given
 * MonoBehaviour that calls Update once per frame until running turns false.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AutoTimer : BaseTimer
{
    public AutoTimer() { }
    public AutoTimer(MonoBehaviour parent, float duration = 0.3f)
    {
        Start(parent, duration);
    }
    public AutoTimer(MonoBehaviour parent, BaseDurational.Duration duration)
    {
        Start(parent, duration);
    }

    public void Start(MonoBehaviour parent, float duration = 0.3f, float? startTime = null)
    {
        base.Start(duration, startTime);
        // The coroutine belongs to parent, so it stops if that object is destroyed or deactivated.
        parent.StartCoroutine(UpdateCoroutine());
    }

    public void Start(MonoBehaviour parent, BaseDurational.Duration duration, float? startTime = null)
    {
        base.Start(duration, startTime);
        parent.StartCoroutine(UpdateCoroutine());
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
