/*
 * Evaluates a float tween against a clock. Start records the start and end values, the duration
 * and a start time, and each Update call maps elapsed time onto a value through an ease function
 * or an AnimationCurve. Subclasses see each sampled value through OnUpdate, and finishing raises
 * both the persistent and the one-shot end events.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseTween : BaseDurational
{    
    public delegate void OnTweenEnd();
    public event OnTweenEnd onTweenEnd;
    public event OnTweenEnd onTweenEndOnce;

    public Easing.EaseInOutType inout;
    public EaseType ease;
    public bool useCurve;
    public AnimationCurve curve;

    [Header("Runtime")]
    public float start;
    public float end;

    public float Update() { return Update(Time.time); }
    public float Update(float time)
    {
        if (!running) { Logging.LogError("Updating a tween that is not tweening"); }

        // Converts the absolute clock into seconds since startTime. For example, startTime 10,
        // length 2 and time 11 gives 1, so easing receives a progress of 0.5.
        time = time - startTime;
        
        // Once elapsed time reaches length, the tween stops itself and fires its end events, so
        // any further call without a restart reaches the not-running log above.
        if (time >= length) 
        {
            running = false; 
            OnUpdate(end, true);
            OnEnd();
            return useCurve ? GetValueFromCurve(1f) : end;
        }

        // A start time in the future, as with a delayed tween, holds the start value until the
        // clock reaches it.
        if (time < 0f) 
        { 
            OnUpdate(start, false);
            return useCurve ? GetValueFromCurve(0f) : start;
        }

        float val = start;

        if(useCurve)
        {
            val = GetValueFromCurve(time / length);
        }
        else
        {
            // An inout value outside these three cases leaves val at start.
            switch(inout)
            {
                case Easing.EaseInOutType.EaseIn : val = Mathf.Lerp(start, end, Easing.EaseIn(time / length, ease)); break;
                case Easing.EaseInOutType.EaseOut : val = Mathf.Lerp(start, end, Easing.EaseOut(time / length, ease)); break;
                case Easing.EaseInOutType.EaseInOut : val = Mathf.Lerp(start, end, Easing.EaseInOut(time / length, ease)); break;
            }
        }
        
        OnUpdate(val, false);
        return val;
    }    

    public void ClearTweenEndEvents() { onTweenEnd = null; onTweenEndOnce = null; }

    protected void Start(float duration, float start, float end, float? startTime)
    {
        running = true;
        this.duration = new Duration(duration, true);
        this.start = start;
        this.end = end;
        // A null startTime means the tween begins now.
        this.startTime = (startTime == null) ? Time.time : (float) startTime;
    }

    protected void Start(Duration duration, float start, float end, float? startTime)
    {
        running = true;
        this.duration = duration;
        this.start = start;
        this.end = end;
        this.startTime = (startTime == null) ? Time.time : (float) startTime;
    }

    protected virtual void OnUpdate(float t, bool clearEvent = false) {}

    protected override void OnEnd() 
    {
        // The once-handlers are copied and cleared first so that a handler which adds a new
        // once-handler keeps it for the next run.
        OnTweenEnd onTweenEndOnce = this.onTweenEndOnce;
        this.onTweenEndOnce = null;
        if(onTweenEnd != null) 
        { 
            onTweenEnd();
        }

        if(onTweenEndOnce != null) 
        { 
            onTweenEndOnce();
        }
    }

    // Private

    private float GetValueFromCurve(float t)
    {
        // The curve output is used as a blend factor, not a value: 0 gives start and 1 gives end.
        return Mathf.Lerp(start, end, curve.Evaluate(t));
    }
}
