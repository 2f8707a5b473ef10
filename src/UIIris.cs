/*
 * Scales bg evenly in x and y from 1 toward endScale while the tween runs, and hands the caller's
 * callback to the tween's end event.
 */
using UnityEngine;

public class UIIris : MonoBehaviour
{
	public Transform bg;
	public ManualTween tween;
	public float endScale;

	private void Start()
	{
		Reset();
	}

	private void Update()
	{
		if (tween.running)
		{
			float scale = tween.Update();
			bg.localScale = new Vector3(scale, scale, 1f);
		}
	}

	[ContextMenu("Reset")]
	public void Reset()
	{
		tween.Cancel(false);
		bg.localScale = Vector3.one;
	}

	[ContextMenu("Transition")]
	public void Transition(float duration, BaseTween.OnTweenEnd onDoneTransitioning)
	{
		tween.onTweenEndOnce += onDoneTransitioning;
		tween.Start(duration, 1f, endScale, null);
	}
}
