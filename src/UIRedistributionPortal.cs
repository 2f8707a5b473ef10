/*
 * Drives the portal shown by the redistribution miracle. Callers use Init, then Appear, the pulse
 * methods, ReverseDirection and Disappear. Those methods only start tweens, timers, particles and
 * sounds. Update advances whichever are running each frame and writes their values to the layer,
 * circle and spike scales. While alive, the portal listens to the UI manager's cancel event and
 * passes its tweens and timer to ChangeDuration.
 */
using UnityEngine;
using static BeastModel;

public class UIRedistributionPortal : MonoBehaviour
{
	public ManualTween _appearTween;
	public ManualTween _disappearTween;
	public ManualTween _pulseTween;

	public ManualTween _reverseDirectionCirclesScaleTween;
	public ManualTween _reverseDirectionSpikesScaleTween;

	public Rotate _rotateFront;
	public Rotate _rotateBack;
	public Transform _layerParent;
	public Transform _spikesParent;
	public Transform _circlesParent;

	public ParticleSystem _absorbParticles;
	public ParticleSystem _emitParticles;

	[Header("Internal")]
	public UIManager _uiManager;
	public SfxManager _sfxManager;
	public ManualTimer _midReverseTimer;

	public void Init(UIManager uiManager, SfxManager sfxManager)
	{
		_uiManager = uiManager;
		_sfxManager = sfxManager;
		_uiManager.onCancelUI += OnCancelUI;

		// The layers start at zero XY scale, so nothing shows until a tween writes a scale.
		_layerParent.SetXYScale(0f);

		_absorbParticles.Stop();
		_emitParticles.Stop();
	}

	public void Appear(float duration)
	{
		_appearTween.Start(duration, 0f, 1f);

		_absorbParticles.Play();

		_sfxManager.PlayDefinitionWithName("MiracleBalancePortalOpen");
		_sfxManager.PlayDefinitionWithName("MiracleBalancePortalAbsorb");
	}

	public void PulseForAbsorb(float duration)
	{
		_pulseTween.Start(duration, 0f, 1f);

		_sfxManager.PlayDefinitionWithName("ScoreIncrease");
	}

	public void PulseForEmit(float duration)
	{
		_pulseTween.Start(duration, 0f, 1f);
	}

	public void ReverseDirection(float reverseDuration)
	{
		_sfxManager.StopSoundEffect("MiracleBalancePortalAbsorb");
		_absorbParticles.Stop();

		_reverseDirectionCirclesScaleTween.Start(reverseDuration, 0f, 1f);
		_reverseDirectionSpikesScaleTween.Start(reverseDuration, 0f, 1f);
		// The handler is attached before the timer starts. The rotation flip, emit particles and
		// emit sound happen at half the reverse duration, for example 1 into a 2-unit reverse.
		_midReverseTimer.onTimerEndOnce += () =>
		{
			_rotateFront.multiplier = -1f;
			_rotateBack.multiplier = -1f;
			_emitParticles.Play();

			_sfxManager.PlayDefinitionWithName("MiracleBalancePortalEmit");
		};
		_midReverseTimer.Start(reverseDuration * 0.5f);
	}

	public void Disappear(float duration)
	{
		_sfxManager.StopSoundEffect("MiracleBalancePortalEmit");
		_sfxManager.PlayDefinitionWithName("MiracleBalancePortalClose");

		_disappearTween.Start(duration, 0f, 1f);

		_emitParticles.Stop();
	}

	/// <summary>
	/// Pulse, appear and disappear all write the same _layerParent scale. When more than one runs
	/// in a frame, the later one in this order wins, so disappear overrides appear, and appear
	/// overrides pulse.
	/// </summary>
	private void Update()
	{
		if (_pulseTween.running)
		{
			float pulseTweenValue = _pulseTween.Update();
			_layerParent.SetXYScale(pulseTweenValue);
		}

		if (_appearTween.running)
		{
			float appearTweenValue = _appearTween.Update();
			_layerParent.SetXYScale(appearTweenValue);
		}

		if (_disappearTween.running)
		{
			float disappearTweenValue = _disappearTween.Update();
			_layerParent.SetXYScale(disappearTweenValue);
		}

		if (_reverseDirectionCirclesScaleTween.running)
		{
			float reverseTweenValueCircles = _reverseDirectionCirclesScaleTween.Update();
			_circlesParent.SetXYScale(reverseTweenValueCircles);
		}

		if (_reverseDirectionSpikesScaleTween.running)
		{
			float reverseTweenValueSpikes = _reverseDirectionSpikesScaleTween.Update();
			_spikesParent.SetXYScale(reverseTweenValueSpikes);
		}

		if (_midReverseTimer.running)
		{
			_midReverseTimer.Update();
		}
	}

	/// <summary>
	/// Uses _uiManager, which is only set by Init.
	/// </summary>
	void OnDestroy()
	{
		_uiManager.onCancelUI -= OnCancelUI;
	}

	/// <summary>
	/// On UI cancel, each tween and the mid-reverse timer are handed to the UI manager to change
	/// their durations.
	/// </summary>
	void OnCancelUI()
	{
		_uiManager.ChangeDuration(_appearTween);
		_uiManager.ChangeDuration(_disappearTween);
		_uiManager.ChangeDuration(_pulseTween);
		_uiManager.ChangeDuration(_midReverseTimer);

		_uiManager.ChangeDuration(_reverseDirectionCirclesScaleTween);
		_uiManager.ChangeDuration(_reverseDirectionSpikesScaleTween);
		_uiManager.ChangeDuration(_midReverseTimer);
	}
}
