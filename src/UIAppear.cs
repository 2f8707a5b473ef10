/*
 * Pops an object in. ShowWithDelay collapses its scale to zero and waits delay seconds on a timer,
 * then tweens the uniform scale from 0 to 1 over duration.
 */
using UnityEngine;

public class UIAppear : MonoBehaviour
{
    public ManualTimer  timer;
    public float        delay;
    public ManualTween  tween;
    public float        duration;

    public void ShowWithDelay ()
    {
        transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
        timer.Start (delay);
        timer.onTimerEndOnce += () => 
        {
            tween.Start (duration, 0.0f, 1.0f);
        };
    }

    private void Update ()
    {
        if (timer.running)
        {
            // The tween starts only from the timer's end callback, so the timer must be stepped
            // here first.
            timer.Update();
        }
        if (tween.running)
        {
            var value = tween.Update();
            transform.localScale = new Vector3 (value, value, value);
        }
    }
}
