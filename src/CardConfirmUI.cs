/*
 * Runs a card-confirm effect as a small state machine with three states: Waiting, Expanding and
 * Outward. Public calls either switch state (ShowButton, HideButton, the outward starters) or
 * start and reverse the expand tween. Each frame, Update advances the tweens that belong to the
 * current state. It passes their 0–1 progress to SetExpandPos or SetOutwardPos, which map it
 * through inspector curves onto the alpha and scale of SVG renderers, text and screenshake. The
 * button, dots and text appear tweens run on their own in any state. CancelExpand reads
 * _expandTween, which only exists after entering Expanding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
using SVGImporter;

public class CardConfirmUI : MonoBehaviour
{
    public List<SVGRenderer> _innerRings;
    public List<SVGRenderer> _outerRings;
    public SVGRenderer _godRays;
    public SVGRenderer _flash;
    public SVGRenderer _fullscreenFlash;

    [Space]
    public TMPro.TMP_Text _titleText;
    public TMPro.TMP_Text _descriptionText;
    public TMPro.TMP_Text _bannerText;

    [Space]
    public GameObject _confirmButton;
    public SVGImage _buttonImage;
    public PulseScale _confirmButtonPulseScale;
    public ParticleSystem _bigSpots;
    public ParticleSystem _smallSpots;

    public ParticleSystem _outwardBigSpots;
    public ParticleSystem _outwardSmallSpots;

    public Screenshake _screenshake;
    public SVGAsset _inactiveButtonImage;
    public SVGAsset _activeButtonImage;

    public AnimationCurve _dotsFadeAnimationCurve;
    public AnimationCurve _dotsScaleAnimationCurve;
    public AnimationCurve _godRaysFadeAnimationCurve;
    public AnimationCurve _ringScaleAnimationCurve;
    public AnimationCurve _ringExpansionAnimationCurve;
    public AnimationCurve _flashInwardAnimationCurve;
    public AnimationCurve _fullscreenFlashInwardAnimationCurve;
    public AnimationCurve _screenShakeAnimationCurve;
    public AnimationCurve _flashOutwardAnimationCurve;
    public AnimationCurve _fullscreenFlashOutwardAnimationCurve;
    public AnimationCurve _bannerTextOutwardFadeAnimationCurve;
    public AnimationCurve _bannerTextOutwardExpandAnimationCurve;

    public ManualTween _confirmButtonAppearTween;
    public ManualTween _confirmButtonDotsAppearTween;
    public ManualTween _textFadeTween;
    public ManualTween _textScaleTween;

    /// <summary>
    /// Divides the current expand progress to get the rewind duration, so a tween at 0.6 with
    /// multiplier 2 rewinds in 0.3 seconds.
    /// </summary>
    public float _reverseSpeedMultiplier;
    /// <summary>
    /// At 0 each outer ring expands in its own equal slice of the expansion curve; at 1 every ring
    /// uses the whole range at once.
    /// </summary>
    public float _ringOverlapFactor;
    /// <summary>
    /// Added on top of _minRingScale rather than used as an upper bound, so min 0.5 and max 2 give
    /// a final ring scale of 2.5.
    /// </summary>
    public float _maxRingScale;
    public float _minRingScale;
    public float _maxScreenshakeMagnitude;
    public float _endBannerScale;

    public float _flashOutwardDuration;
    public float _bannerTextOutwardDuration;

    /// <summary>
    /// Null in Waiting and Outward; the state setters create or clear these three tweens, so they
    /// must run before the tweens are used.
    /// </summary>
    private ManualTween _expandTween;
    private ManualTween _flashOutwardTween;
    private ManualTween _bannerTextOutwardTween;

    private CardConfirmUIState _state;

    public void ShowButton()
    {
        // Skipping re-entry keeps repeated ShowButton calls from restarting the appear tweens and
        // hiding the outer rings again.
        if (_state != CardConfirmUIState.Expanding)
        {
            SetExpandingState();
        }
    }

    public void HideButton()
    {
        SetWaitingState();
    }

    public void StartExpand(float duration)
    {
        // Stopping first keeps a repeated StartExpand from layering a second copy of the sound.
        GameManager.instance.sfxManager.StopSoundEffect("CardConfirm", 0.0f);
        GameManager.instance.sfxManager.PlayDefinitionWithName("CardConfirm", 1f);

        // A new tween always restarts progress from 0, even if a cancelled expand was still
        // rewinding.
        _expandTween = new ManualTween();
        _expandTween.Start(duration, 0.0f, 1.0f);
        _buttonImage.vectorGraphics = _activeButtonImage;

        _bigSpots.Play();
        _smallSpots.Play();
    }

    public void CancelExpand()
    {
        GameManager.instance.sfxManager.StopSoundEffect("CardConfirm", -1f);

        // The current progress becomes the start of the reversed tween, so the effect rewinds from
        // where it stopped instead of jumping.
        float value = _expandTween.Update();

        // The rewind takes less time the less progress was made, so shallow presses snap back
        // quickly.
        float duration = value / _reverseSpeedMultiplier;
        _expandTween.Start(duration, value, 0.0f);
        _buttonImage.vectorGraphics = _inactiveButtonImage;

        _bigSpots.Clear();
        _bigSpots.Stop();
        _smallSpots.Clear();
        _smallSpots.Stop();
    }

    public void StartFlashOutward()
    {
        Debug.Log("StartFlashOutward " + Time.time);
        if (_state != CardConfirmUIState.Outward)
        {
            SetOutwardState();
        }
        // Entering Outward creates fresh tweens; if already Outward, only the flash restarts and
        // the banner tween keeps running.
        _flashOutwardTween.Start(_flashOutwardDuration, 0.0f, 1.0f);
    }

    public void StartBannerOutward()
    {
        if (_state != CardConfirmUIState.Outward)
        {
            SetOutwardState();
        }
        _bannerTextOutwardTween.Start(_bannerTextOutwardDuration, 0.0f, 1.0f);
    }

    void OnEnable()
    {
        _buttonImage.vectorGraphics = _inactiveButtonImage;
        SetWaitingState();
    }


    private void Update()
    {
        switch (_state)
        {
            case CardConfirmUIState.Waiting:
                //DoNothing
                break;

            case CardConfirmUIState.Expanding:
                // Before StartExpand the new tween is not running, so the visuals stay at the rest
                // pose set by SetExpandingState.
                if (_expandTween.tweening)
                {
                    float value = _expandTween.Update();
                    SetExpandPos(value);
                }
                break;

            case CardConfirmUIState.Outward:
                if (_flashOutwardTween.tweening || _bannerTextOutwardTween.tweening)
                {
                    // A flash tween that is not running is treated as at its end (1), a banner
                    // tween that is not running as not started (0).
                    float flashValue = _flashOutwardTween.tweening ? _flashOutwardTween.Update() : 1.0f;
                    float bannerValue = _bannerTextOutwardTween.tweening ? _bannerTextOutwardTween.Update() : 0.0f;
                    SetOutwardPos(flashValue, bannerValue);

                    // Fires on the frame the last outward tween ends; after that the outer
                    // condition is false, so it is not repeated unless a tween restarts.
                    if (!_flashOutwardTween.tweening && !_bannerTextOutwardTween.tweening)
                    {
                        GameManager.instance.uiManager.uiWorld.cardUI.DoneOutward();
                    }
                }
                break;

            default:
                // Reached only if _state holds a value outside the enum.
                throw new ArgumentException();
        }
        //This tween is still active during outward
        if (_confirmButtonAppearTween.tweening)
        {
            float value = _confirmButtonAppearTween.Update();
            // The button ends at scale 2, not 1.
            _confirmButton.transform.SetScale(value * 2);
        }

        if (_confirmButtonDotsAppearTween.tweening)
        {
            float value = _confirmButtonDotsAppearTween.Update();

            foreach (SVGRenderer renderer in _innerRings)
            {
                // Only alpha is driven here; once the expand tween runs, SetExpandPos also writes
                // these alphas.
                renderer.SetAlpha(value);
            }
        }

        if (_textFadeTween.tweening)
        {
            float value = _textFadeTween.Update();
            _titleText.SetAlpha(value);
            _descriptionText.SetAlpha(value);
        }

        if (_textScaleTween.tweening)
        {
            float value = _textScaleTween.Update();
            _titleText.transform.SetScale(value);
            _descriptionText.transform.SetScale(value);
        }
    }

    private void SetExpandPos(float value)
    {
        // Pulsing only at rest keeps it from fighting the scale driven by the expand curves.
        _confirmButtonPulseScale.enabled = (value == 0.0f);

        //dots
        for (int i = 0; i < _innerRings.Count; i++)
        {
            SVGRenderer renderer = _innerRings[i];
            renderer.SetAlpha(_dotsFadeAnimationCurve.Evaluate(value));

            float scale = _dotsScaleAnimationCurve.Evaluate(value);
            // Pushes each ring's deviation from 1 further by index: a curve value of 1.5 gives 2.0
            // for ring 0 and 2.4 for ring 2.
            scale += (scale - 1.0f) * (1.0f + i * 0.4f);
            renderer.transform.SetScale(scale);
        }

        //screen shake
        float magnitude = _maxScreenshakeMagnitude * _screenShakeAnimationCurve.Evaluate(value);
        _screenshake.magnitude = magnitude;

        //rays
        _godRays.SetAlpha(_godRaysFadeAnimationCurve.Evaluate(value));

        //rings
        float expandValue = _ringExpansionAnimationCurve.Evaluate(value);
        for (int i = 0; i < _outerRings.Count; i++)
        {
            // Each ring gets a window of the expansion: with 4 rings and overlap 0, ring 1 spans
            // 0.25 to 0.5. With overlap 0.5 that window widens to 0.125 to 0.75.
            float start = Mathf.Lerp((float)i / _outerRings.Count, 0.0f, _ringOverlapFactor);
            float end = Mathf.Lerp((float)(i + 1) / _outerRings.Count, 1.0f, _ringOverlapFactor);

            // Progress within the window is clamped, so a ring holds its start pose before the
            // window and its end pose after it.
            float ringValue = Mathf.Clamp01((expandValue - start) / (end - start));

            float scale = _minRingScale + _ringScaleAnimationCurve.Evaluate(ringValue) * _maxRingScale;
            _outerRings[i].transform.SetScale(scale);
        }

        //flash
        _flash.SetAlpha(_flashInwardAnimationCurve.Evaluate(value));
        _fullscreenFlash.SetAlpha(_fullscreenFlashInwardAnimationCurve.Evaluate(value));
    }

    private void SetOutwardPos(float flashValue, float bannerValue)
    {
        //flash
        _flash.SetAlpha(_flashOutwardAnimationCurve.Evaluate(flashValue));
        _fullscreenFlash.SetAlpha(_fullscreenFlashOutwardAnimationCurve.Evaluate(flashValue));

        //banner
        _bannerText.SetAlpha(_bannerTextOutwardFadeAnimationCurve.Evaluate(bannerValue));
        // Scale starts at _endBannerScale when the curve reads 0 and settles at 1 when it reads 1,
        // so the banner shrinks or grows into place.
        float bannerScale = Mathf.Lerp(1f, _endBannerScale, 1.0f - _bannerTextOutwardExpandAnimationCurve.Evaluate(bannerValue));
        _bannerText.transform.SetScale(bannerScale);
    }


    private void SetWaitingState()
    {
        _confirmButton.SetActive(false);
        _confirmButtonPulseScale.enabled = false;
        foreach (SVGRenderer renderer in _innerRings)
        {
            renderer.gameObject.SetActive(false);
        }

        foreach (SVGRenderer renderer in _outerRings)
        {
            renderer.gameObject.SetActive(false);
        }

        // Reset is only needed if shake was running; it is then disabled so no magnitude lingers.
        if (_screenshake.enabled)
        {
            _screenshake.Reset();
        }
        _screenshake.enabled = false;
        _godRays.gameObject.SetActive(false);
        _flash.gameObject.SetActive(false);
        _fullscreenFlash.gameObject.SetActive(false);

        // Restores full-size, opaque text that SetOutwardState faded out.
        _titleText.SetAlpha(1.0f);
        _descriptionText.SetAlpha(1.0f);
        _titleText.transform.SetScale(1f);
        _descriptionText.transform.SetScale(1f);

        _outwardBigSpots.Stop();
        _outwardBigSpots.Clear();
        _outwardSmallSpots.Stop();
        _outwardSmallSpots.Clear();
        _bannerText.gameObject.SetActive(false);

        _state = CardConfirmUIState.Waiting;

        // Puts every renderer back in its rest pose while hidden, so the next Expanding entry
        // starts clean.
        SetExpandPos(0.0f);
        _expandTween = null;
        _flashOutwardTween = null;
        _bannerTextOutwardTween = null;
    }

    private void SetExpandingState()
    {
        // Running appear tweens are cancelled before restarting from 0.
        if (_confirmButtonDotsAppearTween.tweening)
        {
            _confirmButtonDotsAppearTween.Cancel(false);
        }
        if (_confirmButtonAppearTween.tweening)
        {
            _confirmButtonAppearTween.Cancel(false);
        }

        _confirmButtonAppearTween.Start(0.4f, 0.0f, 1.0f);
        _confirmButtonDotsAppearTween.Start(0.4f, 0.0f, 1.0f);

        // Outer rings are shown only once the button has finished appearing. A handler is
        // subscribed on each entry into Expanding.
        _confirmButtonAppearTween.onTweenEndOnce += () =>
        {
            foreach (SVGRenderer renderer in _outerRings)
            {
                renderer.gameObject.SetActive(true);
            }
        };

        _textFadeTween.Start(0.7f, 0.0f, 1.0f);
        _textScaleTween.Start(0.7f, 0.0f, 1.0f);

        _confirmButton.SetActive(true);
        _confirmButtonPulseScale.enabled = true;
        foreach (SVGRenderer renderer in _innerRings)
        {
            renderer.gameObject.SetActive(true);
            // Dots start invisible so the dots appear tween fades them in.
            renderer.SetAlpha(0f);
        }

        foreach (SVGRenderer renderer in _outerRings)
        {
            renderer.gameObject.SetActive(false);
        }

        _screenshake.enabled = true;
        _godRays.gameObject.SetActive(true);
        _flash.gameObject.SetActive(false);
        _fullscreenFlash.gameObject.SetActive(true);

        _outwardBigSpots.Stop();
        _outwardBigSpots.Clear();
        _outwardSmallSpots.Stop();
        _outwardSmallSpots.Clear();
        _bannerText.gameObject.SetActive(false);

        _state = CardConfirmUIState.Expanding;

        SetExpandPos(0.0f);
        // Left unstarted, so nothing moves until StartExpand starts it.
        _expandTween = new ManualTween();
        _flashOutwardTween = null;
        _bannerTextOutwardTween = null;

    }

    private void SetOutwardState()
    {
        _confirmButton.SetActive(false);
        _confirmButtonPulseScale.enabled = false;
        foreach (SVGRenderer renderer in _innerRings)
        {
            renderer.gameObject.SetActive(false);
        }

        foreach (SVGRenderer renderer in _outerRings)
        {
            renderer.gameObject.SetActive(false);
        }

        if (_screenshake.enabled)
        {
            _screenshake.Reset();
        }
        _screenshake.enabled = false;
        _godRays.gameObject.SetActive(false);
        _flash.gameObject.SetActive(false);
        // The fullscreen flash stays active because SetOutwardPos fades it during the outward
        // phase.
        _fullscreenFlash.gameObject.SetActive(true);

        // Inward spots are cleared and outward spots started, so the two particle sets never play
        // together.
        _bigSpots.Clear();
        _bigSpots.Stop();
        _smallSpots.Clear();
        _smallSpots.Stop();
        _outwardBigSpots.Play();
        _outwardSmallSpots.Play();
        _bannerText.gameObject.SetActive(true);

        // Title and description are hidden while the banner takes over.
        _titleText.SetAlpha(0f);
        _descriptionText.SetAlpha(0f);

        _state = CardConfirmUIState.Outward;

        // Applies the starting pose of both outward curves before the first Update.
        SetOutwardPos(0.0f, 0.0f);
        _expandTween = null;
        _flashOutwardTween = new ManualTween();
        _bannerTextOutwardTween = new ManualTween();
    }

    /// <summary>
    /// Waiting shows nothing, Expanding shows the button and the hold effect, and Outward plays the
    /// flash and banner after confirming.
    /// </summary>
    private enum CardConfirmUIState
    {
        Waiting,
        Expanding,
        Outward
    };
}
