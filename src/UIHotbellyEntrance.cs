/*
 * Stages a beast's entrance in steps. It shows a logo with volcano effects and screenshake, ramps
 * the shake through a prologue, and plays an appear animation while the logo fades. It then flies
 * the beast along a wiggling path. Init must run first, because ShowLogo, Fly, OnCancelUI and
 * OnDestroy all use the stored UI manager. Update advances the flight through a helper built by
 * Fly and fades the logo stored by ShowLogo.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIHotbellyEntrance : MonoBehaviour
{
  private const float MAX_SCREENSHAKE = 10f;
  private const float ANIMATION_DURATION = 3.5f;

  private UIManager _uiManager;
  private HotbellyFlyingHelper _hotbellyFlyingHelper;
  private UIHotbellyLogo _logo;

  public Transform _beastAppearTransform;
  public BeastImageStack _beastImageStack;
  public ManualTween _flightTween;

  public ManualTween _logoFadeTween;

  public float _wiggleDistance;
  public float _startScale;
  public float _flightDuration;

  public AnimationCurve _screenshakeCurve;

  public UIBeast.Facing _endFacing;
  public Vector3 _start;
  public Vector3 _end;

  public void Init(UIManager uiManager)
  {
    _uiManager = uiManager;
    _uiManager.onCancelUI += OnCancelUI;
  }

  public void ShowLogo(UIHotbellyLogo logo)
  {
    _logo = logo;
    logo.introText.gameObject.SetActive(false);

    // Volcano effects come from the global UI manager, while the screenshake below goes through
    // the one given to Init.
    UIWorld uiWorld = GameManager.instance.uiManager.uiWorld;
    uiWorld.volcanoSmoke.Play();
    uiWorld.volcanoSparks.Play();

    _uiManager.uiWorld.competitive.screenshake.enabled = true;
    _uiManager.uiWorld.competitive.screenshake.magnitude = 3.33f;

    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }

  public void SetupHotbelly(Beast beast, UIBeast.Facing endFacing)
  {
    _endFacing = endFacing;
    // The image stack is mirrored when the beast must end facing left.
    _beastImageStack.flipped = endFacing == UIBeast.Facing.Left;
    _beastImageStack.SetParts(beast.definition, beast.pop);
  }

  public void StartPrologue()
  {
    _uiManager.uiWorld.competitive.screenshake.enabled = true;
    _uiManager.uiWorld.competitive.screenshake.magnitude = 0f;
  }

  public void SetPrologueProgress(float value)
  {
    // The curve maps progress to a shake fraction; e.g. an evaluation of 0.5 gives a magnitude of
    // 5.
    float t = _screenshakeCurve.Evaluate(value);
    GameManager.instance.uiManager.uiWorld.competitive.screenshake.magnitude = MAX_SCREENSHAKE * t;
  }

  public float Appear()
  {
    _beastImageStack.PlayAnimation("appear");
    // Logo alpha runs from 1 to 0; the returned 3.5 tells the caller how long to wait on the
    // appear animation.
    _logoFadeTween.Start(1f, 1f, 0f);

    return ANIMATION_DURATION;
  }

  public void ShowIntroText()
  {
    _logo.introText.gameObject.SetActive(true);
  }

  public Delay Fly(Transform start, Transform end)
  {
    // Resets the appear transform so the flight starts from the image stack's own origin at unit
    // scale.
    _beastAppearTransform.localScale = Vector3.one;
    _beastAppearTransform.localPosition = Vector3.zero;
    _beastImageStack.PlayAnimation("flying");

    _start = start.position;
    _end = end.position;
    int waypointCount = 2;

    int direction = _endFacing == UIBeast.Facing.Right ? 1 : -1;
    bool iHateThis = (waypointCount % 2 == 0);
    // With an even waypoint count the first wiggle goes against the end facing, so after
    // alternating the last wiggle leans toward it; waypointCount is 2 here.
    int waypointDirection = iHateThis ? (direction * -1) : direction;

    BezierCurve curve;
    Vector3 p0 = new Vector3(_start.x, _start.y, _end.z);
    Vector3 p1 = Vector3.zero;
    List<BezierCurve> curves = new List<BezierCurve>();

    // Builds waypointCount + 1 Bezier segments, all at _end.z. With start (0,0), end (100,300),
    // wiggle 50 and facing right, the waypoints are (-50,100), (50,200) and then (100,300). The
    // first segment's two control points are both (-50,0); later segments use (p0.x, p1.y) and
    // (p1.x, p0.y).
    for (int i = 0; i < waypointCount + 1; i++)
    {
      bool isLast = (i == waypointCount);

      float waypointX = isLast ? _end.x : (_wiggleDistance * waypointDirection) + _start.x;
      // Heights are spaced evenly: segment i ends at fraction (i+1)/(waypointCount+1) of the way
      // from the start y to the end y.
      float waypointY = Mathf.Lerp(_start.y, _end.y, (float)(i + 1) / (waypointCount + 1));
      p1 = new Vector3(waypointX, waypointY, _end.z);

      Vector3 c1 = Vector3.zero;
      Vector3 c2 = Vector3.zero;

      if (i == 0)
      {
        c1 = new Vector3(p1.x, p0.y, _end.z);
        c2 = c1;
      }
      else
      {
        c1 = new Vector3(p0.x, p1.y, _end.z);
        c2 = new Vector3(p1.x, p0.y, _end.z);
      }

      curve = new BezierCurve(p0, p1, c1, c2);
      curves.Add(curve);
      waypointDirection *= -1;

      p0 = p1;
    }


    _hotbellyFlyingHelper = new HotbellyFlyingHelper(curves);

    // The tween and the returned Delay share one duration from T, so callers waiting on the Delay
    // resume as the flight ends.
    _flightTween.Start(_uiManager.T(_flightDuration), 0f, 1f);
    return new Delay(_uiManager.T(_flightDuration));
  }

  private void Update()
  {
    if (_flightTween.running)
    {
      float flightT = _flightTween.Update();
      // The beast grows from _startScale to full size while the helper moves it along the curves.
      _beastImageStack.transform.SetScale(Mathf.Lerp(_startScale, 1f, flightT));
      _hotbellyFlyingHelper.MoveAlongFlightPath(transform, _beastImageStack, flightT);
    }

    if (_logoFadeTween.running)
    {
      float logoFadeT = _logoFadeTween.Update();
      // Needs ShowLogo to have stored a logo before Appear starts this tween.
      _logo.logo.SetAlpha(logoFadeT);
    }
  }

  void OnDestroy()
  {
    _uiManager.onCancelUI -= OnCancelUI;
  }

  private void OnCancelUI()
  {
    _uiManager.ChangeDuration(_flightTween);
    _uiManager.ChangeDuration(_logoFadeTween);
  }
}
