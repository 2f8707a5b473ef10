/*
 * Plays a growing, spinning flash effect in three phases. Appear grows two tendrils and a glow
 * while spinning the tendrils, Flash grows the flash sprite, and Disappear shrinks all four and
 * deactivates the object. Awake captures each transform's authored x scale as its maximum, and
 * every tween value from 0 to 1 is multiplied by it. onAppearTweenEnd fires once the tendril
 * growth finishes, and enabling or disabling the object cancels all tweens and zeroes every scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFromAshesFlash : MonoBehaviour
{
	public delegate void OnAppearTweenEnd();

	public Transform _tendril1;
	public Transform _tendril2;
	public Transform _glow;
	public Transform _flash;

	public ManualTween _tendrilGrowTween = new ManualTween(EasingEquations.CubicEaseOut);
	public ManualTween _tendrilSpinTween = new ManualTween(EasingEquations.CubicEaseOut);
	public ManualTween _glowGrowTween = new ManualTween(EasingEquations.CubicEaseOut);
	public ManualTween _flashGrowTween = new ManualTween(EasingEquations.CubicEaseOut);
	public ManualTween _disappearTween = new ManualTween(EasingEquations.CubicEaseOut);

	/// <summary>
	/// Filled in Awake from the authored scales; Unity runs Awake before OnEnable, so Reset already
	/// has these values.
	/// </summary>
	private float _tendril1MaxScale = 0f;
	private float _tendril2MaxScale = 0f;
	private float _glowMaxScale = 0f;
	private float _flashMaxScale = 0f;

	public event OnAppearTweenEnd onAppearTweenEnd;

	public void Appear(float spinDuration, float growDuration)
	{
		gameObject.SetActive(true);
		// Reset runs here even though SetActive may already trigger it through OnEnable, which
		// covers the case where the object was already active.
		Reset();
		_tendrilGrowTween.Start(growDuration);
		_tendrilSpinTween.Start(spinDuration);
		_glowGrowTween.Start(growDuration);
		_flashGrowTween.Cancel();
		_disappearTween.Cancel();
		// Subscribed once per Appear, so the event fires once for each appear.
		_tendrilGrowTween.onTweenEndOnce += delegate
		{
			if (onAppearTweenEnd != null)
			{
				onAppearTweenEnd();
			}
		};
	}

	public void Flash(float flashDuration)
	{
		_flashGrowTween.Start(flashDuration);
	}

	public void Disappear(float disappearDuration)
	{
		// The spin tween is not cancelled, so the tendrils keep turning while they shrink.
		_tendrilGrowTween.Cancel();
		_glowGrowTween.Cancel();
		_flashGrowTween.Cancel();
		_disappearTween.onTweenEndOnce += delegate
		{
			// After shrinking, the tweens are cancelled, the scales zeroed and the object switched
			// off, which also runs OnDisable.
			Reset();
			gameObject.SetActive(false);
		};
		// The disappear value is inverted to give the scale, so the ease shapes the shrink.
		// Whether it reaches 0 depends on the tween.
		_disappearTween.Start(disappearDuration);
	}

	private void Start()
	{
		// Guarded so the effect can start without a GameManager; in that case no cancel handling
		// is wired.
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI += OnCancelUI;
		}
	}

	private void OnDestroy()
	{
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
		}
	}

	private void Reset()
	{
		// Every tween is cancelled before the scales are zeroed, so no running tween overwrites
		// them on the next Update.
		CancelAllTweens();
		SetScale(_tendril1, 0f, _tendril1MaxScale);
		SetScale(_tendril2, 0f, _tendril2MaxScale);
		SetScale(_glow, 0f, _glowMaxScale);
		SetScale(_flash, 0f, _flashMaxScale);
	}

	private void Awake()
	{
		_tendril1MaxScale = _tendril1.localScale.x;
		_tendril2MaxScale = _tendril2.localScale.x;
		_glowMaxScale = _glow.localScale.x;
		_flashMaxScale = _flash.localScale.x;
	}

	private void OnEnable()
	{
		Reset();
	}

	private void OnDisable()
	{
		Reset();
	}

	private Vector2 shakeCoords;
	
	private void Update()
	{
		// A fresh random offset within one unit each frame gives a constant shake.
		shakeCoords = UnityEngine.Random.insideUnitCircle;
		transform.localPosition = shakeCoords;
		if (_tendrilGrowTween.running)
		{
			float growth = _tendrilGrowTween.Update();
			SetScale(_tendril1, growth, _tendril1MaxScale);
			SetScale(_tendril2, growth, _tendril2MaxScale);
		}
		if (_tendrilSpinTween.running)
		{
			float spin = _tendrilSpinTween.Update();
			SetRotation(_tendril1, spin);
			SetRotation(_tendril2, spin, -1);
		}
		if (_glowGrowTween.running)
		{
			SetScale(_glow, _glowGrowTween.Update(), _glowMaxScale);
		}
		if (_flashGrowTween.running)
		{
			SetScale(_flash, _flashGrowTween.Update(), _flashMaxScale);
		}
		if (_disappearTween.running)
		{
			float scale = 1f - _disappearTween.Update();
			SetScale(_tendril1, scale, _tendril1MaxScale);
			SetScale(_tendril2, scale, _tendril2MaxScale);
			SetScale(_glow, scale, _glowMaxScale);
			SetScale(_flash, scale, _flashMaxScale);
		}
	}

	private void SetScale(Transform item, float scale, float maxScale)
	{
		// Sets only the x and y scale, and z keeps its authored value; for example, a value of 0.5
		// with a maximum of 2 gives 1.
		item.localScale = item.localScale.WithXY(scale * maxScale, scale * maxScale);
	}

	private void SetRotation(Transform item, float rotation, int direction = 1)
	{
		// One full tween span is one turn. For example, 0.25 gives 90 degrees, or -90 with
		// direction -1 as used for the second tendril.
		Vector3 eulers = new Vector3(0f, 0f, rotation * direction * 360f);
		item.localRotation = Quaternion.Euler(eulers);
	}

	private void CancelAllTweens()
	{
		_tendrilGrowTween.Cancel();
		_tendrilSpinTween.Cancel();
		_glowGrowTween.Cancel();
		_flashGrowTween.Cancel();
		_disappearTween.Cancel();
	}

	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_tendrilGrowTween);
		GameManager.instance.uiManager.ChangeDuration(_tendrilSpinTween);
		GameManager.instance.uiManager.ChangeDuration(_glowGrowTween);
		GameManager.instance.uiManager.ChangeDuration(_flashGrowTween);
		GameManager.instance.uiManager.ChangeDuration(_disappearTween);
	}
}
