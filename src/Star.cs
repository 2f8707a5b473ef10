/*
 * Moves a star, or a bone it carries, along one cubic Bezier curve, or along two joined halves,
 * while fading it and tinting its particle trails. Curve setup has an order. SetDestination
 * anchors currentCurve at the current position and clears any split. SetTangents then picks
 * control points. ComplicateCurve optionally splits the curve into copies held in curves.
 * StartMoving runs the move tween from 0 to 1, and each Update passes its value to SetTime, which
 * places the star on the active curve. A split made before SetDestination is discarded, and
 * tangents set after ComplicateCurve never reach the copies.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SVGImporter;

public class Star : MonoBehaviour
{
	public ManualTween tween;
	public ManualTween fadeInTween;
	public ManualTween fadeOutTween;

	/// <summary>
	/// MatchDepth clears all of these and SetAlpha changes their start colour, but
	/// SetParticleTrailColor recolours only the first one.
	/// </summary>
	public ParticleSystem[] particless;

	/// <summary>
	/// Used on its own while curves is empty. Its start, end and both tangents are world-space
	/// points, not directions.
	/// </summary>
	public BezierCurve currentCurve;
	/// <summary>
	/// Parallel to curveLengths. When it is non-empty, SetTime uses it instead of currentCurve.
	/// </summary>
	public List<BezierCurve> curves;
	/// <summary>
	/// These are shares of the move time that sum to 1, not arc lengths. ComplicateCurve sets them
	/// from its breakpoint.
	/// </summary>
	public List<float> curveLengths;

	/// <summary>
	/// The tween value at or past which SetTime snaps the star to its end point. With the default
	/// of 1 and StartMoving's 0-to-1 tween, the snap happens at the tween's end.
	/// </summary>
	public float timeToTarget = 1f;
	public float rotateSpeed = 0.25f;

	// Which kind of tangent do we make, based on where we're coming from?
	public enum TangentHintState
	{
		Beast,
		Constellation,
		Top,
		FadeIn,
		FadeOut,
		Null,
		Miracle,
		BoostFab,
		OffScreen
	}

	public TangentHintState tangentHintState;

	public bool finished;

	public bool ignorePauseFlow;

	/// <summary>
	/// Angle ranges are in degrees, turned into a vector by GetXYDirection. Magnitude ranges set
	/// how far a control point lies from the curve end it belongs to.
	/// </summary>
	public float beastSourceAngleMin = 30f;
	public float beastSourceAngleMax = 150f;
	public float beastSourceMagMin = 50f;
	public float beastSourceMagMax = 500f;

	public float beastDestAngleMin = 30f;
	public float beastDestAngleMax = 150f;
	public float beastDestMagMin = 50f;
	public float beastDestMagMax = 500f;

	public float constellationSourceAngleMin;
	public float constellationSourceAngleMax = 360f;
	public float constellationSourceMagMin = 100f;
	public float constellationSourceMagMax = 200f;

	public float constellationDestAngleMin;
	public float constellationDestAngleMax = 360f;
	public float constellationDestMagMin = 100f;
	public float constellationDestMagMax = 200f;

	public float topSourceAngleMin = 270f;
	public float topSourceAngleMax = 270f;
	public float topSourceMagMin = 250f;
	public float topSourceMagMax = 250f;

	public float topDestAngleMin = 270f;
	public float topDestAngleMax = 270f;
	public float topDestMagMin = 250f;
	public float topDestMagMax = 250f;

	public float complicationAngleMin;
	public float complicationAngleMax = 360f;
	public float complicationMagMin = 50f;
	public float complicationMagMax = 500f;
	/// <summary>
	/// The split point is a Bezier parameter. The same value is also the first half's share of the
	/// move time.
	/// </summary>
	public float complicationBreakpointMin = 0.2f;
	public float complicationBreakpointMax = 0.8f;

	public float fadeInSourceAngleMin = -30f;
	public float fadeInSourceAngleMax = 300f;
	public float fadeInSourceMagMin;
	public float fadeInSourceMagMax = 50f;

	public float fadeOutDestAngleMin = -30f;
	public float fadeOutDestAngleMax = 300f;
	public float fadeOutDestMagMin;
	public float fadeOutDestMagMax = 50f;

	public float miracleDestAngleMin = -30f;
	public float miracleDestAngleMax = 300f;
	public float miracleDestMagMin;
	public float miracleDestMagMax = 50f;

	public enum Variety
	{
		Normal,
		Anti,
		Bone,
		Cursed
	}

	private Variety _variety;
	public Variety variety => _variety;

	/// <summary>
	/// Built lazily from the children and looked up again whenever the cache is null or empty. Init
	/// clears it after stripping bone renderers.
	/// </summary>
	public SVGRenderer[] svgR
	{
		get
		{
			if (_svgR == null || !_svgR.Any())
			{
				_svgR = GetComponentsInChildren<SVGRenderer>();
			}
			
			return _svgR;
		}
	}

	public SVGImage[] svgI
	{
		get
		{
			if (_svgI == null || !_svgI.Any())
			{
				_svgI = GetComponentsInChildren<SVGImage>();
			}
			
			return _svgI;
		}
	}

	private SVGImage[] _svgI;
	private SVGRenderer[] _svgR;

	private float _age;
	public float age => _age;

	/// <summary>
	/// These hold the game rect's world-space bounds. They are filled on first use and never
	/// recomputed for this star.
	/// </summary>
	private float? _minTangentX;
	private float? _maxTangentX;
	private float? _minTangentY;
	private float? _maxTangentY;

	/// <summary>
	/// The world x of the game rect's minimum corner. GenTangent and ComplicateCurve test control
	/// points against it and the other three bounds.
	/// </summary>
	private float minTangentX => _minTangentX ?? (_minTangentX = GameManager.instance.uiManager.uiWorld.game.GetRectTransform().TransformPoint(GameManager.instance.uiManager.uiWorld.game.GetRectTransform().rect.min).x).Value;

	private float maxTangentX => _maxTangentX ?? (_maxTangentX = GameManager.instance.uiManager.uiWorld.game.GetRectTransform().TransformPoint(GameManager.instance.uiManager.uiWorld.game.GetRectTransform().rect.max).x).Value;

	private float minTangentY => _minTangentY ?? (_minTangentY = GameManager.instance.uiManager.uiWorld.game.GetRectTransform().TransformPoint(GameManager.instance.uiManager.uiWorld.game.GetRectTransform().rect.min).y).Value;

	private float maxTangentY => _maxTangentY ?? (_maxTangentY = GameManager.instance.uiManager.uiWorld.game.GetRectTransform().TransformPoint(GameManager.instance.uiManager.uiWorld.game.GetRectTransform().rect.max).y).Value;

	// A second way to init that I'm adding so I can reattach bones for the re-order reinforce ability;
	// I need more info to be passed and it's less overhead to create a new method.
	public void Init(Variety variety, GameObject maybeBone = null)
	{
		_variety = variety;

		if (variety == Variety.Bone)
		{
			_bone = maybeBone;

			// We don't want the SVG's since it'll look like an astral star moving across the screen, it's just
			// a regular old bone
			foreach (var svgR in base.gameObject.GetComponentsInChildren<SVGRenderer>())
			{
				Destroy(svgR);
			}
			// Clearing the cache makes the next svgR access search the children again. Destroy is
			// deferred to the end of the frame, so a search in the same frame can still find the
			// renderers.
			_svgR = null;

			// Don't need to play the whoosh since this whole sequence has whooshes
			GameManager.instance.sfxManager.StopSoundEffectForceFadeoutTime("StarWhoosh");
		}
	}

	public delegate void OnPathEnd();

	public event OnPathEnd onPathEnd;

	public void ClearOnPathEnd()
	{
		onPathEnd = null;
	}

	/// <summary>
	/// Only z changes here. The existing particles are cleared when the star jumps to the new
	/// depth.
	/// </summary>
	public void MatchDepth(Vector3 position)
	{
		var p = transform.position;
		p.z = position.z;
		transform.position = p;

		foreach (var ps in particless)
		{
			ps.Clear();
		}
	}

	/// <summary>
	/// Clearing curves drops any earlier split, so ComplicateCurve has to run again after this if a
	/// split path is wanted.
	/// </summary>
	public void SetDestination(Vector3 position)
	{
		currentCurve.start = transform.position;
		currentCurve.end = position;
		curves.Clear();
	}

	/// <summary>
	/// Each hint picks the angle and magnitude ranges for one end. The zero-range cases put the
	/// control point on the end itself, which makes that end straight. Any hint outside the enum
	/// throws.
	/// </summary>
	public void SetTangents(TangentHintState sourceHint, TangentHintState destinationHint, bool useYBounds = false, bool useXBounds = true)
	{
		switch (sourceHint)
		{
			case TangentHintState.Beast:
				currentCurve.startTangent = GenTangent(currentCurve.start, beastSourceAngleMin, beastSourceAngleMax, beastSourceMagMin, beastSourceMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Constellation:
				currentCurve.startTangent = GenTangent(currentCurve.start, constellationSourceAngleMin, constellationSourceAngleMax, constellationSourceMagMin, constellationSourceMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Top:
				currentCurve.startTangent = GenTangent(currentCurve.start, topSourceAngleMin, topSourceAngleMax, topSourceMagMin, topSourceMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.FadeIn:
				currentCurve.startTangent = GenTangent(currentCurve.start, fadeInSourceAngleMin, fadeInSourceAngleMax, fadeInSourceMagMin, fadeInSourceMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.FadeOut:
				currentCurve.startTangent = GenTangent(currentCurve.start, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.Miracle:
				currentCurve.startTangent = GenTangent(currentCurve.start, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.Null:
				currentCurve.startTangent = GenTangent(currentCurve.start, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.BoostFab:
				currentCurve.startTangent = GenTangent(currentCurve.start, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.OffScreen:
				// An off-screen start turns off the x bound. Unless useYBounds is set, the first
				// sample is kept.
				currentCurve.startTangent = GenTangent(currentCurve.start, 0, 0, 0, 0, useYBounds, false);
				break;
			default:
				throw new System.ArgumentOutOfRangeException();
		}
		switch (destinationHint)
		{
			case TangentHintState.Beast:
				currentCurve.endTangent = GenTangent(currentCurve.end, beastDestAngleMin, beastDestAngleMax, beastDestMagMin, beastDestMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Constellation:
				currentCurve.endTangent = GenTangent(currentCurve.end, constellationDestAngleMin, constellationDestAngleMax, constellationDestMagMin, constellationSourceMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Top:
				currentCurve.endTangent = GenTangent(currentCurve.end, topDestAngleMin, topDestAngleMax, topDestMagMin, topDestMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.FadeIn:
				currentCurve.endTangent = GenTangent(currentCurve.end, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.FadeOut:
				currentCurve.endTangent = GenTangent(currentCurve.end, fadeOutDestAngleMin, fadeOutDestAngleMax, fadeOutDestMagMin, fadeOutDestMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Miracle:
				currentCurve.endTangent = GenTangent(currentCurve.end, miracleDestAngleMin, miracleDestAngleMax, miracleDestMagMin, miracleDestMagMax, useYBounds, useXBounds);
				break;
			case TangentHintState.Null:
				currentCurve.endTangent = GenTangent(currentCurve.end, 0, 0, 0, 0, useYBounds, useXBounds);
				break;
			case TangentHintState.BoostFab:
				// Cos and sin wrap every 360 degrees, so this range is a full circle. The control
				// point sits 300 to 400 units from the end.
				currentCurve.endTangent = GenTangent(currentCurve.end, 0, 3600, 300, 400, useYBounds, useXBounds);
				break;
			case TangentHintState.OffScreen:
				// Off-screen ends ignore the x bounds and use the miracle ranges.
				currentCurve.endTangent = GenTangent(currentCurve.end, miracleDestAngleMin, miracleDestAngleMax, miracleDestMagMin, miracleDestMagMax, useYBounds, false);
				break;
			default:
				throw new System.ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// The curve is split at a random parameter into two copies, and a new control point pair is
	/// placed around the joint.
	/// </summary>
	public void ComplicateCurve()
	{
		var breakpoint = Random.Range(complicationBreakpointMin, complicationBreakpointMax);
		var complication = currentCurve.GetPosition(breakpoint);

		// The copies keep currentCurve's outer ends and tangents. Only the joint-side end and its
		// tangent are replaced below.
		var curve1 = new BezierCurve(currentCurve);
		var curve2 = new BezierCurve(currentCurve);
		curve1.end = complication;
		curve2.start = complication;

		var tangent1 = Vector3.zero;
		var tangent2 = Vector3.zero;
		for (var i = 0; i < 100; ++i)
		{
			tangent1 = (Vector2)curve1.end + GetXYDirection(Random.Range(complicationAngleMin, complicationAngleMax),
				Random.Range(complicationMagMin, complicationMagMax));

			// This mirrors tangent1 through the joint, so the two control points and the joint are
			// collinear and the path has no kink. For example, a joint at (0,0) and tangent1 at
			// (10,5) give tangent2 at (-10,-5).
			tangent2 = curve2.start - (tangent1 - curve1.end);

			// Both control points must lie strictly inside the game rect's x range. After 100
			// failed samples, the last sample is used anyway.
			if (tangent1.x > minTangentX && tangent1.x < maxTangentX && tangent2.x > minTangentX && tangent2.x < maxTangentX)
			{
				break;
			}

			if (i == 99)
			{
				Logging.LogError("failed to find complicating tangent between bounds, giving up. min:", minTangentX, " max:", maxTangentX);
			}
		}
		curve1.endTangent = tangent1;
		curve2.startTangent = tangent2;

		curves = new List<BezierCurve>{curve1, curve2};
		curveLengths = new List<float> { breakpoint, 1f - breakpoint };
	}

	public void SetTimeToTarget(float time)
	{
		timeToTarget = time;
		finished = false;
	}

	public void SetAlpha(float a)
	{
		// These renderers are found again if they were stripped, so a Bone star with no SVG
		// renderers left gets an empty array here.
		svgR.SetAlphas(a);

		// SVG images are faded only when a bone has been attached by Init.
		if (_bone != null)
		{
			svgI.SetAlphas(a);
		}
		

		foreach (var ps in particless)
		{
			var main = ps.main;
			// Only the start colour's alpha changes, so particles already emitted keep their
			// colour.
			main.startColor = new Color(main.startColor.color.r, main.startColor.color.g, main.startColor.color.b, a);
		}
	}

	public void SetColour(Color colour)
	{
		svgR.SetColors(colour);
	}

	/// <summary>
	/// The tween keeps running, so the handlers fire again when it finishes in Update, unless
	/// ClearOnPathEnd is called first.
	/// </summary>
	public void MaybeCallOnPathEndEarly()
	{
		if (tween.running)
		{
			if (onPathEnd != null)
			{
				onPathEnd();
			}
		}
	}

	public void SetAngle(float angle)
	{
		transform.localRotation = Quaternion.Euler(0, 0, angle);
	}

	private GameObject _bone;
	private Transform _originalBoneParentTransform;
		
	// For passing bones when the Bone state is still the bone; i.e. just moving the bone, change its movement behaviour
	public void StealBone(bool makeBoneSpooky)
	{
		// The original parent is overwritten on each call, so a second StealBone before ReturnBone
		// would record the star itself. World pose is kept when the parent changes.
		_originalBoneParentTransform = _bone.transform.parent;
		_bone.transform.SetParent(gameObject.transform, true);

		if (makeBoneSpooky && gameObject.GetComponentInChildren<ResurrectingBone>() != null)
		{
			gameObject.GetComponentInChildren<ResurrectingBone>().MakeBoneSpooky();
		}
	}

	public void ReturnBone()
	{
		_bone.transform.SetParent(_originalBoneParentTransform, true);
	}
		
	public void StartMoving(float duration)
	{
		tween.Start(duration, 0f, 1f);
	}

	public void FadeOut(float duration)
	{
		fadeOutTween.Start(duration, 0f, 1f);
	}

	public void FadeIn(float duration)
	{
		// Cancelling the fade-out first stops both tweens from setting alpha in the same frame.
		// Starting at alpha 0 avoids a one-frame flash before the fade-in begins.
		fadeOutTween.Cancel(false);

		SetAlpha(0f);
		fadeInTween.Start(duration, 0f, 1f);
	}

	void OnEnable()
	{
		if (GameManager.instance != null && GameManager.instance.uiManager != null)
		{
			GameManager.instance.uiManager.onCancelUI += OnCancelUI;
			// Registration happens only when GameManager and uiManager exist, and OnDisable
			// applies the same check.
			GameManager.instance.uiManager.uiWorld.stars.StarEnabled(this);
		}
	}

	void OnDisable()
	{
		if (GameManager.instance != null && GameManager.instance.uiManager != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
			GameManager.instance.uiManager.uiWorld.stars.StarDisabled(this);
		}
	}

	void Update()
	{
		// While the game flow is paused, the move tween's start time is pushed later by each
		// frame's delta and age stops. The fade tweens are not adjusted.
		if (GameManager.instance.pauseFlow && !ignorePauseFlow)
		{
			tween.startTime += Time.deltaTime;
		}
		else
		{
			_age += Time.deltaTime;
		}
		if (tween.running)
		{
			SetTime(tween.Update(Time.time));

			// This fires only in the frame the move tween stops running.
			if (!tween.running)
			{
				if (onPathEnd != null)
				{
					onPathEnd();
				}
			}
		}
		if (fadeInTween.running)
		{
			SetAlpha(fadeInTween.Update(Time.time));
			// The star stays enabled if it is still moving, so a fade-in during a move does not
			// cut the move short. A finished fade-out always disables the star.
			if (!fadeInTween.running && !tween.running)
			{
				// When a fade ends with no move running, the component is disabled, which stops
				// Update and unregisters the star.
				enabled = false;
			}
		}
		if (fadeOutTween.running)
		{
			SetAlpha(fadeOutTween.Update(Time.time));
			if (!fadeOutTween.running)
			{
				enabled = false;
			}
		}
	}

	/// <summary>
	/// Normal stars take the element colour. Anti and Cursed stars use fixed colours, and Bone
	/// stars get none.
	/// </summary>
	public void SetParticleTrailColor(BeastModel.ElementEffect? element, Variety variety)
	{
		var particleColor = default(Color);

		switch (variety)
		{
			case Variety.Normal:
				if (element.HasValue)
				{
					switch (element.Value)
					{
						case BeastModel.ElementEffect.Fire:
							particleColor = GameManager.instance.uiManager.fireColor;
							break;
						case BeastModel.ElementEffect.Air:
							particleColor = GameManager.instance.uiManager.airColor;
							break;
						case BeastModel.ElementEffect.Land:
							particleColor = GameManager.instance.uiManager.landColor;
							break;
						case BeastModel.ElementEffect.Sea:
							particleColor = GameManager.instance.uiManager.seaColor;
							break;
					}
				}
				break;
			case Variety.Anti:
				particleColor = new Color(0.6f, 0f, 0f, 1f);
				break;
			case Variety.Cursed:
				particleColor = new Color(0f, 0.6f, 0f, 1f);
				break;
		}

		// A Normal star with no element, or with an element that has no case, keeps
		// default(Color), so nothing is changed.
		if (particleColor == default(Color))
		{
			return;
		}

		foreach (var ps in particless)
		{
			var material = ps.GetComponent<ParticleSystemRenderer>().material;
			material.SetColor("_EmisColor", particleColor);
			// The loop stops after the first particle system, so only that renderer's material
			// gets the colour.
			break;
		}
	}

	public void SetScale(float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public void SetScale(Vector3 scale)
	{
		transform.localScale = scale;
	}

	/// <summary>
	/// Hands all three tweens to the UI manager to change their durations.
	/// </summary>
	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(tween);
		GameManager.instance.uiManager.ChangeDuration(fadeInTween);
		GameManager.instance.uiManager.ChangeDuration(fadeOutTween);
	}

	/// <summary>
	/// Degrees are converted to radians. For example, 90 degrees and magnitude 100 give (0, 100).
	/// </summary>
	private Vector2 GetXYDirection(float angle, float magnitude)
	{
		return new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * magnitude;
	}

	/// <summary>
	/// Finds the curve segment for the current time and places the star on it. For example, with
	/// curveLengths {0.3, 0.7}, timeToTarget 1 and pos 0.5, the first sum (0.3) is not above 0.5.
	/// The next sum (1.0) is, so inset = (0.5 - 0.3) / 0.7 ≈ 0.286 on the second curve.
	/// </summary>
	private void SetTime(float pos)
	{
		if (pos > timeToTarget)
		{
			finished = true;
			if (curves.Count > 0)
			{
				Set2DPosition(curves[curves.Count - 1].GetPosition(1f));
			}
			else
			{
				Set2DPosition(currentCurve.GetPosition(1f));
			}
		}
		else
		{
			finished = false;
			float relativeT = pos / timeToTarget;
			if (curves.Count > 0)
			{
				float sum = 0f;
				for (var i = 0; i < curves.Count; ++i)
				{
					sum += curveLengths[i];
					if (sum > relativeT)
					{
						float inset = (relativeT - (sum - curveLengths[i])) / curveLengths[i];
						Set2DPosition(curves[i].GetPosition(inset));
						break;
					}
					else
					{
						continue;
					}
				}
			}
			else
			{
				Set2DPosition(currentCurve.GetPosition(relativeT));
			}
		}
	}

	/// <summary>
	/// The current z is kept, so depth is set only by MatchDepth.
	/// </summary>
	private void Set2DPosition(Vector2 position)
	{
		var p = transform.position;
		p.x = position.x;
		p.y = position.y;
		transform.position = p;
	}

	/// <summary>
	/// Samples a control point at a random angle and distance from offset. Because the result is
	/// built from a Vector2, its z is 0. It tries up to 100 times and logs an error before
	/// returning the last sample.
	/// </summary>
	private Vector3 GenTangent(Vector3 offset, float angleMin, float angleMax, float magMin, float magMax, bool useYBounds = false, bool useXBounds = true)
	{
		var tangent = Vector3.zero;
		for (var i = 0; i < 100; ++i)
		{
			tangent = (Vector2)offset + GetXYDirection(Random.Range(angleMin, angleMax), Random.Range(magMin, magMax));

			if (!useYBounds && !useXBounds)
			{
				break;
			}

			// When both bounds are on, one axis in range is enough. With zero ranges every sample
			// equals offset, so an offset outside the bounds fails all 100 tries.
			if (useYBounds && tangent.y > minTangentY && tangent.y < maxTangentY)
			{
				break;
			}

			if (useXBounds && tangent.x > minTangentX && tangent.x < maxTangentX)
			{
				break;
			}

			if (i == 99)
			{
				Logging.LogError("failed to find tangent between bounds, giving up. useXBounds:", useXBounds, " useYBounds:", useYBounds, " min:", minTangentX, " max:", maxTangentX);
			}
		}

		return tangent;
	}
}
