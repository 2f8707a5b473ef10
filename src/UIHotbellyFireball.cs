/*
 * Flies a fireball from a source to a target along a parabola, growing it in flight. It then runs
 * a shrinking flash on the hit beast before destroying both. Init supplies the managers, and Fire
 * sets up the flight and returns its duration. Update raises onFinished at landing. StartFlash
 * starts the flash, and the flash's end sets finished, which triggers destruction.
 */
using UnityEngine;

public class UIHotbellyFireball : MonoBehaviour
{
  public float _flyHeight;
  public float _minDuration;
  public float _speed;

  public float _expandDuration;
  public AnimationCurve _expandAnimationCurve;

  public delegate void OnFinished();
  public event OnFinished onFinished;

  [Header("Internal")]
  public UIManager _uiManager;
  public HotbellyManager _hotbellyManager;

  private Vector2 _sourcePosition;
  private Vector2 _targetPosition;
  private ManualTween _moveTween;
  private ManualTween _expandTween;
  private ManualTween _shrinkTween;
  private Vector3 _scale;

  private ParabolicCurve _parabolicCurve;

  private bool _finished = false;
  public bool finished { get { return _finished; } }

  private Transform _flash;

  public void Init(UIManager uiManager, HotbellyManager hotbellyManager)
  {
    _uiManager = uiManager;
    _hotbellyManager = hotbellyManager;
    _uiManager.onCancelUI += OnCancelUI;
  }

  /// <summary>
  /// The current local scale is taken as full size, then the fireball is shrunk to zero so it
  /// expands out of the source.
  /// </summary>
  public float Fire(Vector2 sourcePosition, Vector2 targetPosition)
  {
    _sourcePosition = sourcePosition;
    _targetPosition = targetPosition;
    _scale = transform.localScale;
    transform.position = transform.position.WithXY(_sourcePosition);

    _moveTween = new ManualTween();
    _expandTween = new ManualTween();
    _shrinkTween = new ManualTween();

    SetScale(0f);
    ComputeParabolicCurve();
    var duration = GetDuration();

    _moveTween.Start(duration, 0f, 1f);
    // Expansion is capped at the flight time so the fireball reaches full size no later than
    // impact.
    _expandTween.Start(Mathf.Min(_expandDuration, duration), 0f, 1f);

    GameManager.instance.sfxManager.PlayDefinitionWithName("HotbellyFed", 1f);
    GameManager.instance.sfxManager.PlayDefinitionWithName("HotbellyFireLoop", 1.0f);

    return duration;
  }

  /// <summary>
  /// Must follow Fire, which creates the shrink tween; the flash scale goes from 1 to 0 over the
  /// given duration.
  /// </summary>
  public void StartFlash(UIBeast uiBeast, float duration)
  {
    _flash = _hotbellyManager.CreateHotbellyFireballFlash(uiBeast.transform).transform;
    _shrinkTween.Start(duration, 1f, 0f);
  }

  private void Update()
  {
    if (_moveTween.running)
    {
      float t = _moveTween.Update();
      // The curve gives an offset that is added to the source; only x and y change, so the
      // fireball keeps its z.
      Vector2 target = _sourcePosition + _parabolicCurve.GetPosition(t);
      transform.position = transform.position.WithXY(target);

      // The move tween ended during this Update, so the landing work runs once: the fireball
      // vanishes, the loop sound stops and listeners are told.
      if (!_moveTween.running)
      {
        _expandTween.Cancel(false);
        SetScale(0f);
        GameManager.instance.sfxManager.PlayDefinitionWithName("HotbellyFireHit", 1f);
        GameManager.instance.sfxManager.StopSoundEffect("HotbellyFireLoop", -1f);
        if (onFinished != null)
          onFinished();
      }
    }

    if (_expandTween.running)
    {
      SetScale(_expandTween.Update());
    }

    if (_shrinkTween.running)
    {
      _flash.localScale = Vector3.one * _shrinkTween.Update();

      // Setting finished here makes the block below destroy the flash and the fireball in this
      // same frame.
      if (!_shrinkTween.running)
      {
        _finished = true;
      }
    }

    if (_finished)
    {
      Destroy(_flash.gameObject);
      Destroy(gameObject);
    }
  }

  void OnDestroy()
  {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  private void ComputeParabolicCurve()
  {
    _parabolicCurve = new ParabolicCurve(_targetPosition - _sourcePosition, _flyHeight);
  }

  /// <summary>
  /// Flight time is distance over speed but never under _minDuration, then passed through T. For
  /// example, 600 units at speed 300 gives 2, while 100 units gives 0.33 and is raised to a
  /// _minDuration of 0.5.
  /// </summary>
  private float GetDuration()
  {
    float distance = (_targetPosition - _sourcePosition).magnitude;
    float time = Mathf.Max(_minDuration, distance / _speed);
    return GameManager.instance.uiManager.T(time);
  }

  private void SetScale(float t)
  {
    // The expand curve shapes growth by mapping t to a fraction of the captured scale.
    transform.localScale = Vector3.Lerp(Vector3.zero, _scale, _expandAnimationCurve.Evaluate(t));
  }

  private void OnCancelUI()
  {
    _uiManager.ChangeDuration(_moveTween);
    _uiManager.ChangeDuration(_expandTween);
    _uiManager.ChangeDuration(_shrinkTween);
  }
}
