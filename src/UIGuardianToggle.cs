/*
 * Drives a clickable guardian portrait that switches between an active and an inactive state.
 * Active shows full-alpha text, a random speech bubble with a timed talking animation, the
 * decoration and the glow; inactive dims the text and hides those. AnimateShow starts an intro
 * tween that Update uses to fade the text in and bounce the rig. The button only becomes clickable
 * when that tween ends. Reset, which also runs on disable, returns everything to the hidden
 * inactive state, and both clicks and resets raise onToggleGuardian.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class UIGuardianToggle : MonoBehaviour
{
	/// <summary>
	/// Handlers get no arguments and read the active property to learn the new state.
	/// </summary>
	public delegate void ToggleGuardian();
	public UIGuardianRig _guardianRig;
	public bool _activeByDefault;
	public float _initialGuardianY;
	public float _speechBubbleShowTime = 2f;
	public TMP_Text _titleText;
	public TMP_Text _flavourText;
	public string _bioStringId;
	public string _speechBubbleStringId;
	public int _numberOfBios;
	public int _numberOfResponses;
	public UIGuardianDecoration _decoration;
	public GameObject _guardianGlow;
	public AnimationCurve _guardianBounceCurve;
	[Range(0f, 1f)]
	public float _dimmedAlphaValue = 0.6f;
	public ManualTween _startTween;
	public Button _guardianButton;
	private readonly float _fullAlphaValue = 1f;
	public SoundEffectDefinition _setActive;
	public SoundEffectDefinition _setInactive;
	[Header("Internal")]
	private bool _active;
	private int _previousResponse;
	private Coroutine _talkingCoroutine;
	public bool active => _active;
	public event ToggleGuardian onToggleGuardian;
	public void OnClick()
	{
		// The state is flipped before the event is raised, so handlers already see the new value.
		_active = !_active;
		if (this.onToggleGuardian != null)
		{
			this.onToggleGuardian();
		}
		// Cancelling the intro tween stops Update from overwriting the alpha and position that
		// Refresh is about to set.
		if (_startTween.running)
		{
			_startTween.Cancel();
		}
		Refresh(playAudio: true);
	}
	public void Reset()
	{
		_active = false;
		if (_startTween.running)
		{
			_startTween.Cancel();
		}
		if (this.onToggleGuardian != null)
		{
			this.onToggleGuardian();
		}
		// Refresh sets the dimmed alpha first, and the lines below then override it with zero
		// alpha and the starting height, so this order must be kept.
		Refresh(playAudio: false);
		_guardianRig.transform.localPosition = _guardianRig.transform.localPosition.WithY(_initialGuardianY);
		_titleText.SetAlpha(0f);
		_flavourText.SetAlpha(0f);
		// Seeds the value that SetResponseText avoids repeating on the next activation.
		_previousResponse = Random.Range(0, _numberOfResponses);
		_guardianButton.interactable = false;
	}
	public void AnimateShow(float duration)
	{
		_guardianRig.transform.localPosition = _guardianRig.transform.localPosition.WithY(_initialGuardianY);
		_titleText.SetAlpha(0f);
		_flavourText.SetAlpha(0f);
		_guardianRig.PlayInactiveIdleAnimation();
		SetBioText();
		_startTween.Start(duration, 0f, 1f);
	}
	private void Start()
	{
		_active = _activeByDefault;
		Refresh(playAudio: false);
		_guardianRig.transform.localPosition = _guardianRig.transform.localPosition.WithY(_initialGuardianY);
		_titleText.SetAlpha(0f);
		_flavourText.SetAlpha(0f);
		_guardianButton.interactable = false;
		// This is subscribed once, in Start, and re-enables the button at the end of every intro
		// tween.
		_startTween.onTweenEnd += delegate
		{
			_guardianButton.interactable = true;
		};
	}
	private void Update()
	{
		if (_startTween.running)
		{
			float t = _startTween.Update();
			// The text fades only up to the dimmed alpha. For example, t = 0.5 with 0.6 gives 0.3.
			_titleText.SetAlpha(t * _dimmedAlphaValue);
			_flavourText.SetAlpha(t * _dimmedAlphaValue);
			// The height is _initialGuardianY scaled by the bounce curve, so a curve that ends at
			// 0 leaves the rig at y 0, the same height the active state uses.
			_guardianRig.transform.localPosition = _guardianRig.transform.localPosition.WithY(_initialGuardianY * _guardianBounceCurve.Evaluate(t));
		}
	}
	private void OnDisable()
	{
		Reset();
	}
	private void Refresh(bool playAudio)
	{
		if (_active)
		{
			_guardianRig.SetActive();
			// The handle is stored so the inactive branch can stop the talking sequence early.
			_talkingCoroutine = StartCoroutine(PlayAnimation());
			_titleText.SetAlpha(_fullAlphaValue);
			_flavourText.SetAlpha(_fullAlphaValue);
			SetResponseText();
			_decoration.Show();
			_guardianGlow.SetActive(value: true);
			_guardianGlow.transform.localPosition = Vector3.zero;
			_guardianRig.transform.localPosition = _guardianRig.transform.localPosition.WithY(0f);
			if (playAudio)
			{
				GameManager.instance.sfxManager.PlayEffect(_setActive);
			}
		}
		else
		{
			if (_talkingCoroutine != null)
			{
				// Without this, a running coroutine would later switch to the static idle
				// animation and hide the bubble after deactivation.
				StopCoroutine(_talkingCoroutine);
			}
			_guardianRig.SetInactive();
			_titleText.SetAlpha(_dimmedAlphaValue);
			_flavourText.SetAlpha(_dimmedAlphaValue);
			_guardianRig.HideTopSpeechBubble();
			_decoration.Hide();
			_guardianGlow.SetActive(value: false);
			_guardianRig.PlayInactiveIdleAnimation();
			if (playAudio)
			{
				GameManager.instance.sfxManager.PlayEffect(_setInactive);
			}
		}
	}
	private void SetBioText()
	{
		// Random.Range with ints excludes the upper bound, so the suffixes run from 1 to
		// _numberOfBios. With 3 bios these are 1, 2 or 3.
		_flavourText.text = Localizer.Value(_bioStringId + (Random.Range(0, _numberOfBios) + 1));
	}
	private void SetResponseText()
	{
		int number = _previousResponse;
		// The loop rerolls until the number differs from the last one and gives up after 100
		// tries, so a single response cannot loop forever.
		for (int count = 0; number == _previousResponse && count < 100; count++)
		{
			number = Random.Range(0, _numberOfResponses) + 1;
		}
		_previousResponse = number;
		_guardianRig.ShowTopSpeechBubble(Localizer.Value(_speechBubbleStringId + number));
	}
	private IEnumerator PlayAnimation()
	{
		// _active is checked only once, when the coroutine starts.
		if (_active)
		{
			_guardianRig.PlayTalkingAnimation();
			yield return new WaitForSeconds(_speechBubbleShowTime);
			_guardianRig.PlayStaticIdleAnimation();
			_guardianRig.HideTopSpeechBubble();
		}
	}
}
