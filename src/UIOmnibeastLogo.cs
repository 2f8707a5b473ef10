/*
 * Fades an omnibeast logo graphic and its text. Init hides both and subscribes to UI cancel,
 * ShowText reveals the text at once, and Update applies each running tween's value as an alpha.
 */
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOmnibeastLogo : MonoBehaviour
{
  public SVGRenderer _svgRenderer;
  public TMP_Text _text;
  public ManualTween _logoFadeInTween;
  public ManualTween _logoFadeOutTween;
  public ManualTween _textFadeOutTween;

  [Header("Inernal")]
  public UIManager _uiManager;

  public void Init(UIManager uiManager)
  {
    _uiManager = uiManager;
    _uiManager.onCancelUI += OnCancelUI;
    _svgRenderer.SetAlpha(0);
    _text.SetAlpha(0);

  }

  public void FadeIn(BaseDurational.Duration duration)
  {
    _logoFadeInTween.Start(duration, 0, 1);
  }

  public void FadeOut(BaseDurational.Duration duration)
  {
    _logoFadeOutTween.Start(duration, 0, 1);
    // The logo and text tweens start together with the same duration, so they stay in step.
    _textFadeOutTween.Start(duration, 0, 1);
  }

  public void ShowText()
  {
    _text.SetAlpha(1);
  }

  void Update()
  {
    if (_logoFadeInTween.running)
    {
      var t = _logoFadeInTween.Update();
      _svgRenderer.SetAlpha(t);
    }

    if (_logoFadeOutTween.running)
    {
      var t = _logoFadeOutTween.Update();
      _svgRenderer.SetAlpha(t);
    }

    if (_textFadeOutTween.running)
    {
      var t = _textFadeOutTween.Update();
      _text.SetAlpha(t);
    }
  }

  void OnDestroy()
  {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  void OnCancelUI()
  {
    // On UI cancel, every tween is passed to the UI manager's ChangeDuration.
    _uiManager.ChangeDuration(_logoFadeInTween);
    _uiManager.ChangeDuration(_logoFadeOutTween);
    _uiManager.ChangeDuration(_textFadeOutTween);
  }
}
