/*
 * Shows a tablet graphic and get-ready text that fade in together. The tablet wobbles while a
 * timer started with UnscaledT(5f) runs, and both fade out before the object deactivates itself.
 * Update drives all three from their tween or timer, and a UI cancel passes them to the UI
 * manager's ChangeDuration.
 */
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMobyBrickTablet : MonoBehaviour
{
  public SVGRenderer _tablet;
  public TextMeshPro _getReadyText;
  public float _rotationScalar;

  [Header("Internal")]
  public ManualTween _fadeInTween;
  public ManualTween _fadeOutTween;
  public ManualTimer _rotateTimer;

  public void FadeIn(BaseDurational.Duration duration)
  {
    _fadeInTween.Start(duration, 0, 1);
    _rotateTimer.Start(GameManager.instance.uiManager.UnscaledT(5f));
  }

  public void FadeOut(BaseDurational.Duration duration)
  {
    _fadeOutTween.Start(duration, 0, 1);
    // Once the fade-out ends, the rotation timer is cancelled and the object is deactivated.
    _fadeOutTween.onTweenEndOnce += () =>
    {
      _rotateTimer.Cancel();
      gameObject.SetActive(false);
    };
  }

  void Start()
  {
    GameManager.instance.uiManager.onCancelUI += OnCancelUI;

    // Both start invisible, so nothing shows before FadeIn.
    _tablet.SetAlpha(0);
    _getReadyText.SetAlpha(0);
  }

  void Update()
  {
    if (_rotateTimer.running)
    {
      _rotateTimer.Update();
      // The angle uses Time.time, not the timer's progress, so it swings within plus or minus
      // _rotationScalar degrees over absolute game time.
      _tablet.transform.localRotation = Quaternion.Euler(0f, 0f, _rotationScalar * Mathf.Sin(Time.time));
    }

    if (_fadeInTween.running)
    {
      var t = _fadeInTween.Update();
      _tablet.SetAlpha(t);
      _getReadyText.SetAlpha(t);
    }

    if (_fadeOutTween.running)
    {
      var t = _fadeOutTween.Update();
      _tablet.SetAlpha(1 - t);
      _getReadyText.SetAlpha(1 - t);
    }
  }

  void OnDestroy()
  {
    GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
  }

  void OnCancelUI()
  {
    GameManager.instance.uiManager.ChangeDuration(_fadeInTween);
    GameManager.instance.uiManager.ChangeDuration(_fadeOutTween);
    GameManager.instance.uiManager.ChangeDuration(_rotateTimer);
  }
}
