/*
 * Places its object on the local-space line from hiddenPos to shownPos, with the proportion
 * choosing the point, and deactivates the object when it is turned off. Set arms the tween from
 * the current position to the target, and Update moves the object each frame while the tween runs.
 * SetImmediate jumps straight to the target instead.
 */
using UnityEngine;

public class DecorationSimple : DecorationBase
{
    [ContextMenuItem("SetToCurrent", "DebugSetHiddenToCurrent")]
    [ContextMenuItem("SetCurrent", "DebugSetCurrentToHidden")]
    public Vector3 hiddenPos;
    [ContextMenuItem("SetToCurrent", "DebugSetShownToCurrent")]
    [ContextMenuItem("SetCurrent", "DebugSetCurrentToShown")]
    public Vector3 shownPos;

    public ManualTween tween;

    private Vector3 startPos, endPos;

    private void DebugSetCurrentToHidden()
    {
        transform.localPosition = hiddenPos;
    }

    private void DebugSetCurrentToShown()
    {
        transform.localPosition = shownPos;
    }

    private void DebugSetHiddenToCurrent()
    {
        hiddenPos = transform.localPosition;
    }

    private void DebugSetShownToCurrent()
    {
        shownPos = transform.localPosition;
    }

    public override void Set(State state, float proportion, float duration)
    {
        bool showing = state != State.Off;
        // Clearing earlier end handlers stops a deactivation queued by an earlier Off from firing
        // after a later On.
        tween.ClearTweenEndEvents();
        if (gameObject.activeInHierarchy && !showing)
        {
            tween.onTweenEnd += new BaseTween.OnTweenEnd(() => gameObject.SetActive(false));
        }
        if(showing)
        {
            gameObject.SetActive(true);
        }
        tween.running = true;
        tween.startTime = Time.time;
        tween.duration = new BaseDurational.Duration(duration, true);
        tween.start = 0;
        tween.end = 1;
        // Starting from the current position lets a new Set take over mid-tween without a jump.
        startPos = transform.localPosition;
        endPos = Vector3.Lerp(hiddenPos, shownPos, proportion);
    }

    public override void SetImmediate(State state, float proportion)
    {
        bool showing = state != State.Off;

        // Cancelling the tween keeps Update from overwriting the position set below.
        tween.Cancel(false);
        tween.ClearTweenEndEvents();
        if (gameObject.activeInHierarchy && !showing)
        {
            gameObject.SetActive(false);
        }
        if (showing)
        {
            gameObject.SetActive(true);
        }

        transform.localPosition = Vector3.Lerp(hiddenPos, shownPos, proportion);
    }

    public void Update()
    {
        if (tween.running)
        {
            // The value the tween returns for the current time is the blend factor between the two
            // positions stored by Set.
            transform.localPosition = Vector3.Lerp(startPos, endPos, tween.Update(Time.time));
        }
    }
}
