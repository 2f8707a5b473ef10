/*
 * Animates the crown effect for an omnibeast entrance. A glowing orb scales in, the crown fades
 * and grows in with particles, the whole effect grows and shrinks, and a flash hides the crown
 * midway before collapsing. Each public method only starts its tween, and Update applies every
 * running tween to a scale or an alpha. Init must run first, because it stores the starting scales
 * that grow, shrink and flash lerp between, places the effect at the competitive omnibeast star
 * destination and hides every part. After FollowStar, LateUpdate keeps the effect on the star's XY
 * position.
 */
using System;
using SVGImporter;
using UnityEngine;

public class UIOmnibeastEntranceCrown : MonoBehaviour
{
  public SVGRenderer _crown; // crown that goes on the omnibeast before it becomes a beast
  public Transform _glow; // glowing orb behind the crown
  public Transform _flash;
  public UIOmnibeastRays _rays;
  public ParticleSystem _particles;
  /// <summary>
  /// Scales only X and Y of the start scale to give the grown size; for example, a start of (1,1,1)
  /// with 1.5 gives (1.5,1.5,1).
  /// </summary>
  public float _growMultiplier;
  /// <summary>
  /// Same X/Y scaling, giving the size reached at the end of GlowAppear.
  /// </summary>
  public float _appearMultiplier;
  /// <summary>
  /// Multiplies the current constant particle emission rate when a star is followed.
  /// </summary>
  public float _particleEmissionMultiplier;
  public ManualTween _glowAppearTween;
  public ManualTween _crownAlphaAppearTween;
  public ManualTween _crownSizeAppearTween;
  public ManualTween _growTween;
  public ManualTween _shrinkTween;
  public ManualTween _flashInTween;
  public ManualTween _flashOutTween;
  public ManualTween _fadeOutRaysTween;

  [Header("Internal")]
  public UIManager _uiManager;
  public Star _maybeStarToFollow;
  public Vector3 _startLocalScale;
  public Vector3 _startCrownLocalScale;
  public Vector3 _startFlashLocalScale;
  public Vector3 _appearLocalScale;
  public Vector3 _grownLocalScale;

  public void Init(UIManager uiManager)
  {
    _uiManager = uiManager;
    _uiManager.onCancelUI += OnCancelUI;

    _startLocalScale = transform.localScale;
    _startFlashLocalScale = _flash.localScale;
    _startCrownLocalScale = _crown.transform.localScale;
    _grownLocalScale = _startLocalScale.WithXY(_startLocalScale.xy() * _growMultiplier);
    _appearLocalScale = _startLocalScale.WithXY(_startLocalScale.xy() * _appearMultiplier);

    transform.position = transform.position.WithXY(_uiManager.uiWorld.competitive.omnibeastStarDestination.position.xy());
    _crown.gameObject.SetActive(false);
    _glow.gameObject.SetActive(false);
    _flash.gameObject.SetActive(false);
    _rays.gameObject.SetActive(false);
    _particles.gameObject.SetActive(false);
  }

  public void GlowAppear(BaseDurational.Duration duration)
  {
    _glow.gameObject.SetActive(true);
    _glowAppearTween.Start(duration, 0, 1);
    // The whole effect starts at zero scale, and the glow tween scales it up to the appear size.
    transform.localScale = Vector3.zero;
  }

  public void CrownAppear(BaseDurational.Duration duration)
  {
    _crown.gameObject.SetActive(true);
    _crownAlphaAppearTween.Start(duration, 0, 1);
    _crownSizeAppearTween.Start(duration, 0, 1);
    _crown.SetAlpha(0);
    _crown.transform.localScale = Vector3.zero;
    _particles.gameObject.SetActive(true);
    _particles.Play();
  }

  public void Grow(BaseDurational.Duration duration)
  {
    _growTween.Start(duration, 0, 1);
  }

  public void ShowRays()
  {
    _rays.gameObject.SetActive(true);
  }

  public void FadeOutRays(BaseDurational.Duration duration)
  {
    _fadeOutRaysTween.Start(duration, 0, 1);
  }

  public void Shrink(BaseDurational.Duration duration)
  {
    _shrinkTween.Start(duration, 0, 1);
  }

  public void FollowStar(Star star)
  {
    _maybeStarToFollow = star;
    star.SetAlpha(0);
    // Reads the current rate each time, so repeated calls multiply it again.
    _particles.SetConstantEmissionRate(_particles.emission.rateOverTime.constant * _particleEmissionMultiplier);
  }

  public void Flash(BaseDurational.Duration duration, Action onMidFlash)
  {
    // Splits the flash into two halves that keep the scaled flag; for example, 0.8 s becomes 0.4 s
    // in and 0.4 s out.
    var halfDuration = new BaseDurational.Duration(duration.duration * 0.5f, duration.scaled);
    // At mid-flash, with the flash at full size, the crown and glow are hidden, the out half
    // starts and the caller's callback runs.
    _flashInTween.onTweenEndOnce += () =>
    {
      // hide crown and glow
      _crown.gameObject.SetActive(false);
      _glow.gameObject.SetActive(false);
      _flashOutTween.Start(halfDuration, 0, 1);
      onMidFlash();
    };
    _flashInTween.Start(halfDuration, 0, 1);

    _flash.gameObject.SetActive(true);
    _flash.localScale = Vector3.zero;

    _particles.Stop();
  }

  void Update()
  {
    if (_glowAppearTween.running)
    {
      var t = _glowAppearTween.Update();
      transform.localScale = Vector3.Lerp(Vector3.zero, _appearLocalScale, t);
    }

    if (_crownAlphaAppearTween.running)
    {
      var t = _crownAlphaAppearTween.Update();
      _crown.SetAlpha(t);
    }

    if (_crownSizeAppearTween.running)
    {
      var t = _crownSizeAppearTween.Update();
      _crown.transform.localScale = Vector2.Lerp(Vector3.zero, _startCrownLocalScale, t);
    }

    if (_growTween.running)
    {
      var t = _growTween.Update();
      transform.localScale = Vector3.Lerp(_appearLocalScale, _grownLocalScale, t);
    }

    if (_shrinkTween.running)
    {
      var t = _shrinkTween.Update();
      // Runs from the grown scale back toward the start scale.
      transform.localScale = Vector3.Lerp(_grownLocalScale, _startLocalScale, t);
    }

    if (_flashInTween.running)
    {
      var t = _flashInTween.Update();
      _flash.transform.localScale = Vector3.Lerp(Vector3.zero, _startFlashLocalScale, t);
    }

    if (_flashOutTween.running)
    {
      var t = _flashOutTween.Update();
      _flash.transform.localScale = Vector3.Lerp(_startFlashLocalScale, Vector3.zero, t);
    }

    if (_fadeOutRaysTween.running)
    {
      var t = _fadeOutRaysTween.Update();
      _rays.SetAlpha(1 - t);
    }
  }

  void LateUpdate()
  {
    // Null until FollowStar is called, so until then the effect stays where Init put it.
    if (_maybeStarToFollow != null)
    {
      transform.position = transform.position.WithXY(_maybeStarToFollow.transform.position.xy());
      // the star stays at 0 alpha, so its sprite stays hidden while it keeps moving
    }
  }

  void OnDestroy()
  {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  void OnCancelUI()
  {
    _uiManager.ChangeDuration(_glowAppearTween);
    _uiManager.ChangeDuration(_crownAlphaAppearTween);
    _uiManager.ChangeDuration(_crownSizeAppearTween);
    _uiManager.ChangeDuration(_growTween);
    _uiManager.ChangeDuration(_shrinkTween);
    _uiManager.ChangeDuration(_flashInTween);
    _uiManager.ChangeDuration(_flashOutTween);
    _uiManager.ChangeDuration(_fadeOutRaysTween);
  }
}
