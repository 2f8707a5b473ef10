/*
 * Animates one boulder that hops along a chain of screen points. It bounces off each intermediate
 * point and damages the beast at the end. Init must run before Start, because Start subscribes
 * through the stored UIManager. Init precomputes deflected targets and per-segment durations and
 * returns the total time. Update then waits out the delay, grows the boulder, and flies one
 * parabolic segment at a time, dropping finished points from the front of the lists. The object
 * destroys itself once both particle systems have died out.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
public class UILandAttackBoulder : MonoBehaviour
{
	public float _height;
	public float _minimumSegmentTime;
	public float _crowFliesMinSpeed;
	public float _crowFliesMaxSpeed;
	public float _deflectRadius;
	public Rotate _rotate;
	public ParticleSystem _cloudParticleSystem;
	public ParticleSystem _dustParticleSystem;
	public float _expandDuration;
	public AnimationCurve _expandAnimationCurve;
	public List<SVGAsset> _boulderAssets;
	public SVGRenderer _svgRenderer;
	private List<Vector2> _targets;
	private List<float> _durations;
	private List<UIBeast> _uiBeasts;
	private ManualTimer _waitingTimer;
	private ManualTween _movingTween;
	private ManualTween _expandingTween;
	private Vector3 _scale;
	private bool _finished;
	private ParabolicCurve _parabolicCurve;
	private int _damage;
	private UIManager _uiManager;
	public bool Finished => _finished;
	/// <summary>
	/// The return value is the delay plus the raw segment durations. For example, a delay of 0.5
	/// with durations 0.4 and 0.6 returns 1.5. The targets list needs at least two points.
	/// </summary>
	public float Init(UIManager uiManager, List<Vector2> targets, List<UIBeast> uiBeasts, float delay, int damage)
	{
		_uiManager = uiManager;
		_targets = CreateFudgedForDeflectTargetList(targets);
		_durations = CreateDurations();
		// The list is copied because one beast is popped per finished segment, and that must not
		// change the caller's list.
		_uiBeasts = new List<UIBeast>(uiBeasts);
		_waitingTimer = new ManualTimer();
		_movingTween = new ManualTween();
		_expandingTween = new ManualTween();
		_waitingTimer.Start(delay);
		_svgRenderer.vectorGraphics = _boulderAssets.PickRandom();
		_rotate.multiplier = Random.Range(0f, 1f);
		base.transform.position = base.transform.position.WithXY(_targets[0]);
		float result = delay;
		foreach (float duration in _durations)
		{
			result += duration;
		}
		_cloudParticleSystem.gameObject.SetActive(value: false);
		_dustParticleSystem.gameObject.SetActive(value: false);
		// The authored scale is captured before being zeroed and serves as the full size SetScale
		// expands toward.
		_scale = base.transform.localScale;
		SetScale(0f);
		_damage = damage;
		return result;
	}
	private void Start()
	{
		_uiManager.onCancelUI += OnCancel;
	}
	private void Update()
	{
		if (_waitingTimer.running)
		{
			_waitingTimer.Update();
			if (!_waitingTimer.running)
			{
				_cloudParticleSystem.gameObject.SetActive(value: true);
				_dustParticleSystem.gameObject.SetActive(value: true);
				_expandingTween = new ManualTween();
				_expandingTween.Start(_uiManager.T(_expandDuration), 0f, 1f);
				GameManager.instance.sfxManager.PlayDefinitionWithName("GuardianAttackLandLaunch");
				StartSegment();
			}
		}
		if (_movingTween.running)
		{
			// Finished segments are popped, so index 0 is always the start of the current segment.
			Vector2 segmentStart = _targets[0];
			float delta = _movingTween.Update();
			Vector2 position = segmentStart + _parabolicCurve.GetPosition(delta);
			base.transform.position = base.transform.position.WithXY(position);
			if (!_movingTween.running)
			{
				UIBeast uiBeast = _uiBeasts.PopFirst();
				// More than two points means at least one more segment remains after this one.
				if (_targets.Count > 2)
				{
					_targets.PopFirst();
					_durations.PopFirst();
					GameManager.instance.sfxManager.PlayDefinitionWithName("MirroredSkinImpact");
					StartSegment();
				}
				else
				{
					// Damage is applied only when it leaves the population above zero; otherwise
					// the population is left unchanged.
					if (uiBeast.displayPop - _damage > 0)
					{
						uiBeast.SetPop(uiBeast.displayPop - _damage, false, false, false);
					}
					_cloudParticleSystem.Stop();
					_dustParticleSystem.Stop();
					_expandingTween.Cancel();
					SetScale(0f);
					GameManager.instance.sfxManager.PlayDefinitionWithName("GuardianAttackLandImpact");
					_finished = true;
				}
			}
		}
		if (_expandingTween.running)
		{
			SetScale(_expandingTween.Update());
		}
		// Destruction waits for both particle systems to finish, so their effects are not cut off.
		if (_finished && !_cloudParticleSystem.IsAlive() && !_dustParticleSystem.IsAlive())
		{
			Object.Destroy(base.gameObject);
		}
	}
	private void OnDestroy()
	{
		_uiManager.onCancelUI -= OnCancel;
	}
	private void StartSegment()
	{
		float duration = _durations[0];
		_movingTween.Start(_uiManager.T(duration), 0f, 1f);
		ComputeParabolicCurve(_uiManager.T(duration));
	}
	private void ComputeParabolicCurve(float duration)
	{
		// The arc height grows with the square of the duration, so longer hops rise higher.
		float y = _height * _uiManager.T(duration) * _uiManager.T(duration);
		Vector2 r = _targets[1] - _targets[0];
		_parabolicCurve = new ParabolicCurve(r, y);
	}
	/// <summary>
	/// The first and last points are kept. Each middle point is pushed _deflectRadius away at an
	/// angle in the upper half. Moving right (sign +1) gives an angle between π/2 and π, which
	/// offsets up and back to the left. Moving left gives an angle between 0 and π/2.
	/// </summary>
	private List<Vector2> CreateFudgedForDeflectTargetList(List<Vector2> targets)
	{
		List<Vector2> fudgedTargets = new List<Vector2>();
		fudgedTargets.Add(targets[0]);
		for (int i = 1; i < targets.Count - 1; i++)
		{
			Vector2 previous = targets[i - 1];
			Vector2 target = targets[i];
			float direction = Mathf.Sign(target.x - previous.x);
			float angle = Mathf.PI / 2f + direction * Random.Range(0f, Mathf.PI / 2f);
			target.x += _deflectRadius * Mathf.Cos(angle);
			target.y += _deflectRadius * Mathf.Sin(angle);
			fudgedTargets.Add(target);
		}
		fudgedTargets.Add(targets[targets.Count - 1]);
		return fudgedTargets;
	}
	private List<float> CreateDurations()
	{
		List<float> durations = new List<float>();
		for (int i = 0; i < _targets.Count - 1; i++)
		{
			float magnitude = (_targets[i + 1] - _targets[i]).magnitude;
			float speed = Random.Range(_crowFliesMinSpeed, _crowFliesMaxSpeed);
			// The time is distance over a random speed, floored at the minimum. For example, 100
			// units at 400 per second gives 0.25 seconds.
			durations.Add(Mathf.Max(_minimumSegmentTime, magnitude / speed));
		}
		return durations;
	}
	private void SetScale(float t)
	{
		float t2 = _expandAnimationCurve.Evaluate(t);
		// The zero end keeps z at 1, so only x and y collapse.
		Vector3 localScale = Vector3.Lerp(new Vector3(0f, 0f, 1f), _scale, t2);
		base.transform.localScale = localScale;
	}
	private void OnCancel()
	{
		// After a UI cancel, all three timers are re-timed through the UIManager.
		GameManager.instance.uiManager.ChangeDuration(_waitingTimer);
		GameManager.instance.uiManager.ChangeDuration(_movingTween);
		GameManager.instance.uiManager.ChangeDuration(_expandingTween);
	}
}
