/*
 * Moves a firefly sprite between the selectable beasts along random Bezier paths. It also lets the
 * game script moves for selecting a beast, guiding stars down and travelling to the stars. Update
 * dispatches on _state: Pathing and Hovering alternate by themselves and re-pick the current beast
 * every frame, while the other states are entered only through the public calls. Every move is
 * built by SetDestination, which rebuilds curves and curveLengths, and is then played by SetTime
 * with a 0..1 progress value. Beasts are drawn from a shuffled bag, and game events refill the bag
 * and restart the cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ScanSelectSprite : MonoBehaviour
{
  /// <summary>
  /// Pathing and Hovering form the autonomous loop. Selecting, GuidingDown and TravelToStars are
  /// entered by outside calls, and NotActive does nothing per frame.
  /// </summary>
  public enum State
  {
    Pathing,
    
    Hovering,
    
    NotActive,
    
    Selecting,
    
    GuidingDown,
    
    TravelToStars,
  }

  public float alpha;
  public float travelTime = 1;
  public float timeAtBeast = 2;
  public float timeToReturnForSelecting = 0.2f;
  public ParticleSystem particles;
  public AnimationCurve movementSpeedToAnimSpeed;
  /// <summary>
  /// Scales travel and hover speed by turn number. Durations are divided by it, so a value of 2
  /// halves them; the default is a flat 1 from turn 0 to 24.
  /// </summary>
  public AnimationCurve speedAcrossTurns = new AnimationCurve(new Keyframe(0, 1), new Keyframe(24, 1));
  public Animator fireflyAnim;

  /// <summary>
  /// These are consecutive path segments. curveLengths holds each segment's share of SetTime's 0..1
  /// progress, and SetDestination always makes the shares sum to 1.
  /// </summary>
  public List<BezierCurve> curves;
  public List<float> curveLengths;
  public float startTime;
  public Vector3 startPos;

  /// <summary>
  /// These are the random offset ranges around a beast, used when SetDestination targets a UIBeast,
  /// so hovering never sits exactly on the beast.
  /// </summary>
  public float randomBeastOffsetMinX;
  public float randomBeastOffsetMaxX;
  public float randomBeastOffsetMinY;
  public float randomBeastOffsetMaxY;

  public AnimationCurve[] guideDownCurves;

  public State _state;
  private bool _hidden;
  private Vector3 _prevPos;
  private Beast _beast;
  private Beast _prevBeast;
  private Beast _nextBeast;
  private List<Beast> _beastBag;
  private AnimationCurve _guideDownCurve;
  private float _guideStarsDownDuration;
  private float _travelToStarsDuration;
  /// <summary>
  /// This keeps the Selecting snap onto the beast to a single frame.
  /// </summary>
  private bool _hasSnapped;
  /// <summary>
  /// These are cached world-space x limits of the game rect that keep random tangents on screen.
  /// Each is computed on first use and never refreshed.
  /// </summary>
  private float? _minTangentX;
  private float? _maxTangentX;

	public bool hidden
	{
		get { return _hidden; }
		// Deactivating the object also fires OnDisable, which unsubscribes the game events.
		// Showing it again resubscribes them through OnEnable.
		set
		{
			_hidden = value;
			gameObject.SetActive(!_hidden);
			if (!_hidden)
			{
				fireflyAnim.Play("idle", 0);
			}
		}
	}

	public bool selecting { get { return _state == State.Selecting || _state == State.TravelToStars || _state == State.GuidingDown; } }
	public State state { get { return _state; } }
	public Beast beast { get { return _beast; } }
	private float minTangentX { get
	{
		if (!_minTangentX.HasValue)
		{
			var rect = GameManager.instance.uiManager.uiWorld.game.GetRectTransform();
			_minTangentX = rect.TransformPoint(rect.rect.min).x;
		}
		return _minTangentX.Value;
	}}
	private float maxTangentX { get
	{
		if (!_maxTangentX.HasValue)
		{
			var rect = GameManager.instance.uiManager.uiWorld.game.GetRectTransform();
			_maxTangentX = rect.TransformPoint(rect.rect.max).x;
		}
		return _maxTangentX.Value;
	}}

	// start

  public void ForceNotActive()
  {
    _state = State.NotActive;
  }

	/// <summary>
	/// Returns a Delay of the same length so a coroutine can wait on it. This state never leaves by
	/// itself, and once progress reaches 1, SetTime stops moving the sprite.
	/// </summary>
	public YieldInstruction TravelToStars(Vector3 pos, float duration)
	{
		_state = State.TravelToStars;
		SetDestination(pos);
		startTime = Time.time;
		_travelToStarsDuration = duration;
		return new Delay(duration);
	}
	
  public void GuideStarsDown(float duration, Beast beast)
  {
    GuideStarsDown(duration, GetUI(beast).transform.position);
  }
  
  public void GuideStarsDown(float duration, Vector3 destination)
  {
		_state = State.GuidingDown;
    _guideStarsDownDuration = duration;
    SetDestination(destination);
    startTime = Time.time;
    // The picked curve remaps elapsed time before SetTime, which sets the easing of the descent.
    _guideDownCurve = guideDownCurves.PickRandom();
  }

  public void UsedToSelect()
  {
    var beastUi = GetUI(beast);
    if (beastUi != null)
    {
      beastUi.PlayScanSelectParticlesBurst();
    }
    GameManager.instance.sfxManager.PlayDefinitionWithName("FireflySelectedBeast");
    fireflyAnim.ResetTrigger("disappear");
    fireflyAnim.SetTrigger("select");
    StartSelecting();
  }
  
  /// <summary>
  /// Keeping the beast as _nextBeast makes the next StartPathing treat it as the starting beast.
  /// </summary>
  public void NotUsedToSelect()
  {
    StartNotActive();
    _nextBeast = beast;
  }

  public void DoneSelecting()
  {
    if (_state == State.Selecting || _state == State.GuidingDown)
    {
		    StartNotActive();
		}
	}
	
  public void SnapToBeast()
  {
	  SnapToBeast(beast);
  }

  /// <summary>
  /// Exchanges the two beasts in each of the three slots. A null argument never matches, so passing
  /// (null, X) turns a slot holding X into null.
  /// </summary>
  public void SwapBeast(Beast maybeBeast1, Beast maybeBeast2)
  {
    if (maybeBeast1 != null && _beast == maybeBeast1)
    {
      _beast = maybeBeast2;
    }
    else if (maybeBeast2 != null && _beast == maybeBeast2)
    {
      _beast = maybeBeast1;
    }
    if (maybeBeast1 != null && _nextBeast == maybeBeast1)
    {
      _nextBeast = maybeBeast2;
    }
    else if (maybeBeast2 != null && _nextBeast == maybeBeast2)
    {
      _nextBeast = maybeBeast1;
    }
    if (maybeBeast1 != null && _prevBeast == maybeBeast1)
    {
      _prevBeast = maybeBeast2;
    }
    else if (maybeBeast2 != null && _prevBeast == maybeBeast2)
    {
      _prevBeast = maybeBeast1;
    }
  }
  
  /// <summary>
  /// The lists are paired by index, and each slot takes its first match only. toBeasts must have an
  /// entry at any index that can match.
  /// </summary>
  public void ReplaceBeasts(List<Beast> fromBeasts, List<Beast> toBeasts)
  {
    for (int i = 0; i < fromBeasts.Count; ++i)
    {
      if (_beast == fromBeasts[i])
      {
        _beast = toBeasts[i];
        break;
      }
    }
    for (int i = 0; i < fromBeasts.Count; ++i)
    {
      if (_nextBeast == fromBeasts[i])
      {
        _nextBeast = toBeasts[i];
        break;
      }
    }
    for (int i = 0; i < fromBeasts.Count; ++i)
    {
      if (_prevBeast == fromBeasts[i])
      {
        _prevBeast = toBeasts[i];
        break;
      }
    }
  }

	// update

	private void Update()
	{
	  if (GameManager.instance == null)
	  {
	    return;
	  }
		if (hidden)
		{
		  return;
		}
	  gameObject.SetActive(true);

    switch (_state)
		{
			case State.Pathing:
			  UpdateBeast();
				UpdatePathing();
				break;
			case State.Hovering:
			  UpdateBeast();
				UpdateHovering();
				break;
			case State.NotActive:
				UpdateNotActive();
				break;
			case State.Selecting:
				UpdateSelecting();
				break;
			case State.GuidingDown:
			  UpdateGuidingDown();
				break;
			case State.TravelToStars:
				UpdateTravelToStars();
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	// loadsa functions

  void OnEnable()
	{
		GameManager.instance.onSetState += OnSetGameState;
		GameManager.instance.onResetGame += OnReset;
		GameManager.instance.beastModel.onSelectableBeastsChanged += OnSelectableBeastsChanged;
	}

  void OnDisable()
  {
    if (GameManager.instance != null)
    {
  		GameManager.instance.onSetState -= OnSetGameState;
      GameManager.instance.onResetGame -= OnReset;
	  	GameManager.instance.beastModel.onSelectableBeastsChanged -= OnSelectableBeastsChanged;
    }
  }

  void OnDrawGizmos()
  {
    if (GameManager.instance == null)
    {
      return;
    }
    var beast = GetUI(this.beast);
    if (beast != null)
    {
      Gizmos.color = Color.white;
      Gizmos.DrawCube(GetUI(this.beast).transform.position, Vector3.one * 20);
    }
    if (curves.Any())
    {
      Gizmos.color = Color.red;
      Gizmos.DrawCube(curves.Last().end, Vector3.one*10);
    }
  }

	// the AI

  void UpdateBeast()
  {
    Beast maybeBeast = null;
    switch (_state)
    {
      case State.Pathing:
        // With travelTime 1 and speed 1, the first 0.5 s of the trip keeps the beast just left as
        // current, unless it is no longer selectable.
        if (Time.time - startTime <= travelTime / GetSpeed() * 0.5f)
        {
          // first half
          maybeBeast = _prevBeast;
          if (!CanSelectBeast(maybeBeast))
          {
            maybeBeast = _nextBeast;
          }
        }
        else
        {
          // second half
          maybeBeast = _nextBeast;
        }
        break;
      case State.Hovering:
        maybeBeast = _nextBeast;
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    // If neither end of the trip is selectable, a beast from the bag takes its place.
    if (!CanSelectBeast(maybeBeast))
    {
      maybeBeast = PickBeast();
    }
    if (maybeBeast != _beast)
    {
      _beast = maybeBeast;
      SelectedNewBeast();
    }
  }
  
  bool CanSelectBeast(Beast beast)
  {
    return beast != null
           && GameManager.instance.beastModel.GetSelectableBeasts().Contains(beast);
  }

  /// <summary>
  /// pos is a 0..1 progress value spread over the segments. With shares {0.4, 0.6}, pos 0.5 passes
  /// the first segment (0.4 is not above 0.5) and lands at (0.5-0.4)/0.6 ≈ 0.17 along the second. A
  /// pos at or past the total matches no segment, so the position is left as it was.
  /// </summary>
  void SetTime(float pos)
  {
    float time = pos;
    float elapsedTime = 0;
    for (int i = 0; i < curves.Count; i++)
    {
      elapsedTime += curveLengths[i];
      if (elapsedTime > time)
      {
        float normalisedTimeOnSingleCurve = (time - (elapsedTime - curveLengths[i])) / curveLengths[i];
        transform.position = curves[i].GetPosition(normalisedTimeOnSingleCurve);
        break;
      }
    }
  }

  void SetDestination(UIBeast beast)
  {
    var position = beast.transform.position;
    position += new Vector3(
      UnityEngine.Random.Range(randomBeastOffsetMinX, randomBeastOffsetMaxX),
      UnityEngine.Random.Range(randomBeastOffsetMinY, randomBeastOffsetMaxY),
      0);
    SetDestination(position);
  }

  /// <summary>
  /// Builds a fresh path from the current position, replacing any earlier path.
  /// </summary>
  void SetDestination(Vector3 position)
  {
    var currBezier = new BezierCurve(transform.position, position);
		if (curves != null && curves.Any())
		{
			// Mirrors the previous path's end tangent through the current position so the new path
			// leaves in the same direction and the join stays smooth.
			var offset = -(curves[curves.Count-1].endTangent - curves[curves.Count-1].end);
			currBezier.startTangent = offset + (Vector3)transform.position;
		}
		else
		{
			currBezier.startTangent = GenTangent(currBezier.start, 0, 360, 0, 70);
		}
		currBezier.startTangent.Set(currBezier.startTangent.x, currBezier.startTangent.y, 0);
		currBezier.endTangent = GenTangent(currBezier.end, 0, 360, 0, 70);
    // Half the time the path is split in two, which adds an extra bend.
    if (UnityEngine.Random.value < 0.5f) // make 2 curves
    {
      // pick point between 0.3 and 0.7 along the curve
      var dividingPointAr = UnityEngine.Random.Range(0.3f, 0.7f);
      var dividingPoint = currBezier.GetPosition(dividingPointAr);
      // create 2 curves
      var currBezier1 = new BezierCurve(currBezier);
      var currBezier2 = new BezierCurve(currBezier);
      currBezier1.end = dividingPoint;
      currBezier2.start = dividingPoint;
      // create extra tangent end 1/2
      var tangent1 = Vector3.zero;
      var tangent2 = Vector3.zero;
      for (int i = 0; i < 100; ++i)
      {
        tangent1 = (Vector2)currBezier1.end
		                            + GetXYDirection(UnityEngine.Random.Range(0f, 360f),
		                                             UnityEngine.Random.Range(0f, 100f));
		    // The second tangent mirrors the first through the dividing point, so the two halves
		    // join smoothly.
		    tangent2 = currBezier2.start - (tangent1 - currBezier1.end);
		    if (tangent1.x > minTangentX
		        && tangent1.x < maxTangentX
		        && tangent2.x > minTangentX
		        && tangent2.x < maxTangentX)
		    {
		      break;
		    }
		    else if (i == 99)
		    {
		      // After 100 failed tries the last random pair is used anyway.
		      Logging.LogError("failed to find complicating tangent between bounds, giving up. min:", minTangentX, " max:", maxTangentX);
		    }
      }
      currBezier1.endTangent = tangent1;
      currBezier2.startTangent = tangent2;
      // assign
      curves = new List<BezierCurve>() { currBezier1, currBezier2 };
      // The split fraction becomes each half's share of time; for example, 0.4 gives {0.4, 0.6}.
      curveLengths = new List<float>() { dividingPointAr, (1f - dividingPointAr) };
    }
    else // make 1 curve
    {
      curves = new List<BezierCurve>() { currBezier };
      curveLengths = new List<float>() { 1.0f };
    }
  }

  private void SelectedNewBeast()
  {
    GameManager.instance.sfxManager.PlayDefinitionWithName("FireflyNewBeast");
	}

  private float GetSpeed()
  {
    return speedAcrossTurns.Evaluate(GameManager.instance.turn);
  }

  private UIBeast GetUI(Beast b)
  {
    return GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b);
  }

  private void StartPathing()
  {
    fireflyAnim.gameObject.SetActive(true);
    particles.gameObject.SetActive(true);
    _state = State.Pathing;
    startTime = Time.time;
		// The beast just reached becomes the origin only while it still has a UI beast.
		if (_nextBeast != null && GetUI(_nextBeast))
    {
			_prevBeast = _nextBeast;
		}
		else
		{
			_prevBeast = null;
		}
    _nextBeast = PickBeast();
    if (_nextBeast == null)
    {
      StartNotActive();
      return;
    }
    // If the bag returns the beast just left, the sprite stays and hovers there again.
    if (_prevBeast == _nextBeast)
    {
      StartHovering();
      return;
    }
    var beastUi = GetUI(_nextBeast);
    if (beastUi == null)
    {
      StartNotActive();
      return;
    }
    SetDestination(beastUi);
    // Applies the first position in the same frame.
    UpdatePathing();
  }
  
  private void UpdatePathing()
  {
    if (Time.time >= startTime + travelTime / GetSpeed())
    {
      // StartHovering resets startTime and curves, so the SetTime below plays progress 0 of the
      // new hover path.
      StartHovering();
    }
    SetTime((Time.time - startTime) / (travelTime / GetSpeed()));
	  FaceTravelDirection();
  }

  private void StartHovering()
  {
    fireflyAnim.gameObject.SetActive(true);
    particles.gameObject.SetActive(true);
    if (_nextBeast != null)
    {
      var beastUi = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(_nextBeast);
      if (beastUi != null)
      {
        // The hover path is a short hop to a random point near the beast, so the firefly drifts
        // while it waits.
        SetDestination(beastUi);
      }
      else
      {
        StartNotActive();
      }
    }
    fireflyAnim.speed = 1;
    transform.localRotation = Quaternion.identity;
    _state = State.Hovering;
    startTime = Time.time;
    UpdateHovering();
  }

  private void UpdateHovering()
  {
    if (Time.time >= startTime + timeAtBeast / GetSpeed())
    {
      StartPathing();
    }
	  SetTime((Time.time - startTime) / (timeAtBeast / GetSpeed()));
  }

  private void StartNotActive()
  {
    _state = State.NotActive;
	  // With no curves left, the next SetDestination picks a random start tangent instead of
	  // mirroring a stale one.
	  curves.Clear();
    fireflyAnim.SetTrigger("disappear");
    particles.gameObject.SetActive(false);
  }

  private void UpdateNotActive()
  {
  }

  private void StartSelecting()
  {
    _nextBeast = beast;
    // Unlike pathing, this targets the beast's exact position with no random offset.
    SetDestination(GetUI(_nextBeast).transform.position);
    startTime = Time.time;
    _state = State.Selecting;
    fireflyAnim.speed = 1;
    transform.localRotation = Quaternion.identity;
  }

  private void UpdateSelecting()
  {
    // Follows the return path while inside the return window. After the window ends, the sprite is
    // placed on the beast once.
    if (Time.time <= startTime + GameManager.instance.uiManager.T(timeToReturnForSelecting))
    {
	    SetTime((Time.time - startTime) / GameManager.instance.uiManager.T(timeToReturnForSelecting));
	    _hasSnapped = false;
    }
    else if (!_hasSnapped)
    {
      transform.position = GetUI(beast).transform.position;
      _hasSnapped = true;
    }
  }

  private void UpdateTravelToStars()
  {
    SetTime((Time.time - startTime) / _travelToStarsDuration);
    FaceTravelDirection();
  }

  private void UpdateGuidingDown()
  {
    if (Time.time > startTime + _guideStarsDownDuration)
    {
      // startTime is kept, so UpdateSelecting measures its return window from the start of the
      // guide.
      _state = State.Selecting;
      fireflyAnim.speed = 1;
      transform.localRotation = Quaternion.identity;
    }
    else
    {
      SetTime(_guideDownCurve.Evaluate((Time.time - startTime) / _guideStarsDownDuration));
      FaceTravelDirection();
    }
  }

  private void ResetBag()
  {
    _beastBag = GameManager.instance.beastModel.GetSelectableBeasts().Shuffle();
  }

  /// <summary>
  /// Pops from the end of the shuffled bag and refills it when empty. Beasts that are no longer
  /// selectable are skipped, and null is returned when none remain.
  /// </summary>
  private Beast PickBeast()
  {
    if (_beastBag == null || !_beastBag.Any())
    {
      ResetBag();
    }
    var maybeBeast = _beastBag.Any() ? _beastBag.PopLast() : null;
    while (!CanSelectBeast(maybeBeast) && _beastBag.Any())
    {
      maybeBeast = _beastBag.PopLast();
    }
		// Avoids picking the current target again by moving it to the front, when at least two
		// beasts are left to choose from.
		if (maybeBeast != null && maybeBeast == _nextBeast && _beastBag.Count > 1)
		{
		  _beastBag.PushFirst(maybeBeast);
		  maybeBeast = _beastBag.PopLast();
		}
    return maybeBeast;
  }

  private void SnapToBeast(Beast beast)
  {
    particles.Stop();
    if (beast != null)
    {
      transform.position = GetUI(beast).transform.position;
    }
    particles.Play();
  }

	// random PO functions

	private void FaceTravelDirection()
	{
		// Direction and distance are taken from the previous frame's position. The distance per
		// frame sets the animation speed, and the sprite's up axis turns to face the direction.
		var dir = transform.position - _prevPos;
		dir.Set(dir.x, dir.y, 0);
    fireflyAnim.speed = movementSpeedToAnimSpeed.Evaluate(dir.magnitude);
		dir.Normalize();
		transform.up = dir;
		_prevPos = transform.position;
	}

  private void OnSetGameState(GameManager.State state)
  {
    // Reads the manager's current state, not the argument.
    switch (GameManager.instance.state)
    {
    case GameManager.State.GameBeforePiece:
      ResetBag();
      _nextBeast = PickBeast();
      SnapToBeast(_nextBeast);
			fireflyAnim.speed = 1;
			fireflyAnim.ResetTrigger("disappear");
			fireflyAnim.SetTrigger("appear");
			// StartPathing turns the snapped beast into the origin and draws the next target.
			StartPathing();
			// This sets the current beast at once, so it is correct from the first frame.
			if (_state == State.Pathing || _state == State.Hovering)
			{
				UpdateBeast();
			}
      break;
    case GameManager.State.MainMenu:
		case GameManager.State.Bestiary:
		case GameManager.State.End:
		case GameManager.State.PreConnect:
		case GameManager.State.TutorialIntro:
		case GameManager.State.NotZeroStart:
      StartNotActive();
      break;
		case GameManager.State.GamePiecePresented:
			break;
		case GameManager.State.GamePiecePlayed:
			break;
    }
  }

  private void OnReset()
  {
    _prevBeast = null;
    _nextBeast = null;
    _beast = null;
    _beastBag = null;
    _hasSnapped = false;
    transform.position = startPos;
  }
  
  /// <summary>
  /// Tries up to 100 random points around offset until one has its x inside the game bounds. If
  /// none does, it keeps the last try.
  /// </summary>
  private Vector3 GenTangent(Vector3 offset, float angleMin, float angleMax, float magMin, float magMax)
  {
    Vector3 tangent = Vector3.zero;
    for (int i = 0; i < 100; ++i)
    {
      // The Vector2 cast drops the z of offset, so the tangent lies at z 0.
      tangent = (Vector2)offset
                                + GetXYDirection(UnityEngine.Random.Range(angleMin, angleMax),
                                                 UnityEngine.Random.Range(magMin, magMax));
      if (tangent.x > minTangentX && tangent.x < maxTangentX)
      {
        break;
      }
      else if (i == 99)
      {
        Logging.LogError("failed to find tangent between bounds, giving up. min:", minTangentX, " max:", maxTangentX);
      }
    }
    return tangent;
  }

  private Vector2 GetXYDirection(float angle, float magnitude)
  {
    return new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad),
                       Mathf.Sin(angle * Mathf.Deg2Rad))
           * magnitude;
  }

  private void OnSelectableBeastsChanged()
  {
    // Rebuilds the bag from the new selectable set. Only a sprite that is pathing is snapped and
    // restarted.
    ResetBag();
    _nextBeast = PickBeast();
    if (_state == State.Pathing)
    {
      SnapToBeast(_nextBeast);
      fireflyAnim.speed = 1;
  		fireflyAnim.ResetTrigger("disappear");
			fireflyAnim.SetTrigger("appear");
			StartPathing();
    }
  }
}
