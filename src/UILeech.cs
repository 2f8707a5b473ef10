/*
 * Animates a leech through a fixed series of states. It flies from the guardian to the loser beast
 * while growing, gorges, flies to the winner beast, disgorges, then flies off screen while
 * shrinking. Init must run first because it creates the animator instance and subscribes to the
 * cancel event. Each fly method sets a quadratic Bezier path and starts _movementTween, which
 * Update follows and which returns the state to Idle when it finishes. Sound cues on the first
 * flight come from one-shot ManualTimers kept in _timers, which are updated each frame and pruned
 * once finished.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILeech : MonoBehaviour {
  public enum State {
    Idle,
    FlyingToLoserBeast,
    Gorging,
    FlyingToWinnerBeast,
    Disgorging,
    FlyingOffScreen,
  }

  public Animator _leechAnimationPrefab;
  public Transform _leechContainer;
  public Transform _mouthTransform;
  public Vector2 _beastOffset;
  public Vector2 _exitOffset;
  public float _flyHeight;
  public float _splatRealTimeInLeechLifeIntroSplat;
  public AnimationCurve _growCurve;
  public AnimationCurve _shrinkCurve;
  
  public ManualTween _movementTween;
  public List<ManualTimer> _timers;

  public UIWorldGuardian _uiGuardian;
  public UIBeast _loserBeast;
  public UIBeast _winnerBeast;
  public int _scoreChange;

  public Animator _leechAnimation;
  public State _state;
  public BezierCurve _curve;

  UIManager _uiManager;
  SfxManager _sfxManager;

  public Vector3 mouthPosition {
    get { return _mouthTransform.position; }
  }

  public void Init(UIManager uiManager, SfxManager sfxManager, UIWorldGuardian uiGuardian, UIBeast loserBeast, UIBeast winnerBeast, int scoreChange) {
    _uiManager = uiManager;
    _sfxManager = sfxManager;
    _uiGuardian = uiGuardian;
    _loserBeast = loserBeast;
    _winnerBeast = winnerBeast;
    _scoreChange = scoreChange;
    _uiManager.onCancelUI += OnCancelUI;

    // Passing worldPositionStays: false keeps the prefab's local placement under the container.
    _leechAnimation = Instantiate(_leechAnimationPrefab, _leechContainer, worldPositionStays: false);
  }

  public void FlyToLoserBeast(float duration) {
    _state = State.FlyingToLoserBeast;
    // Starts at zero size so the grow curve can scale it up during the first flight.
    transform.SetXYScale(0);
    _sfxManager.PlayDefinitionWithName("LeechLifeIntroFire");
    Vector3 start = _uiGuardian.spikeyBits.transform.position.WithZ(transform.position.z);
    Vector3 end = OffsetEnd(start, _loserBeast.transform.position).WithZ(transform.position.z);
    FlyBetween(start, end, duration);
    _leechAnimation.Play("idle");

    var giggleTimer = new ManualTimer();
    giggleTimer.onTimerEndOnce += () => {
      _sfxManager.PlayDefinitionWithName("LeechLifeIntroGiggle");
    };
    // The giggle plays halfway through the flight.
    giggleTimer.Start(duration * 0.5f);

    var sploshTimer = new ManualTimer();
    sploshTimer.onTimerEndOnce += () => {
      _sfxManager.PlayDefinitionWithName("LeechLifeIntroSplat");
    };
    // The splat sound starts _splatRealTimeInLeechLifeIntroSplat before arrival: a duration of 1
    // with 0.3 gives 0.7, and if that value exceeds the duration the sound starts at once.
    sploshTimer.Start(Mathf.Max(0, duration - _splatRealTimeInLeechLifeIntroSplat));

    _timers.Add(giggleTimer);
    _timers.Add(sploshTimer);
  }

  public void Gorge() {
    _state = State.Gorging;
    _leechAnimation.Play("gorge");
    _sfxManager.PlayDefinitionWithName("LeechLifeLeechEating");
  }

  public void FlyToWinnerBeast(float duration) {
    _state = State.FlyingToWinnerBeast;
    // Starts from wherever the leech currently is, which after the first flight is its end point
    // near the loser beast.
    Vector3 start = transform.position;
    Vector3 end = OffsetEnd(start, _winnerBeast.transform.position).WithZ(transform.position.z);
    FlyBetween(start, end, duration);
    _leechAnimation.Play("full");
    _sfxManager.PlayDefinitionWithName("LeechLifeLeechMove");
  }

  public void Disgorge() {
    _state = State.Disgorging;
    _leechAnimation.Play("disgorge");
    _sfxManager.PlayDefinitionWithName("LeechLifeLeechVom");
  }

  public void FlyOffScreen(float duration) {
    _state = State.FlyingOffScreen;

    Vector3 start = transform.position;
    Vector3 end = start + (Vector3)_exitOffset;
    FlyBetween(start, end, duration);
    _leechAnimation.Play("idle");
    _sfxManager.PlayDefinitionWithName("LeechLifeLeechMoveEnd");
  }

  void Update() {
    if (_movementTween.running) {
      float t = _movementTween.Update();
      transform.position = _curve.GetPosition(t);
      transform.rotation = _curve.Get2DRotation(t);
      float scale = 1;
      // Only the first and final flights change size; the middle flight keeps a scale of 1.
      if (_state == State.FlyingToLoserBeast) {
        scale = _growCurve.Evaluate(t);
      } else if (_state == State.FlyingOffScreen) {
        scale = _shrinkCurve.Evaluate(t);
      }
      transform.SetXYScale(scale);
      // Checked after Update so the state returns to Idle on the frame the tween completes.
      if (!_movementTween.running) {
        _state = State.Idle;
      }
    }
    foreach (var timer in _timers) {
      timer.Update();
    }
    // The list is rebuilt only when some timer has finished, so it is left alone on most frames.
    if (_timers.Any(t => !t.running)) {
      _timers = _timers.Where(t => t.running).ToList();
    }
  }

  void OnDestroy() {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  void FlyBetween(Vector3 start, Vector3 end, float duration) {
    // fly between start and end positions, in an arc of height above the start and end positions at the midpoint
    float maxHeight = Mathf.Max(start.y, end.y) + _flyHeight;
    // The control point sits midway in x and _flyHeight above the higher endpoint: start (0,0) and
    // end (4,2) with a height of 1 give (2,3).
    Vector3 midPoint = new Vector3((start.x + end.x) * 0.5f, maxHeight, start.z);

    // use a quadratic bezier curve to achieve this
    _curve = new BezierCurve(start, end, midPoint);
    _movementTween.Start(duration);
  }

  Vector3 OffsetEnd (Vector3 start, Vector3 end) {
    // Mirrors the offset's x when the target lies left of the start, so the horizontal offset
    // flips with the direction of travel: an offset of (2,1) becomes (-2,1).
    if (end.x > start.x) {
      return end + (Vector3)_beastOffset;
    } else {
      return end + (((Vector3)_beastOffset).WithX(-_beastOffset.x));
    }
  }

  void OnCancelUI() {
    // The movement tween and every pending sound timer are passed to ChangeDuration.
    _uiManager.ChangeDuration(_movementTween);
    foreach (var timer in _timers) {
      _uiManager.ChangeDuration(timer);
    }
  }
}
