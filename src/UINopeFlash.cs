/*
 * Runs the NOPE flash on the competitive card area. Init hides the artefact scroll select, shows
 * the card stack and resets. Shake plays the build-up sound while _growTween drives the card
 * shake. Appear stops the build-up, plays the buzzer and shows the overlay and text at full alpha.
 * Disappear fades them out and destroys the object when the fade ends. Everything is reached
 * through GameManager.instance, which Awake and OnDestroy also use for the cancel subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINopeFlash : MonoBehaviour {
  public SVGImporter.SVGRenderer _nopeOverlay;
  public TMPro.TextMeshPro _nopeText;
  public ManualTween _disappearTween;
  public ManualTween _growTween;
  SfxManager _sfxManager;

  public void Init(SfxManager sfxManager) {
    _sfxManager = sfxManager;

    GameManager.instance.uiManager.uiWorld.competitive.uiArtefactScrollSelect.Hide();
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.ShowCardStack();

    Reset();
  }

  public void Shake(float growDuration) {
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.StartCardShake();
    _sfxManager.PlayDefinitionWithName("NOPEBuildUp");
    _growTween.Start(growDuration);
  }

  public void Appear() {
    Reset();
    _sfxManager.StopSoundEffect("NOPEBuildUp");
    _sfxManager.PlayDefinitionWithName("NOPEBuzzer");
    _nopeOverlay.enabled = true;
    _nopeText.gameObject.SetActive(true);
    _disappearTween.Cancel(false);
  }

  public void Disappear(float disappearDuration) {
    // The handler is added before Start and runs once, destroying the flash after the fade.
    _disappearTween.onTweenEndOnce += () => {
      Destroy(gameObject);
    };
    _disappearTween.Start(disappearDuration);
  }

  void Awake() {
    GameManager.instance.uiManager.onCancelUI += OnCancelUI;
  }

  void OnDestroy() {
    GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
  }

  void Reset() {
    CancelAllTweens();
    // Reset also ends the card shake, so calling Appear stops the shake begun by Shake.
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.EndCardShake();

    _nopeOverlay.SetAlpha(1);
    _nopeText.SetAlpha(1);
  }

  void Update() {
    if (_growTween.running) {
      float t = _growTween.Update();
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.CardShake(t);
    }
    if (_disappearTween.running) {
      float t = _disappearTween.Update();
      // Alpha follows 1 - t, so it falls from 1 to 0 over the tween.
      _nopeOverlay.SetAlpha(1 - t);
      _nopeText.SetAlpha(1 - t);
    }
  }

  void CancelAllTweens() {
    _disappearTween.Cancel(false);
    _growTween.Cancel(false);
  }

  void OnCancelUI() {
    GameManager.instance.uiManager.ChangeDuration(_disappearTween);
    GameManager.instance.uiManager.ChangeDuration(_growTween);
  }
}
