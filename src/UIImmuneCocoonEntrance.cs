/*
 * Shows the cocoon's entrance splats, revealing them from the first on Appear and hiding them from
 * the last on Disappear, each driven by a ManualTween advanced in Update. It also spawns stream
 * instances from a prefab. Awake must run before Appear or Disappear, since it creates both tweens
 * and hides every splat.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIImmuneCocoonEntrance : MonoBehaviour {
  public UIImmuneCocoonStream _streamPrefab;
  public List<GameObject> _splats;

  UIManager _uiManager;
  ManualTween _appearTween;
  ManualTween _disappearTween;

  public void Show(UIManager uiManager) {
    _uiManager = uiManager;
    // Unsubscribing first means calling Show again does not add a second cancel handler.
    _uiManager.onCancelUI -= OnCancelUI;
    _uiManager.onCancelUI += OnCancelUI;
    gameObject.SetActive(true);
  }

  public void Hide() {
    gameObject.SetActive(false);
  }

  public UIImmuneCocoonStream CreateStream(UIManager uiManager, SfxManager sfxManager, UIWorldGuardian guardian, UIBeast uiBeast, Transform parent) {
    // The stream is parented under the given transform and initialised before it is returned, so
    // it can be fired straight away.
    var stream = Instantiate(_streamPrefab, parent);
    stream.Init(uiManager, sfxManager, guardian, uiBeast);
    return stream;
  }

  public void Appear(SfxManager sfxManager, float duration) {
    // Appear and Disappear cancel each other's tween so only one drives the splats at a time.
    _appearTween.Cancel(true);
    _disappearTween.Cancel(true);
    sfxManager.PlayDefinitionWithName("ImmuneCocoonCocooned");
    _splats[0].SetActive(true);
    _appearTween.Start(duration);
    _appearTween.onTweenEndOnce += () => {
      foreach (var splat in _splats) {
        splat.SetActive(true);
      }
    };
  }

  public void Disappear(float duration) {
    _disappearTween.Cancel(true);
    _appearTween.Cancel(true);
    _splats[_splats.Count - 1].SetActive(false);
    _disappearTween.Start(duration);
    _disappearTween.onTweenEndOnce += () => {
      foreach (var splat in _splats) {
        splat.SetActive(false);
      }
    };
  }

  void Awake() {
    foreach (var splat in _splats) {
      splat.SetActive(false);
    }
    _appearTween = new ManualTween();
    _disappearTween = new ManualTween();
  }

  void Update() {
    if (_appearTween.running) {
      float t = _appearTween.Update();
      // Reveals splats by progress: with 4 splats, t = 0.3 gives ceil(1.2) = 2, so indices 0 and 1
      // are on.
      int showUpTo = Mathf.CeilToInt(t * _splats.Count);
      for (int i = 0; i < showUpTo; ++i) {
        _splats[i].SetActive(true);
      }
    }
    if (_disappearTween.running) {
      float t = _disappearTween.Update();
      // Hides splats from the end: with 4 splats, t = 0.3 hides indices 3 and 2.
      int hideUpTo = Mathf.CeilToInt(t * _splats.Count);
      for (int i = 0; i < hideUpTo; ++i) {
        _splats[_splats.Count - 1 - i].SetActive(false);
      }
    }
  }

  void OnDestroy() {
    if (_uiManager != null) {
      _uiManager.onCancelUI -= OnCancelUI;
    }
  }

  void OnCancelUI() {
    _uiManager.ChangeDuration(_appearTween);
    _uiManager.ChangeDuration(_disappearTween);
  }
}
