/*
 * Throws a stream of splats from the guardian's spikey bits to a beast, each along a parabolic arc
 * of height _flyHeight. Init must supply the managers and endpoints before Fire is called. Fire
 * launches the first splat, and the emission tween in Update launches the rest in order while
 * shaping the stream sound's gain through _sfxCurve. When that tween ends, its handler stops the
 * sound and launches any splats still waiting. Each splat has its own tween that moves and rotates
 * it along its curve, and the splat is hidden when that tween ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIImmuneCocoonStream : MonoBehaviour {
  class SplatAnimation {
    public GameObject splat;
    public ManualTween tween;
    public float duration;
    public Vector2 origin;
    public Vector2 target;
    public Quaternion baseRotation;
    public ParabolicCurve curve;
  }

  public List<GameObject> _splats;
  public AnimationCurve _sfxCurve;
  public float _flyHeight;

  UIManager _uiManager;
  SfxManager _sfxManager;
  UIWorldGuardian _guardian;
  UIBeast _uiBeast;

  List<SplatAnimation> _splatAnimations;
  ManualTween _fireTween;
  int _lastFiredIndex;
  string _fireSfxName = "ImmuneCocoonShootsStream";

  public void Init(UIManager uiManager, SfxManager sfxManager, UIWorldGuardian guardian, UIBeast uiBeast) {
    _uiManager = uiManager;
    _uiManager.onCancelUI -= OnCancelUI;
    _uiManager.onCancelUI += OnCancelUI;
    _sfxManager = sfxManager;
    _guardian = guardian;
    _uiBeast = uiBeast;
  }

  public void Fire(float emissionDuration, float flyDuration) {
    _fireTween.Cancel(true);
    foreach (var anim in _splatAnimations) {
      anim.tween.Cancel(true);
      // Every splat takes the new flight time, including the ones launched later by the emission
      // tween.
      anim.duration = flyDuration;
    }
    _sfxManager.PlayDefinitionWithName(_fireSfxName);
    TriggerSplatAnimation(_splatAnimations[0]);
    _lastFiredIndex = 0;
    _fireTween.Start(emissionDuration);
    _fireTween.onTweenEndOnce += () => {
      _sfxManager.StopSoundEffect(_fireSfxName);
      // Launches each splat not yet fired, so all of them fly even if the last frames did not
      // reach them.
      for (int i = _lastFiredIndex + 1; i < _splats.Count; ++i) {
        TriggerSplatAnimation(_splatAnimations[i]);
        _lastFiredIndex = i;
      }
    };
  }

  void Awake() {
    _splatAnimations = new List<SplatAnimation>();
    foreach (var splat in _splats) {
      splat.SetActive(false);
      var anim = new SplatAnimation();
      anim.splat = splat;
      anim.tween = new ManualTween();
      _splatAnimations.Add(anim);
    }
    _fireTween = new ManualTween();
  }

  void Update() {
    if (_fireTween.running) {
      float t = _fireTween.Update();
      float sfxGain = Mathf.Lerp(0, 1, _sfxCurve.Evaluate(t));
      _sfxManager.SetPlayingSoundGain(_fireSfxName, sfxGain);
      // Launch count follows progress: with 5 splats, t = 0.5 gives ceil(2.5) = 3, so indices 1
      // and 2 are launched if not already.
      int maxFiredIndex = Mathf.CeilToInt(t * _splats.Count);
      for (int i = _lastFiredIndex + 1; i < maxFiredIndex; ++i) {
        TriggerSplatAnimation(_splatAnimations[i]);
        _lastFiredIndex = i;
      }
    }
    foreach (var anim in _splatAnimations) {
      if (!anim.tween.running) {
        continue;
      }
      float t = anim.tween.Update();
      // The curve is built from the offset relative to the origin, so the origin is added back to
      // its position.
      anim.splat.transform.position = anim.curve.GetPosition(t) + anim.origin;
      anim.splat.transform.rotation = anim.curve.GetRotation(t) * anim.baseRotation;
    }
  }

  void OnDestroy() {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  void OnCancelUI() {
    _uiManager.ChangeDuration(_fireTween);
    foreach (var anim in _splatAnimations) {
      // Converts the stored flight time as well as the running tweens, so splats launched after
      // the cancel use the converted duration.
      anim.duration = _uiManager.ConvertNonskippingToSkippingT(_uiManager.UnscaledT(anim.duration));
      _uiManager.ChangeDuration(anim.tween);
    }
  }

  void TriggerSplatAnimation(SplatAnimation anim) {
    anim.tween.Cancel(true);
    // Endpoints are read at launch, so each splat aims at where the guardian and beast are at that
    // moment.
    anim.origin = _guardian.spikeyBits.transform.position.xy();
    anim.target = _uiBeast.transform.position.xy();
    anim.curve = new ParabolicCurve(anim.target - anim.origin, _flyHeight);
    // The current rotation becomes the base that the curve's rotation is applied on top of, and it
    // is restored when the flight ends.
    anim.baseRotation = anim.splat.transform.rotation;
    anim.splat.SetActive(true);
    anim.splat.transform.position = anim.origin;
    anim.splat.transform.rotation = anim.curve.GetRotation(0) * anim.baseRotation;
    anim.tween.Start(anim.duration);
    anim.tween.onTweenEndOnce += () => {
      anim.splat.SetActive(false);
      anim.splat.transform.position = anim.origin;
      anim.splat.transform.rotation = anim.baseRotation;
    };
  }
}
