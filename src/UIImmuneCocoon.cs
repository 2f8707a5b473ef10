/*
 * Drives a cocoon display whose shells stand for a countdown. Each shell index below the countdown
 * stays visible, and higher ones fade out through a glow. A highlight steps downward across the
 * remaining shells, and the shake root is jittered for shake and build-up effects. Awake calls
 * Reset and Init subscribes to the UI manager's cancel event; Show, SetCountdown and
 * DecrementCountdown then update the shells, while Update advances the shake timer, the build-up
 * tween, the highlight cycle and the shake position each frame. Fade tweens are kept in
 * _fadeAwayShellTweens so that Reset, UpdateCountdown and the cancel handler can reach them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIImmuneCocoon : MonoBehaviour {
  public UIImmuneCocoonEntrance entrance;
  public UIImmuneCocoonExit exit;

  public GameObject _shakeRoot;
  public List<GameObject> _shells;
  public List<GameObject> _highlights;
  public List<GameObject> _glows;

  public AnimationCurve _glowFadeInCurve;
  public AnimationCurve _glowFadeOutCurve;

  public float _highlightDuration;
  public int _highlightPausePeriods;
  
  [Header("Internal")]
  public bool _enabled;
  public bool _ticking;
  public float _highlightActiveTime;
  public int _highlightIndex;

  public float _shakeMagnitude;

  public int displayCountdown {
    get { return _displayCountdown; }
  }

  UIManager _uiManager;

  int _displayCountdown;
  ManualTimer _shakeTimer = new ManualTimer();
  ManualTween _buildUpTween = new ManualTween();
  List<AutoTween> _fadeAwayShellTweens = new List<AutoTween>();

  public void Init(UIManager uiManager) {
    _uiManager = uiManager;
    // Removing the handler before adding it keeps a repeated Init from subscribing OnCancelUI
    // twice.
    _uiManager.onCancelUI -= OnCancelUI;
    _uiManager.onCancelUI += OnCancelUI;
  }

  public void Reset() {
    _shakeTimer.Cancel(false);
    _buildUpTween.Cancel(false);
    foreach (var tween in _fadeAwayShellTweens) {
      tween.Cancel(false);
    }
    _fadeAwayShellTweens.Clear();
    _displayCountdown = 0;
    _shakeMagnitude = 0;
    foreach (var shellObj in _shells) {
      shellObj.SetActive(true);
    }
    foreach (var highlightObj in _highlights) {
      highlightObj.SetActive(false);
    }
    foreach (var glowObj in _glows) {
      glowObj.SetActive(false);
    }
    Hide();
    _enabled = false;
  }

  public void ShowIfEnabled() {
    if (_enabled) {
      Show();
    }
  }

  public void Show() {
    _enabled = true;
    gameObject.SetActive(true);
    SetTicking(true);
    UpdateCountdown();
  }

  public void Hide() {
    gameObject.SetActive(false);
    SetTicking(false);
  }

  public void SetTicking(bool state) {
    _ticking = state;
    if (_ticking) {
      if (_displayCountdown > 0) {
        _highlightActiveTime = 0;
        // Starts on the highlight for the top remaining shell, clamped to the list: a countdown of
        // 5 with 3 highlights gives min(max(4, 0), 2) = 2.
        _highlightIndex = Math.Min(Math.Max(_displayCountdown - 1, 0), _highlights.Count - 1);
        _highlights[_highlightIndex].SetActive(true);
      }
    } else {
      foreach (var highlightObj in _highlights) {
        highlightObj.SetActive(false);
      }
    }
  }

  public void SetCountdown(int countdown) {
    _displayCountdown = Math.Max(countdown, 0);
  }

  public void DecrementCountdown(SfxManager sfxManager, float duration) {
    // SetCountdown clamps at 0, so decrementing from 0 leaves 0; with a duration of 0 the shell is
    // hidden at once and no glow sound plays.
    SetCountdown(_displayCountdown - 1);
    UpdateCountdown(duration);
    if (duration > 0) {
      sfxManager.PlayDefinitionWithName("ImmuneCocoonGlow");
    }
  }

  public void Shake(SfxManager sfxManager, float duration) {
    _shakeTimer.Cancel(true);
    _buildUpTween.Cancel(true);
    _shakeMagnitude = 1;
    sfxManager.PlayDefinitionWithName("ImmuneCocoonShake");
    _shakeTimer.Start(duration);
    // Subscribed after Start; the jitter stops when the timer ends, and a later Shake or
    // BuildUpDetonation cancels the timer before starting again.
    _shakeTimer.onTimerEndOnce += () => {
      _shakeMagnitude = 0;
    };
  }

  public void BuildUpDetonation(SfxManager sfxManager, float duration) {
    _buildUpTween.Cancel(true);
    _shakeTimer.Cancel(true);
    _shakeMagnitude = 0;
    sfxManager.PlayDefinitionWithName("ImmuneCocoonCocoonStretch");
    _buildUpTween.Start(duration);
  }

  void Awake() {
    Reset();
  }

  void Update() {
    if (_shakeTimer.running) {
      _shakeTimer.Update();
    }
    if (_buildUpTween.running) {
      float t = _buildUpTween.Update();
      // Build-up ramps the shake from 0 to 3 over the tween, so at t = 0.5 the jitter radius is
      // 1.5.
      _shakeMagnitude = Mathf.Lerp(0, 3f, t);
    }
    UpdateHighlight(Time.deltaTime);
    UpdateShake();
  }

  void OnDestroy() {
    if (_uiManager != null) {
      _uiManager.onCancelUI -= OnCancelUI;
    }
  }

  void OnCancelUI() {
    _uiManager.ChangeDuration(_shakeTimer);
    _uiManager.ChangeDuration(_buildUpTween);
    foreach (var tween in _fadeAwayShellTweens) {
      _uiManager.ChangeDuration(tween);
    }
  }

  void UpdateHighlight(float deltaTime) {
    if (!_ticking || _displayCountdown == 0) {
      return;
    }
    _highlightActiveTime += deltaTime;
    if (_highlightActiveTime < _highlightDuration) {
      return;
    }
    _highlightActiveTime = 0;
    // The index may sit in a pause slot at or beyond the highlight count, where nothing was lit.
    if (_highlightIndex < _highlights.Count) {
      _highlights[_highlightIndex].SetActive(false);
    }
    // Steps the index down by one, wrapping through extra pause slots: with 3 highlights and 2
    // pause periods the cycle is modulo 5, so 0 goes to 4, then 3, 2, 1, 0, and slots 3 and 4 show
    // nothing.
    _highlightIndex = (_highlights.Count + _highlightPausePeriods + _highlightIndex - 1) % (_highlights.Count + _highlightPausePeriods);
    // Only highlights for shells still counted are lit, so with a countdown of 2, indices 2 to 4
    // stay dark.
    if (_highlightIndex < _displayCountdown && _highlightIndex < _highlights.Count) {
      _highlights[_highlightIndex].SetActive(true);
    }
  }

  void UpdateShake() {
    if (_shakeMagnitude > 0) {
      // Offsets the root by a random point within a circle of radius _shakeMagnitude, picked anew
      // every frame.
      _shakeRoot.transform.localPosition = UnityEngine.Random.insideUnitCircle * _shakeMagnitude;
    } else {
      _shakeRoot.transform.localPosition = Vector3.zero;
    }
  }

  void UpdateCountdown(float duration = 0) {
    // Iterates a copy because the fade tweens' end handlers remove entries from this list.
    foreach (var tween in _fadeAwayShellTweens.ToList()) {
      tween.Cancel(true);
    }
    _fadeAwayShellTweens.Clear();

    int shellCount = Math.Min(_displayCountdown, _shells.Count);
    for (int i = 0; i < _shells.Count; ++i) {
      var shellObj = _shells[i];
      // Shells at index shellCount or above are faded: a countdown of 2 with 4 shells keeps 0 and
      // 1 and fades 2 and 3. _glows needs an entry for each such index.
      if (i > shellCount - 1) {
        // hide it
        if (shellObj.activeSelf) {
          FadeAwayShell(shellObj, _glows[i], duration);
        }
      } else {
        shellObj.SetActive(true);
      }
    }
  }

  void FadeAwayShell(GameObject shell, GameObject glow, float duration) {
    if (duration == 0) {
      shell.SetActive(false);
      return;
    }
    // Splits the time in half: for a duration of 1 the glow fades in over 0.5, the shell is hidden
    // at full glow, then the glow fades out over the next 0.5.
    float glowDuration = duration / 2;
    float shellDuration = duration - glowDuration;

    glow.SetActive(true);
    shell.SetActive(true);
    var image = glow.GetComponent<SVGImporter.SVGImage>();
    image.SetAlpha(0);
    var inTween = new AutoTween(this, glowDuration);
    inTween.onTweenUpdate += (t) => {
      image.SetAlpha(Mathf.Lerp(0, 1, _glowFadeInCurve.Evaluate(t)));
    };
    inTween.onTweenEndOnce += () => {
      image.SetAlpha(1);
      shell.SetActive(false);
      _fadeAwayShellTweens.Remove(inTween);
    };
    // Delayed by glowDuration so it begins when the fade-in is due to end; once it updates it
    // cancels a still-running fade-in so only one tween sets the alpha.
    var outTween = new AutoTween(this, shellDuration, startTime: Time.time + glowDuration);
    outTween.onTweenUpdate += (t) => {
      if (inTween.running) {
        inTween.Cancel(true);
      }
      image.SetAlpha(Mathf.Lerp(1, 0, _glowFadeOutCurve.Evaluate(t)));
    };
    outTween.onTweenEndOnce += () => {
      if (inTween.running) {
        inTween.Cancel(true);
      }
      glow.SetActive(false);
      // Leaves the glow image at full alpha after it is switched off.
      image.SetAlpha(1);
      _fadeAwayShellTweens.Remove(outTween);
    };
    
    _fadeAwayShellTweens.Add(inTween);
    _fadeAwayShellTweens.Add(outTween);
  }
}
