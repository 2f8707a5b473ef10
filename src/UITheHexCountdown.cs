/*
 * Shows a hex countdown as a ring of shields: shield i stays visible while i is below the count,
 * and a highlight walks around the visible segments. It also plays scripted build-up, detonation
 * and fade-out sequences. UpdateCountdown keeps shields and their paired particle systems in step
 * with _displayCountdown, animating shields away when given a duration. Every timed effect is an
 * AutoTween or AutoTimer added to _durationals and removed by its own end callback, so OnCancelUI
 * can pass each live one to uiManager.ChangeDuration. Reset returns all visuals to their start
 * state and hides the object, and Show turns it back on.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITheHexCountdown : MonoBehaviour
{
    public Rotate _rotate;
    public Orbit _orbit;
    public GameObject _exposed;
    public GameObject _whiteOverlay;
    public GameObject _darkOverlay;
    public GameObject _spiral;
    public List<GameObject> _glows;
    public List<GameObject> _shields;
    public List<GameObject> _highlights;
    public List<GameObject> _shockwaves;
    public List<ParticleSystem> _particleSystems;  // Must be in same order as _shields.
    
    public AnimationCurve _glowFadeCurve;
    public AnimationCurve _shieldFadeCurve;
    public AnimationCurve _shieldFallAwayCurve;
    public AnimationCurve _whiteOverlayFadeCurve;
    public AnimationCurve _spiralFadeCurve;
    public AnimationCurve _screenshakeCurve;
    public AnimationCurve _shockwaveFadeCurve;
    public AnimationCurve _shockwaveScaleCurve;
    public AnimationCurve _shockwaveMoveCurve;
    public AnimationCurve _fadeOutCurve;
    public AnimationCurve _sfxAppearCurve;
    public AnimationCurve _sfxDisappearCurve;

    public Vector3 _shieldFallAwayPositionOffset;
    public Vector3 _shockwaveEndPositionOffset;
    public Vector3 _shockwaveEndScale;
    public float _highlightDuration;

    [Header("Internal")]
    public bool _enabled;
    public bool _ticking;
    public float _highlightActiveTime;
    public int _highlightIndex;

    private int _displayCountdown;
    public string _backgroundSfxName = "HexGrowPower";
    /// <summary>
    /// Holds every tween and timer started here that has not yet ended; each end callback removes
    /// its own entry.
    /// </summary>
    private List<BaseDurational> _durationals = new List<BaseDurational>();

    public int displayCountdown
    {
        get
        {
            return _displayCountdown;
        }
    }

    /// <summary>
    /// Shields are turned back on and glows, highlights and shockwaves off. Hide then stops and
    /// clears all particles, and _enabled is cleared so ShowIfEnabled does nothing until Show is
    /// called again.
    /// </summary>
    public void Reset()
    {
        _displayCountdown = 0;
        _rotate.multiplier = 1f;
        _orbit.multiplier = 1f;
        _exposed.SetActive(true);
        _whiteOverlay.SetActive(false);
        _darkOverlay.SetActive(false);
        _spiral.SetActive(false);
        foreach (var glow in _glows)
        {
            glow.SetActive(false);
        }
        foreach (var shield in _shields)
        {
            shield.SetActive(true);
        }
        foreach (var highlight in _highlights)
        {
            highlight.SetActive(false);
        }
        foreach (var shockwave in _shockwaves)
        {
            shockwave.SetActive(false);
        }
        Hide();
        if (_durationals != null)
        {
            _durationals.Clear();
        }
        _enabled = false;
    }

    public void ShowIfEnabled()
    {
        if (_enabled)
        {
            Show();
        }
    }

    /// <summary>
    /// Shields are synced with no duration here, so they snap to the current count without the
    /// fall-away animation.
    /// </summary>
    public void Show()
    {
        _enabled = true;
        gameObject.SetActive(true);
        SetTicking(true);
        UpdateCountdown();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        SetTicking(false);
        foreach (var ps in _particleSystems)
        {
            ClearParticleSystem(ps);
        }
    }

    /// <summary>
    /// Turning ticking on starts the highlight at the highest visible segment, clamped to the list.
    /// With count 3 and six highlights it starts at index 2; with count 10 at index 5. A count of 0
    /// lights nothing.
    /// </summary>
    public void SetTicking(bool state)
    {
        _ticking = state;
        if (_ticking)
        {
            if (_displayCountdown > 0)
            {
                _highlightActiveTime = 0;
                _highlightIndex = Mathf.Min(Mathf.Max(_displayCountdown - 1, 0), _highlights.Count - 1);
                _highlights[_highlightIndex].SetActive(true);
            }
        }
        else
        {
            foreach (var highlight in _highlights)
            {
                highlight.SetActive(false);
            }
        }
    }

    public void SetCountdown(int countdown)
    {
        // Negative counts are clamped, so decrementing at 0 stays at 0.
        _displayCountdown = Mathf.Max(countdown, 0);
    }

    /// <summary>
    /// With duration 0 the removed shield vanishes at once and no struggle sound plays; otherwise
    /// it falls away over the duration.
    /// </summary>
    public void DecrementCountdown(SfxManager sfxManager, float duration)
    {
        SetCountdown(_displayCountdown - 1);
        UpdateCountdown(duration);
        if (duration > 0)
        {
            sfxManager.PlayDefinitionWithName("HexStruggle");
        }
    }

    /// <summary>
    /// The background sound starts at gain 0 and is raised along _sfxAppearCurve, while rotation
    /// and orbit slow linearly to a stop. When the tween ends the screenshake is reset and switched
    /// off.
    /// </summary>
    public void BuildUpDetonation(SfxManager sfxManager, Screenshake screenshake, float duration)
    {
        screenshake.magnitude = 0f;
        screenshake.enabled = true;
        _whiteOverlay.SetActive(true);
        _spiral.SetActive(true);

        var whiteOverlayImage = _whiteOverlay.GetComponent<SVGImporter.SVGImage>();
        var spiralImage = _spiral.GetComponentInChildren<SVGImporter.SVGImage>();
        whiteOverlayImage.SetAlpha(0f);
        spiralImage.SetAlpha(0f);

        sfxManager.PlayDefinitionWithName(_backgroundSfxName, 0f);

        var tween = new AutoTween(this, duration);
        _durationals.Add(tween);
        tween.onTweenUpdate += t =>
        {
            whiteOverlayImage.SetAlpha(Mathf.Lerp(0f, 1f, _whiteOverlayFadeCurve.Evaluate(t)));
            spiralImage.SetAlpha(Mathf.Lerp(0f, 1f, _spiralFadeCurve.Evaluate(t)));
            screenshake.magnitude = _screenshakeCurve.Evaluate(t);
            _rotate.multiplier = Mathf.Lerp(1f, 0f, t);
            _orbit.multiplier = Mathf.Lerp(1f, 0f, t);
            sfxManager.SetPlayingSoundGain(_backgroundSfxName, Mathf.Lerp(0f, 1f, _sfxAppearCurve.Evaluate(t)));
        };
        tween.onTweenEnd += () =>
        {
            _durationals.Remove(tween);
            screenshake.Reset();
            screenshake.enabled = false;
        };

        foreach (var glow in _glows)
        {
            // Every glow is faded in over the same duration as the overlay build-up.
            FadeInGlow(glow, duration);
        }
    }

    /// <summary>
    /// The fullscreen flash is set to full alpha and then left fading out. Exposed parts, overlay,
    /// spiral and particles are removed while the dark overlay covers them.
    /// </summary>
    public void Detonate(SfxManager sfxManager, UIFullscreenFlash fullscreenFlash, float duration)
    {
        fullscreenFlash.SetUnderDirectControl();
        fullscreenFlash.SetDirectControlAlpha(1f);
        fullscreenFlash.SetFadingOut();
        _exposed.SetActive(false);
        _whiteOverlay.SetActive(false);
        _spiral.SetActive(false);
        foreach (var ps in _particleSystems)
        {
            ClearParticleSystem(ps);
        }
        _darkOverlay.SetActive(true);

        // Shockwave.
        foreach (var shockwave in _shockwaves)
        {
            shockwave.SetActive(true);
            var startRotation = shockwave.transform.localRotation;
            // Multiplying by the inverse of this object's local rotation cancels the countdown's
            // own turn. The end position is then offset along this adjusted orientation, and the
            // original rotation is kept for restoring.
            shockwave.transform.localRotation = Quaternion.Inverse(transform.localRotation) * shockwave.transform.localRotation;
            var image = shockwave.GetComponentInChildren<SVGImporter.SVGImage>();
            image.SetAlpha(0f);
            var startPosition = shockwave.transform.localPosition;
            var endPosition = startPosition + shockwave.transform.localRotation * _shockwaveEndPositionOffset;
            var startScale = shockwave.transform.localScale;
            var endScale = _shockwaveEndScale;

            var tween = new AutoTween(this, duration);
            _durationals.Add(tween);
            tween.onTweenUpdate += t =>
            {
                shockwave.transform.localPosition = Vector3.Lerp(startPosition, endPosition, _shockwaveMoveCurve.Evaluate(t));
                shockwave.transform.localScale = Vector3.Lerp(startScale, endScale, _shockwaveScaleCurve.Evaluate(t));
                image.SetAlpha(Mathf.Lerp(0f, 1f, _shockwaveFadeCurve.Evaluate(t)));
            };
            // Restores position, rotation, scale and alpha so the shockwave can run again after a Reset.
            tween.onTweenEnd += () =>
            {
                _durationals.Remove(tween);
                shockwave.SetActive(false);
                shockwave.transform.localPosition = startPosition;
                shockwave.transform.localScale = startScale;
                shockwave.transform.localRotation = startRotation;
                image.SetAlpha(1f);
            };
        }

        // The background sound is played again at gain 1, faded to 0 along _sfxDisappearCurve and
        // stopped when the tween ends.
        sfxManager.PlayDefinitionWithName(_backgroundSfxName, 1f);
        sfxManager.PlayDefinitionWithName("HexDetonate", 1f);

        var sfxTween = new AutoTween(this, duration);
        _durationals.Add(sfxTween);
        sfxTween.onTweenUpdate += t =>
        {
            sfxManager.SetPlayingSoundGain(_backgroundSfxName, Mathf.Lerp(1f, 0f, _sfxDisappearCurve.Evaluate(t)));
        };
        sfxTween.onTweenEnd += () =>
        {
            _durationals.Remove(sfxTween);
            sfxManager.StopSoundEffect(_backgroundSfxName);
        };
    }

    /// <summary>
    /// The dark overlay and every glow start fully opaque and fade to 0 along _fadeOutCurve. At the
    /// end each is deactivated and its alpha set back to 1 for the next use.
    /// </summary>
    public void FadeOut(float duration)
    {
        _darkOverlay.SetActive(true);

        var overlayImage = _darkOverlay.GetComponent<SVGImporter.SVGImage>();
        overlayImage.SetAlpha(1f);

        var overlayTween = new AutoTween(this, duration);
        _durationals.Add(overlayTween);
        overlayTween.onTweenUpdate += t =>
        {
            overlayImage.SetAlpha(Mathf.Lerp(1f, 0f, _fadeOutCurve.Evaluate(t)));
        };
        overlayTween.onTweenEnd += () =>
        {
            _durationals.Remove(overlayTween);
            _darkOverlay.SetActive(false);
            overlayImage.SetAlpha(1f);
        };

        foreach (var glow in _glows)
        {
            glow.SetActive(true);

            var glowImage = glow.GetComponentInChildren<SVGImporter.SVGImage>();
            glowImage.SetAlpha(1f);

            var glowTween = new AutoTween(this, duration);
            _durationals.Add(glowTween);
            glowTween.onTweenUpdate += t =>
            {
                glowImage.SetAlpha(Mathf.Lerp(1f, 0f, _fadeOutCurve.Evaluate(t)));
            };
            glowTween.onTweenEnd += () =>
            {
                _durationals.Remove(glowTween);
                glow.SetActive(false);
                glowImage.SetAlpha(1f);
            };
        }
    }

    /*
     * Internal.
     */

    private void Awake()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.uiManager.onCancelUI += OnCancelUI;
        }
    }

    private void Update()
    {
        UpdateHighlight(Time.deltaTime);
    }

    private void OnDestroy()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
        }
    }

    private void UpdateHighlight(float deltaTime)
    {
        // Cycle through a highlight around each segment.
        if (!_ticking || _displayCountdown == 0)
        {
            return;
        }

        // Leftover time beyond _highlightDuration is dropped, because the timer resets to 0 rather
        // than subtracting.
        _highlightActiveTime += deltaTime;
        if (_highlightActiveTime < _highlightDuration)
        {
            return;
        }

        _highlightActiveTime = 0f;
        _highlights[_highlightIndex].SetActive(false);
        // The index steps down by one and wraps. With six highlights and count 3 it goes 2, 1, 0,
        // then through 5, 4 and 3 unlit, then back to 2, so there is a dark gap while passing the
        // hidden segments.
        _highlightIndex = (_highlights.Count + _highlightIndex - 1) % _highlights.Count;
        if (_highlightIndex < _displayCountdown)
        {
            _highlights[_highlightIndex].SetActive(true);
        }
    }
    
    private void UpdateCountdown(float duration = 0f)
    {
        // With count 2 the shields at indices 0 and 1 stay and the rest are hidden. A count of 0
        // gives -1, which hides all of them.
        var lastShieldIndex = Mathf.Min(_displayCountdown, _shields.Count) - 1;
        for (var i = 0; i < _shields.Count; i++)
        {
            var shield = _shields[i];
            // Indexed by shield position, so _particleSystems needs at least as many entries as
            // _shields.
            var ps = _particleSystems[i];
            if (i > lastShieldIndex)
            {
                // Hide the shield.
                if (shield.activeSelf)
                {
                    FallAwayShield(shield, duration);
                }
                // Every hidden shield's particle system is played again on each call, even if that
                // shield was already hidden. The start is delayed by half the fall-away duration.
                PlayParticleSystem(ps, duration / 2f);
            }
            else
            {
                // Show the shield.
                shield.SetActive(true);
                StopParticleSystem(ps);
            }
        }
    }
    
    private void FadeInGlow(GameObject glow, float duration)
    {
        // With zero duration the glow is only switched on and keeps whatever alpha it already had.
        if (duration == 0)
        {
            glow.SetActive(true);
            return;
        }

        glow.SetActive(true);
        var image = glow.GetComponentInChildren<SVGImporter.SVGImage>();
        image.SetAlpha(0f);
        var tween = new AutoTween(this, duration);
        _durationals.Add(tween);
        tween.onTweenUpdate += t =>
        {
            image.SetAlpha(Mathf.Lerp(0f, 1f, _glowFadeCurve.Evaluate(t)));
        };
        tween.onTweenEnd += () =>
        {
            _durationals.Remove(tween);
        };
    }

    /// <summary>
    /// The shield slides along _shieldFallAwayPositionOffset turned by its own rotation while
    /// fading out. At the end it is deactivated and its position and alpha restored so it can
    /// appear again.
    /// </summary>
    private void FallAwayShield(GameObject shield, float duration)
    {
        if (duration == 0)
        {
            shield.SetActive(false);
            return;
        }
        
        shield.SetActive(true);
        var image = shield.GetComponentInChildren<SVGImporter.SVGImage>();
        var startPosition = shield.transform.localPosition;
        var endPosition = startPosition + shield.transform.localRotation * _shieldFallAwayPositionOffset;
        image.SetAlpha(1f);
        var tween = new AutoTween(this, duration);
        _durationals.Add(tween);
        tween.onTweenUpdate += t =>
        {
            var e = _shieldFallAwayCurve.Evaluate(t);
            shield.transform.localPosition = Vector3.Lerp(startPosition, endPosition, e);
            image.SetAlpha(Mathf.Lerp(1f, 0f, e));
        };
        tween.onTweenEnd += () =>
        {
            _durationals.Remove(tween);
            shield.SetActive(false);
            shield.transform.localPosition = startPosition;
            image.SetAlpha(1f);
        };
    }

    /// <summary>
    /// A zero delay plays at once; otherwise a tracked timer starts it later.
    /// </summary>
    private void PlayParticleSystem(ParticleSystem ps, float delay = 0)
    {
        if (delay == 0)
        {
            ps.Play();
            return;
        }
        var timer = new AutoTimer(this, delay);
        _durationals.Add(timer);
        timer.onTimerEnd += () =>
        {
            _durationals.Remove(timer);
            ps.Play();
        };
    }

    private void StopParticleSystem(ParticleSystem ps)
    {
        ps.Stop();
    }

    private void ClearParticleSystem(ParticleSystem ps)
    {
        StopParticleSystem(ps);
        // Clear removes particles still alive, which Stop alone leaves in place.
        ps.Clear();
    }

    private void OnCancelUI()
    {
        foreach (var durational in _durationals)
        {
            GameManager.instance.uiManager.ChangeDuration(durational);
        }
    }
}
