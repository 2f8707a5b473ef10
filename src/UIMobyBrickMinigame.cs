/*
 * Runs the moby brick minigame as a timed sequence. The shadow scales up and can be moved, then it
 * locks, the moby brick drops onto it and damages nearby beasts, and the brick bounces to its
 * final position. Init must run before StartMinigame, because it stores the manager, the brick and
 * the landing point, and it hooks the drop-end callback that applies damage. The coroutine only
 * starts tweens and waits; Update advances each running tween every frame and applies it to the
 * shadow scale or the brick position. EndMinigame cancels all tweens, removes the trail and tells
 * the game flow that the minigame has ended.
 */
using System.Collections;
using UnityEngine;

public class UIMobyBrickMinigame : MonoBehaviour
{
  public MobyBrickShadowMovement _shadow;
  public float _moveShadowDuration;
  public float _dropMobyBrickDuration;
  public float _bounceMobyBrickDuration;
  public float _scaleShadowDuration;
  public float _splashDuration;
  public Vector3 _initialShadowScale;
  public Vector3 _finalShadowScale;
  /// <summary>
  /// Height above the shadow's final position where the drop starts, added on Y only.
  /// </summary>
  public float _mobyBrickDropHeight;

  [Header("Internal")]
  public MobyBrickManager _mobyBrickManager;
  public UIBeast _mobyBrick;
  public Vector3 _finalWorldPosition;
  public ManualTween _scaleShadowTween;
  public ManualTween _dropMobyBrickTween;
  public ManualTween _bounceMobyBrickTween;
  public bool _gamePlayed;
  public Vector3 _currentWorldPosition;
  public ParabolicCurve _trajectory;
  /// <summary>
  /// Apex height of the bounce curve passed to ParabolicCurve.
  /// </summary>
  public float _jumpHeight;
  public Coroutine _mobyBrickMinigameRoutine;
  /// <summary>
  /// Configured gain of the falling-yell sound, read when the drop is set up; during the drop the
  /// playing gain rises from 0.1 to this value.
  /// </summary>
  public float _yellGain;

  public void Init(MobyBrickManager mobyBrickManager, UIBeast mobyBrick, Vector3 finalWorldPosition)
  {
    _mobyBrickManager = mobyBrickManager;
    _mobyBrick = mobyBrick;
    _finalWorldPosition = finalWorldPosition;

    _shadow.transform.localScale = _initialShadowScale;

    _mobyBrickManager.CreateMobyBrickFallingTrail(_mobyBrick.transform);

    // Damage is applied when the drop tween ends, together with the start of the splash, and not
    // when the coroutine resumes after its wait.
    _dropMobyBrickTween.onTweenEndOnce += () =>
    {
      _shadow.Splash(GameManager.instance.uiManager.UnscaledT(_splashDuration));
      GetDamagedBeasts();
    };

    _gamePlayed = false;
  }

  public void StartMinigame()
  {
    GameManager.instance.uiManager.AddShowableEvent(new CompleteMobyBrickMinigameShowableEvent(_mobyBrick, _mobyBrick.beast, _finalWorldPosition));
    GameManager.instance.SetState(GameManager.State.LegendaryMinigame);

    _mobyBrickMinigameRoutine = StartCoroutine(MobyBrickMinigame());

    _gamePlayed = true;
  }

  public bool HasGameBeenPlayed()
  {
    return _gamePlayed;
  }

  void Update()
  {
    if (_scaleShadowTween.running)
    {
      var t = _scaleShadowTween.Update();
      _shadow.transform.localScale = Vector3.Lerp(_initialShadowScale, _finalShadowScale, t);
    }

    if (_dropMobyBrickTween.running)
    {
      var t = _dropMobyBrickTween.Update();
      _mobyBrick.transform.position = Vector3.Lerp(_shadow.GetShadowFinalPosition() + Vector3.zero.WithY(_mobyBrickDropHeight), _shadow.GetShadowFinalPosition(), t);

      GameManager.instance.sfxManager.SetPlayingSoundGain("MobyBrickFallingYell", Mathf.Lerp(0.1f, _yellGain, t));
    }

    if (_bounceMobyBrickTween.running)
    {
      var t = _bounceMobyBrickTween.Update();
      _mobyBrick.transform.position = _currentWorldPosition.xy() + _trajectory.GetPosition(t);
    }
  }

  IEnumerator MobyBrickMinigame()
  {
    _scaleShadowTween.Start(_scaleShadowDuration, 0, 1);
    _shadow.UnlockShadow(GameManager.instance.uiManager.UnscaledT(_moveShadowDuration));

    // Waits for the sum of both durations even though scaling and movement begin together; for
    // example, a 1 s scale and a 3 s move lock the shadow after 4 s.
    yield return new WaitForSeconds(_scaleShadowDuration + _moveShadowDuration);
    _shadow.LockShadow();
    GameManager.instance.sfxManager.PlayDefinitionWithName("MobyBrickLock");
    _yellGain = GameManager.instance.sfxManager.GetDefinitionWithName("MobyBrickFallingYell").gain;
    // The yell starts at gain 0.1 so that Update can ramp it up with the drop tween.
    GameManager.instance.sfxManager.PlayDefinitionWithName("MobyBrickFallingYell", 0.1f);

    yield return new WaitForSeconds(1f);
    _dropMobyBrickTween.Start(_dropMobyBrickDuration, 0, 1);

    yield return new WaitForSeconds(_dropMobyBrickDuration);
    BounceMobyBrick();
    GameManager.instance.sfxManager.StopSoundEffect("MobyBrickFalling");
    GameManager.instance.sfxManager.StopSoundEffect("MobyBrickFallingYell");

    GameManager.instance.sfxManager.PlayDefinitionWithName("MobyBrickExplosion");
    GameManager.instance.sfxManager.PlayDefinitionWithName("MobyBrickBounce");

    // The splash already began when the drop tween ended, so this wait covers the bounce and the
    // splash before ending.
    yield return new WaitForSeconds(_bounceMobyBrickDuration + _splashDuration);
    EndMinigame();

    yield return null;
  }

  void GetDamagedBeasts()
  {
    var selectableBeasts = GameManager.instance.beastModel.GetSelectableBeasts();
    foreach (var otherBeast in selectableBeasts)
    {
      var uiOtherBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(otherBeast);
      // The moby brick itself is skipped, so it never damages itself.
      if (uiOtherBeast != _mobyBrick)
      {
        // A beast within 50 units of the inner shadow, with Z flattened to 0, loses its entire
        // population and goes extinct. Otherwise, if its collision rect overlaps the outer shadow,
        // it loses only mobyBrickDamage. For example, a beast 30 units away is wiped out, while
        // one 80 units away with overlapping rects takes the fixed damage.
        if (Vector3.Distance(_shadow.GetInnerShadowRectTransform().transform.position.WithZ(0), uiOtherBeast.GetCollisionRect().transform.position.WithZ(0)) < 50f)
        {
          uiOtherBeast.DecrementFromMobyBrick(otherBeast.pop);
          var extinct = otherBeast.Decrease(otherBeast.pop);
          uiOtherBeast.MakeExtinct();
          GameManager.instance.uiManager.UpdateScoreDisplay(-extinct, otherBeast.element);
        }
        else if (GetWorldSpaceRect(_shadow.GetOuterShadowRectTransform()).Overlaps(GetWorldSpaceRect(uiOtherBeast.GetCollisionRect())))
        {
          uiOtherBeast.DecrementFromMobyBrick(_mobyBrickManager.mobyBrickDamage);
          var indexModification = otherBeast.Decrease(_mobyBrickManager.mobyBrickDamage);
          GameManager.instance.uiManager.UpdateScoreDisplayAndBeast(-indexModification, otherBeast.element, uiOtherBeast, false, false, false);
        }
      }
    }
  }

  Rect GetWorldSpaceRect(RectTransform rt)
  {
    // Moves the local rect's size and centre into world space, so that Overlaps can compare rects
    // from different RectTransforms.
    var cornered = rt.rect;
    cornered.size = rt.TransformVector(cornered.size);
    cornered.center = rt.TransformPoint(rt.rect.center);
    return cornered;
  }

  void BounceMobyBrick()
  {
    _currentWorldPosition = _mobyBrick.transform.position;
    // The curve holds only the XY offset from the start to the landing point, and Update adds it
    // back onto the stored start position each frame.
    _trajectory = new ParabolicCurve(_finalWorldPosition.xy() - _currentWorldPosition.xy(), _jumpHeight);
    // When the bounce ends, the brick is set exactly on the final position with no rotation.
    _bounceMobyBrickTween.onTweenEnd += () =>
    {
      _mobyBrick.transform.position = _finalWorldPosition;
      _mobyBrick.transform.localRotation = Quaternion.identity;
    };
    _bounceMobyBrickTween.Start(_bounceMobyBrickDuration, 0, 1);
  }

  void EndMinigame()
  {
    // The null check covers a call made before StartMinigame has stored a routine.
    if (_mobyBrickMinigameRoutine != null)
    {
      StopCoroutine(_mobyBrickMinigameRoutine);
    }

    _scaleShadowTween.Cancel();
    _dropMobyBrickTween.Cancel();
    _bounceMobyBrickTween.Cancel();

    _mobyBrickManager.DestroyMobyBrickTrail();
    GameManager.instance.gameFlowManager.MinigameEnded();
  }
}
