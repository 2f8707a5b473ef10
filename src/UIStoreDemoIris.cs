/*
 * A serializable helper that scales a transform uniformly between 0 and 1 using two ManualTweens.
 * Its owner must call Update every frame, and tweenIn takes priority over tweenOut. TweenIn
 * activates the object and grows it to 1. TweenOut shrinks it to 0, then deactivates it, snaps the
 * scale to 0 and calls the callback. Starting either one first cancels both tweens and clears
 * their end events.
 */
using System;
using UnityEngine;

[Serializable]
public class UIStoreDemoIris
{
	public bool IsVisible
	{
		// Visible means any scale component is nonzero.
		get { return transform.localScale.sqrMagnitude > 0f; }
	}

	public bool IsTweening
	{
		get { return tweenIn.running || tweenOut.running; }
	}

	public void Update()
	{
		var time = Time.time;
		if (tweenIn.running)
		{
			SetScale(tweenIn.Update(time));
		}
		else if (tweenOut.running)
		{
			SetScale(tweenOut.Update(time));
		}
	}

	public void TweenIn(Action onEnd = null)
	{
		var t = tweenIn;
		CancelTweens();
		// At full scale nothing starts, so onEnd is not called.
		if (transform.localScale.x >= 1f)
		{
			return;
		}
			

		t.running = true;
		t.startTime = Time.time;
		// The tween starts from the x component only, which assumes uniform scale.
		t.start = transform.localScale.x;
		t.end = 1f;
		t.onTweenEndOnce += () =>
		{
			if (onEnd != null)
			{
				onEnd();
			}
        };
		// The object is activated right away, so the growth can be seen.
		transform.gameObject.SetActive(true);
	}

	public void TweenOut(Action onEnd = null)
	{
		var t = tweenOut;
		CancelTweens();
		// Already at zero: no tween, no deactivation, and onEnd is not called.
		if (transform.localScale.sqrMagnitude <= 0f)
		{
			return;
		}
		t.running = true;
		t.startTime = Time.time;
		t.start = transform.localScale.x;
		t.end = 0f;
		t.onTweenEndOnce += () =>
		{				
			// Deactivating and snapping to exactly 0 runs only when the tween finishes.
			transform.gameObject.SetActive(false);
			SetScale(0f);
			if (onEnd != null)
			{
				onEnd();
			}
        };
    }

	public void CancelTweens()
	{
		// End events are cleared, so a cancelled tween's callback never fires later.
		tweenIn.Cancel(false);
		tweenIn.ClearTweenEndEvents();
		tweenOut.Cancel(false);
		tweenOut.ClearTweenEndEvents();
	}

	public void SetScale(float scale)
	{
		// Out-of-range values are clamped, so 1.2 becomes 1 and -0.3 becomes 0.
		scale = Mathf.Clamp(scale, 0f, 1f);
		Vector3 newScale = Vector3.one * scale;
        transform.localScale = newScale;
	}
        
	public Transform transform;        
	public ManualTween tweenIn;
	public ManualTween tweenOut;        
}
