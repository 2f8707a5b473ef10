/*
 * Fades the card cave between a player's look and a neutral look, playing a power-down or power-up
 * sound. Each start method stores the stack entry and starts one tween. Update samples any running
 * tween every frame and passes its value, with the stored entry, to the card area. Both start
 * methods share the one stored entry, so starting the second replaces the entry the first is still
 * fading.
 */
using UnityEngine;

public class UIThankYouKindlyCaveAnimator : MonoBehaviour {
  public ManualTween _fadeOutTween;
  public ManualTween _fadeInTween;

  private StackEntry _stackEntry;

  public void StartCardCaveFadeToNeutral(SfxManager sfxManager, StackEntry stackEntry, float duration) {
    _stackEntry = stackEntry;
    _fadeOutTween.Start(duration);
    sfxManager.PlayDefinitionWithName("ThankYouKindlyPowerDown", 1.0f);
  }

  public void StartCardCaveFadeToPlayer(SfxManager sfxManager, StackEntry stackEntry, float duration) {
    _stackEntry = stackEntry;
    _fadeInTween.Start(duration);
    sfxManager.PlayDefinitionWithName("ThankYouKindlyPowerUp", 1.0f);
  }

  /// MonoBehaviour
  void Start() {
    // This subscribes in Start rather than Awake, so a cancel raised before this object's first
    // frame does not reach it.
    GameManager.instance.uiManager.onCancelUI += OnCancelUI;
  }

  void Update() {
    if (_fadeOutTween.running) {
      var alpha = _fadeOutTween.Update();
      // If both tweens run, the neutral fade is applied first and the player fade second in every
      // frame.
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.FadeCardCaveToNeutral(alpha, _stackEntry);
    }
    if (_fadeInTween.running) {
      var alpha = _fadeInTween.Update();
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.FadeCardCaveToPlayer(alpha, _stackEntry);
    }
  }

  /// Private
  private void OnCancelUI() {
    GameManager.instance.uiManager.ChangeDuration(_fadeOutTween);
    GameManager.instance.uiManager.ChangeDuration(_fadeInTween);
  }

  private void OnDestroy() {
    // Unsubscribing is skipped when GameManager.instance is null, so OnDestroy does not
    // dereference a missing manager.
    if (GameManager.instance != null) {
      GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }
  }
}
