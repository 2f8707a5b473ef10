/*
 * Runs a scrolling star field whose stars travel between a minimum and a maximum position and
 * speed up or slow down on command. Awake sets a base speed of 100. InitialiseStars starts each
 * star toward the maximum y and hooks a respawn near the minimum whenever a star arrives. While
 * the accelerate or decelerate tween runs, Update ramps the shared speed. Each time that tween
 * advances more than 0.1, every star is retargeted from where it is, so the new speed takes effect
 * mid-flight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MobyBrickStarField : MonoBehaviour
{

  public List<StarField> _stars;
  public Vector3 _slowSize;
  public Vector3 _streakingSize;
  public Vector2 _minimumPosition;
  public Vector2 _maximumPosition;
  public float _maxSpeed;
  public ManualTween _accelerateTween;
  public ManualTween _decelerateTween;
  /// <summary>
  /// Per-star state: the transform that is moved, the tween driving it, and the start and target it
  /// is lerped between.
  /// </summary>
  [Serializable]
  public class StarField
  {
    public Transform star;
    private Vector3 startPosition;
    public ManualTween starTween;
    private Vector3 targetPosition;
    public Vector3 StartPosition
    {
      get { return startPosition; }
      set { startPosition = value; }
    }
    public Vector3 TargetPosition
    {
      get { return targetPosition; }
      set { targetPosition = value; }
    }
  }
  public float _currentSpeed;

  public float _lastUpdate;

  public void InitialiseStars()
  {
    _stars.ForEach(star => {
      star.StartPosition = star.star.localPosition;
      star.TargetPosition = star.StartPosition.WithY(_maximumPosition.y);
      // Duration is distance over speed; e.g. a star at y -200 heading to y 300 at speed 100 takes
      // 5.
      star.starTween.Start(Vector3.Distance(star.StartPosition, star.TargetPosition) / _currentSpeed, 0f, 1f);
      star.starTween.onTweenEnd += () => {
        // On arrival the star reappears at a random x in the band, near the minimum y with up to
        // 50 of jitter, then heads back to the maximum y at the current speed.
        star.star.localPosition = new Vector3(UnityEngine.Random.Range(_minimumPosition.x, _maximumPosition.x), _minimumPosition.y + UnityEngine.Random.Range(-50f, 50f), 0f);
        star.StartPosition = star.star.localPosition;
        star.TargetPosition = star.StartPosition.WithY(_maximumPosition.y);
        star.starTween.Start(Vector3.Distance(star.StartPosition, star.TargetPosition) / _currentSpeed, 0f, 1f);
      };
    });

    _decelerateTween.onTweenEnd += () => {
      // Once deceleration completes, every star tween is cancelled.
      _stars.ForEach(star => star.starTween.Cancel(false));
    };
  }

  public void AccelerateStars(BaseDurational.Duration duration)
  {
    _accelerateTween.Start(duration, 0f, 1f);
    // Resetting _lastUpdate means the first retarget happens once the new tween passes 0.1.
    _lastUpdate = 0f;
  }

  public void DecelerateStars(BaseDurational.Duration duration)
  {
    _decelerateTween.Start(duration, 0f, 1f);
    _lastUpdate = 0f;
  }

  public void FlipDirection()
  {
    // Swapping the ends reverses travel for targets and respawns set after this call; tweens
    // already running keep their old targets until they are retargeted.
    Vector2 minTemp = _minimumPosition;
    _minimumPosition = _maximumPosition;
    _maximumPosition = minTemp;
  }

  private void Awake()
  {
    GameManager.instance.uiManager.onCancelUI += OnCancelUI;

    transform.localScale = Vector3.one;
    _currentSpeed = 100f;
  }

  private void Update()
  {
    _stars.ForEach(star => {
      if (star.starTween.running)
      {
        float stageValue = star.starTween.Update();
        star.star.localPosition = Vector3.Lerp(star.StartPosition, star.TargetPosition, stageValue);
      }
    });

    if (_accelerateTween.running)
    {
      float value = _accelerateTween.Update();
      _currentSpeed = Mathf.Lerp(0f, _maxSpeed, value);

      // Retargets at most about ten times per tween instead of every frame, since each call
      // restarts every star's tween.
      if (value - _lastUpdate > .1f)
      {
        WarpSpeed(_currentSpeed);
        _lastUpdate = value;
      }
    }

    if (_decelerateTween.running)
    {
      float value = _decelerateTween.Update();
      // Speed falls from _maxSpeed to 0, so the later retargets use ever longer durations.
      _currentSpeed = Mathf.Lerp(_maxSpeed, 0f, value);

      if (value - _lastUpdate > .1f)
      {
        WarpSpeed(_currentSpeed);
        _lastUpdate = value;
      }
    }
  }

  private void OnDestroy()
  {
    if (GameManager.instance.uiManager != null)
    {
      GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }
  }

  private void WarpSpeed(float speed)
  {
    _stars.ForEach(star => {
      // A zero speed would put a zero divisor in the duration, so stars are left alone then. The
      // random 50 of spread in the target y keeps stars from arriving in a line.
      if (speed > 0f)
      {
        star.starTween.Cancel(false);
        star.StartPosition = star.star.localPosition;
        star.TargetPosition = star.StartPosition.WithY(_maximumPosition.y + UnityEngine.Random.Range(-50f, 50f));
        star.starTween.Start(Vector3.Distance(star.StartPosition, star.TargetPosition) / speed, 0f, 1f);
      }
    });
  }

  private void OnCancelUI()
  {
    // Both ramp tweens are passed to the UI manager's ChangeDuration when a UI cancel fires.
    GameManager.instance.uiManager.ChangeDuration(_accelerateTween);
    GameManager.instance.uiManager.ChangeDuration(_decelerateTween);
  }
}
