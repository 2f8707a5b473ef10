/*
 * Controls one pip with three states. Live shows the foreground and hides the glow. Die swaps to
 * the glow and fades it in over 0.4 seconds. The tween's end hides the pip, marks it Dead and
 * raises onPipFinished.
 */
using SVGImporter;
using UnityEngine;

public class UIAlbericksFuryPip : MonoBehaviour
{
	public delegate void OnPipFinished();
	
	
	enum State
	{
		Alive,
		Dying,
		Dead,
	}
	public SVGRenderer  _foreground;
	public SVGRenderer  _glow;
	
	public ManualTween  _dyingTween;
	
	[Header("Internal")]
	private State _state;

	public event OnPipFinished onPipFinished;

	public void SetAlpha(float alpha)
	{
		_foreground.SetAlpha(alpha);
	}

	public void Live()
	{
		gameObject.SetActive(true);
		_dyingTween.Cancel(doEvents: false);
		_state = State.Alive;
		_foreground.gameObject.SetActive(true);
		_glow.gameObject.SetActive(false);
	}

	public void Die()
	{
		_state = State.Dying;
		_dyingTween.Start(0.4f, 0.0f, 1.0f);
		// A new handler is added on every Die call. When it runs, the pip deactivates itself,
		// becomes Dead and notifies its listener.
		_dyingTween.onTweenEndOnce += () =>
		{
			gameObject.SetActive(false);
			_state = State.Dead;
			if (onPipFinished != null) 
			{
				onPipFinished ();
			}
		};
		_foreground.gameObject.SetActive(false);
		_glow.gameObject.SetActive(true);
	}

	public bool IsAlive()
	{
		return _state == State.Alive;
	}

	public bool IsDead()
	{
		return _state == State.Dead;
	}
	
	// ------------------------------------------------ PRIVATE ------------------------------------------------
	void Start ()
	{
		_foreground.gameObject.SetActive(true);
		_glow.gameObject.SetActive(false);
	}

	void Update()
	{
		if (_dyingTween.running)
		{
			var value = _dyingTween.Update();
			// The glow alpha follows the dying tween from 0 to 1.
			_glow.SetAlpha(value);
		}
	}
}
