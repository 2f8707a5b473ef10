/*
 * Runs a staged appearance: the underlay fades in, then the exposed layer, then the shields attach
 * one after another, and a later call shrinks the whole object onto a beast's countdown. Each
 * stage creates AutoTweens whose update callbacks drive alpha, position, scale or sound gain. Each
 * tween's end callback removes it from _tweens, so the list holds only live tweens for OnCancelUI
 * to resize. The background sound starts silent in Appear and ramps up. AttachShields restarts it
 * at full gain, ramps it down, and then stops it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITheHexAppearance : MonoBehaviour {
  public GameObject _darkUnderlay;
  public GameObject _exposed;
  public List<GameObject> _shields;
  public AnimationCurve _appearFadeCurve;
  public AnimationCurve _sfxAppearCurve;
  public AnimationCurve _shieldAttachCurve;
  public AnimationCurve _sfxDisappearCurve;
  public AnimationCurve _scaleCurve;
  public AnimationCurve _moveCurve;
  public Vector3 _shieldAttachInitialPositionOffset;
  public string _backgroundSfxName = "HexGrowPower";

  private List<AutoTween> _tweens;

  /// Methods
  public void Appear(SfxManager sfxManager, float duration) {
    // Example: a duration of 2 gives 0.5 for the underlay and 1.5 for the exposed layer. The
    // exposed tween starts only when the underlay ends, so the two fades together last the full
    // duration, as the sound tween does.
    float darkUnderlayDuration = duration / 4.0f;
    float exposedDuration = duration - darkUnderlayDuration;

    sfxManager.PlayDefinitionWithName(_backgroundSfxName, 0f);

    var sfxTween = new AutoTween(this, duration);
    _tweens.Add(sfxTween);
    // Mathf.Lerp clamps its factor, so curve values outside 0 to 1 give a gain of exactly 0 or 1.
    sfxTween.onTweenUpdate += (float t) => {
      sfxManager.SetPlayingSoundGain(_backgroundSfxName, Mathf.Lerp(0f, 1f, _sfxAppearCurve.Evaluate(t)));
    };
    sfxTween.onTweenEnd += () => {
      _tweens.Remove(sfxTween);
    };

    _darkUnderlay.SetActive(true);
    SVGImporter.SVGImage darkUnderlayImage = _darkUnderlay.GetComponent<SVGImporter.SVGImage>();
    darkUnderlayImage.SetAlpha(0.0f);
    var darkTween = new AutoTween(this, darkUnderlayDuration);
    _tweens.Add(darkTween);

    darkTween.onTweenUpdate += (float t) => {
      darkUnderlayImage.SetAlpha(Mathf.Lerp(0.0f, 1.0f, _appearFadeCurve.Evaluate(t)));
    };

    // The exposed layer is activated and faded only from this end callback, which chains the
    // second fade after the first.
    darkTween.onTweenEnd += () => {
      _tweens.Remove(darkTween);
      _exposed.SetActive(true);
      SVGImporter.SVGImage exposedImage = _exposed.GetComponent<SVGImporter.SVGImage>();
      exposedImage.SetAlpha(0.0f);
      var exposedTween = new AutoTween(this, exposedDuration);
      _tweens.Add(exposedTween);

      exposedTween.onTweenUpdate += (float t) => {
        exposedImage.SetAlpha(Mathf.Lerp(0.0f, 1.0f, _appearFadeCurve.Evaluate(t)));
      };

      exposedTween.onTweenEnd += () => {
        _tweens.Remove(exposedTween);
      };
    };
  }

  public void AttachShields(SfxManager sfxManager, float duration) {
    // Each shield gets an equal share of the time. Example: a duration of 3 with 4 shields gives
    // 0.75 per shield, run one after another. The list needs at least one shield, because
    // _shields[0] is read.
    AttachShieldsOneAtATime(sfxManager, 0, duration / _shields.Count);

    // The background sound restarts at full gain and fades to zero over the whole attach duration,
    // then stops when the tween ends.
    sfxManager.PlayDefinitionWithName(_backgroundSfxName, 1f);

    var tween = new AutoTween(this, duration);
    _tweens.Add(tween);
    tween.onTweenUpdate += (float t) => {
      sfxManager.SetPlayingSoundGain(_backgroundSfxName, Mathf.Lerp(1f, 0f, _sfxDisappearCurve.Evaluate(t)));
    };
    tween.onTweenEnd += () => {
      _tweens.Remove(tween);
      sfxManager.StopSoundEffect(_backgroundSfxName);
    };
  }

  public void ShrinkToUIBeast(UIBeast uiBeast, float duration) {
    // The start and end values are captured now, so if the countdown moves later the shrink still
    // heads to its old position and scale.
    Vector3 startScale = transform.localScale;
    Vector3 endScale = uiBeast.theHexCountdown.transform.localScale;
    Vector3 startPosition = transform.position;
    Vector3 endPosition = uiBeast.theHexCountdown.transform.position;
    var tween = new AutoTween(this, duration);
    _tweens.Add(tween);
    tween.onTweenUpdate += (float t) => {
      transform.localScale = Vector3.Lerp(startScale, endScale, _scaleCurve.Evaluate(t));
      transform.position = Vector3.Lerp(startPosition, endPosition, _moveCurve.Evaluate(t));
    };
    tween.onTweenEnd += () => {
      _tweens.Remove(tween);
    };
  }

  /// MonoBehaviour
  void Awake() {
    // Every part starts hidden. Appear and AttachShields activate them in stages.
    _darkUnderlay.SetActive(false);
    _exposed.SetActive(false);
    foreach (var shield in _shields) {
      shield.SetActive(false);
    }

    _tweens = new List<AutoTween>();

    GameManager.instance.uiManager.onCancelUI += OnCancelUI;
  }

  void OnDestroy() {
    GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
  }

  /// Private
  private void OnCancelUI() {
    foreach (var tween in _tweens) {
      GameManager.instance.uiManager.ChangeDuration(tween);
    }
  }

  private void AttachShieldsOneAtATime(SfxManager sfxManager, int index, float duration) {
    var shield = _shields[index];
    shield.SetActive(true);

    Vector3 endPosition = shield.transform.localPosition;
    // The offset is rotated by the shield's own local rotation, so each shield slides in along its
    // own direction.
    Vector3 startPosition = endPosition + shield.transform.localRotation * _shieldAttachInitialPositionOffset;
    // The shield jumps to its start position before the first update, so it does not flash at its
    // final spot.
    shield.transform.localPosition = startPosition;

    var image = shield.GetComponentInChildren<SVGImporter.SVGImage>();
    image.SetAlpha(0.0f);

    sfxManager.PlayDefinitionWithName("HexSegment", 1.0f);

    var tween = new AutoTween(this, duration);
    _tweens.Add(tween);

    tween.onTweenUpdate += (float t) => {
      // One curve value drives both the slide and the fade, so the shield reaches full alpha
      // exactly as it arrives.
      var evalutated = _shieldAttachCurve.Evaluate(t);
      shield.transform.localPosition = Vector3.Lerp(startPosition, endPosition, evalutated);
      image.SetAlpha(Mathf.Lerp(0f, 1f, evalutated));
    };

    // The next shield starts only when this one ends, which gives the one-at-a-time chain. The
    // chain stops after the last index.
    tween.onTweenEnd += () => {
      _tweens.Remove(tween);
      var nextIndex = index + 1;

      if (nextIndex < _shields.Count) {
        AttachShieldsOneAtATime(sfxManager, nextIndex, duration);
      }
    };
  }
}
