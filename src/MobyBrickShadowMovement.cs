/*
 * Moves a shadow around its parent rectangle by device tilt until it is locked, then can play a
 * splash that fades layered renderers. Start leaves the shadow locked with the moving graphic
 * showing. UnlockShadow lets Update read the accelerometer, add a small random jitter and clamp
 * the shadow's box inside the parent's rect. LockShadow freezes it and swaps to the locked
 * graphic. Splash then hides that graphic and runs the splash tween, which Update turns into alpha
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine.UI;

public class MobyBrickShadowMovement : MonoBehaviour
{
  public ScreenOrientation _currentOrientation;
  public GameObject _movingShadow;
  public GameObject _lockedShadow;
  public RectTransform _innerRectTransform;
  public RectTransform _outerRectTransform;
  public bool _locked = false;
  public List<SVGRenderer> _splashRenderers;
  public List<SVGRenderer> _rippleRenderers;
  public GameObject _splash;
  public float _movementScalar;
  [Header("Internal")]
  public ManualTween _splashTween;
  public float _tensionScalar;
  public float _xMax;
  public float _yMax;
  public float _xMin;
  public float _yMin;
  public float _width;
  public float _height;

  /// <summary>
  /// World position of the shadow as it stands now, which is wherever tilt left it when it was
  /// locked.
  /// </summary>
  public Vector3 GetShadowFinalPosition()
  {
    return transform.position;
  }

  public void LockShadow()
  {
    _movingShadow.SetActive(false);
    _lockedShadow.SetActive(true);
    _locked = true;
  }

  public void UnlockShadow(BaseDurational.Duration duration)
  {
    _movingShadow.SetActive(true);
    _lockedShadow.SetActive(false);
    _locked = false;
  }

  public RectTransform GetInnerShadowRectTransform()
  {
    return _innerRectTransform;
  }

  public RectTransform GetOuterShadowRectTransform()
  {
    return _outerRectTransform;
  }

  /// <summary>
  /// Alphas start at zero so the splash layers appear one by one as the tween advances in Update.
  /// </summary>
  public void Splash(BaseDurational.Duration duration)
  {
    _lockedShadow.SetActive(false);
    _splash.SetActive(true);
    // Copies the shadow's local position, which lines up only when the splash shares the shadow's
    // parent.
    _splash.transform.localPosition = transform.localPosition;
    _splashRenderers.ForEach(renderer => {
      renderer.SetAlpha(0f);
    });
    _splashTween.Start(duration, 0f, 1f);
  }

  private void Start()
  {
    if (SystemInfo.supportsAccelerometer)
    {
      // Orientation is captured once here and reapplied on every unlocked frame, so tilting the
      // device to steer does not rotate the screen.
      _currentOrientation = Screen.orientation;
    }
    _movingShadow.SetActive(true);
    _lockedShadow.SetActive(false);
    _splash.SetActive(false);
    // Starts locked, so the shadow stays still until UnlockShadow is called.
    _locked = true;
    // Size of the shadow's own rect, used to keep its whole box inside the bounds and not just its
    // centre.
    _width = transform.GetRectTransform().rect.width;
    _height = transform.GetRectTransform().rect.height;

    // Get the four corners so a shadow can never move out of bounds
    _xMin = transform.parent.GetRectTransform().rect.xMin;
    _xMax = transform.parent.GetRectTransform().rect.xMax;
    _yMin = transform.parent.GetRectTransform().rect.yMin;
    _yMax = transform.parent.GetRectTransform().rect.yMax;
  }

  private void Update()
  {
    if (SystemInfo.supportsAccelerometer)
    {
      if (!_locked)
      {
        Screen.orientation = _currentOrientation;

        // Without Z to need to remove for calculations, and the Input.acceleration's Z does not need to be Time.deltaTime'd
        transform.localPosition += Input.acceleration.WithZ() * _movementScalar * Time.deltaTime;

        // Constant shake to make it look like its moving even if they are very still
        transform.localPosition += Vector3.zero.WithXY(Random.insideUnitCircle) * 5f;

        // Each check treats localPosition as the centre of a width by height box; e.g. width 40
        // and xMin -200 means x can go no lower than -180. Clamping runs after the jitter, so
        // neither tilt nor shake can push the box out.
        if (transform.localPosition.x - _width / 2 < _xMin)
        {
          transform.localPosition = transform.localPosition.WithX(_xMin + _width / 2);
        }
        if (transform.localPosition.x + _width / 2 > _xMax)
        {
          transform.localPosition = transform.localPosition.WithX(_xMax - _width / 2);
        }
        if (transform.localPosition.y - _height / 2 < _yMin)
        {
          transform.localPosition = transform.localPosition.WithY(_yMin + _height / 2);
        }
        if (transform.localPosition.y + _height / 2 > _yMax)
        {
          transform.localPosition = transform.localPosition.WithY(_yMax - _height / 2);
        }
      }
    }

    if (_splashTween.running)
    {
      // Every renderer whose index i is at most value × 20 ends this loop at alpha 1 − value. With
      // value 0.1, renderers 0 to 2 show at 0.9 while later ones stay hidden, and by value 1 every
      // shown one has faded back to 0.
      float value = _splashTween.Update();
      for (int i = 0; i < _splashRenderers.Count; ++i)
      {
        if (value * 10f >= i)
        {
          _splashRenderers[i].SetAlpha(1f);
        }
        if (value * 20f >= i)
        {
          _splashRenderers[i].SetAlpha(1f - value);
        }
      }

      _rippleRenderers.ForEach(renderer => {
        renderer.SetAlpha(1f - value);
      });
    }
  }
}
