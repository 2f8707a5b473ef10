/*
 * Drives one dust particle in a loop: it flies from the center toward a random destination while
 * fading, resets, waits a short random delay, and flies again. StartTween wires this loop through
 * _dustParticleTween and _dustParticleDelayTimer. FadeOut cancels both to stop the loop and fades
 * the particle out. Update advances all three timers each frame.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class UIFightFightFightSlash : MonoBehaviour
{
	public SVGImage _dustRenderer;
	public ManualTween _dustParticleTween = new ManualTween(EasingEquations.CubicEaseOut);
	public ManualTimer _dustParticleDelayTimer = new ManualTimer();
	public ManualTween _dustFadeTween = new ManualTween(EasingEquations.CubicEaseOut);
	public Vector2 _destination;
	public List<SVGAsset> _particleAssets;
	public SVGAsset _spikesAsset;
	public SVGAsset _cloudParticleAsset;

	public void StartTween(UIManager uiManager)
	{
		// The handlers are added with +=, not as one-time handlers, so they stay across loops and
		// each extra StartTween call adds another pair.
		_dustParticleTween.onTweenEnd += delegate
		{
			ResetParticle();
			// The delay is 0 to 0.25 before UI scaling, and each flight lasts 0.1 to 0.5.
			_dustParticleDelayTimer.Start(uiManager.T(UnityEngine.Random.Range(0f, 0.25f)));
		};
		_dustParticleDelayTimer.onTimerEnd += delegate
		{
			_dustParticleTween.Start(uiManager.T(UnityEngine.Random.Range(0.1f, 0.5f)));
		};
		_dustParticleTween.Start(uiManager.T(UnityEngine.Random.Range(0.1f, 0.5f)));
	}

	public void FadeOut(float duration)
	{
		// The loop tween and the delay are stopped first, so the loop does not restart during the
		// fade.
		_dustParticleTween.Cancel();
		_dustParticleDelayTimer.Cancel();
		_dustFadeTween.Start(duration);
		_dustFadeTween.onTweenEndOnce += delegate
		{
			ResetParticle();
		};
	}

	public void ResetParticle()
	{
		_dustParticleTween.Cancel();
		// The destination lies within 50 units of the center; the cloud sprite pushes it up to 75
		// below.
		_destination = UnityEngine.Random.insideUnitCircle * 50f;
		_dustRenderer.SetAlpha(0f);
		_dustRenderer.vectorGraphics = _particleAssets.PickRandom();
		_dustRenderer.transform.localPosition = Vector3.zero;
		_dustRenderer.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(UnityEngine.Random.value * 180f / 3.14f));
		// Other sprites get a scale from 0.4 to 1; the cloud sprite is overridden to a smaller 0.1
		// to 0.25.
		_dustRenderer.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.4f, 1f);
		if (_dustRenderer.vectorGraphics == _cloudParticleAsset)
		{
			_dustRenderer.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.1f, 0.25f);
			_destination *= 1.5f;
		}
	}

	private void Start()
	{
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
	}

	private void Update()
	{
		if (_dustParticleTween.running)
		{
			float t = _dustParticleTween.Update();
			// Moves this whole object, while ResetParticle zeroes only the renderer's own
			// position.
			base.transform.localPosition = Vector3.Lerp(Vector3.zero, _destination, t);
			_dustRenderer.SetAlpha(1f - t);
		}
		if (_dustFadeTween.running)
		{
			float t = _dustFadeTween.Update();
			// Spike sprites stay in place during the fade. Other sprites drift toward 1.5 times
			// their destination, lerping from their current position each frame.
			if (_dustRenderer.vectorGraphics != _spikesAsset)
			{
				base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, _destination * 1.5f, t);
			}
			_dustRenderer.SetAlpha(1f - t);
		}
		if (_dustParticleDelayTimer.running)
		{
			_dustParticleDelayTimer.Update();
		}
	}

	private void OnDestroy()
	{
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
		}
	}

	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_dustParticleTween);
		GameManager.instance.uiManager.ChangeDuration(_dustFadeTween);
		GameManager.instance.uiManager.ChangeDuration(_dustParticleDelayTimer);
	}
}
