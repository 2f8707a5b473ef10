/*
 * Animates a rainbow portal intro for a fancy prance beast. Public methods set visibility and
 * start ManualTweens or a timer. Update advances whichever ones are running and maps each 0–1
 * progress value onto rotations, scales and alphas. FancyPranceEntrance stores the beast, so it
 * must run before ShowFancyPranceIntro, HideFancyPranceIntro, PortalExit and the gallop updates,
 * which all use it. When PortalExit ends it calls Reset, restoring the pose set up in Start. A
 * collapse stops the gallops, and a UI cancel passes every tween and the timer to ChangeDuration.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UIFancyPranceEntrance : MonoBehaviour
{
	public Transform _starTarget;
	public SVGRenderer _starTargetGlow;
	public ManualTween _rainbowPortalEntranceTween;
	public ManualTween _rainbowPortalExitTween;
	public ManualTimer _fancyPrancePreIntroGallopTimer;
	public ManualTween _fancyPrancePostIntroGallopTween;
	public ManualTween _fancyPranceIntroTween;
	public ManualTween _rainbowExitTween;
	public SVGImage _rainbow;
	public SVGImage _rainbowMirror;
	public SVGImage _rainbowStars;
	public SVGImage _rainbowStarsMirror;
	public SVGImage _rainbowPortal;
	public SVGImage _rainbowPortalGlow;
	public SVGImage _rainbowTail;
	public ParticleSystem _rainbowStarParticles;
	public Rotate[] _rainbowRotations;
	public SVGImage _fancyPranceTitle;
	public TextMeshProUGUI _fancyPranceInfoText;
	public Transform _fancyPranceIntroStartTarget;
	public Transform _fancyPranceIntroTarget;
	public Transform _fancyPranceIntroZoomTarget;
	
	[Header("Internal")]
	public UIBeast _fancyPrance;
	public Vector3 _rainbowTailPosition;
	public Vector3 _rainbowTailScale;

	public Transform GetStarTarget()
	{
		return _starTarget;
	}

	public Transform GetFancyPranceStartTarget()
	{
		return _fancyPranceIntroStartTarget;
	}
	
	public Transform GetZoomTarget()
	{
		return _fancyPranceIntroZoomTarget;
	}

	public void RainbowEntrance(BaseDurational.Duration duration)
	{
		// Once the portal has opened, this swaps the plain tail for the mirrored rainbow and star
		// copies and starts the Rotate components.
		_rainbowPortalEntranceTween.onTweenEndOnce += () =>
		{
			_rainbowMirror.enabled = true;
			_rainbowStarsMirror.enabled = true;
			_rainbowTail.enabled = false;
			foreach (var t in _rainbowRotations)
				t.enabled = true;
		};
		
		_rainbowPortalEntranceTween.Start(duration, 0f, 1f);
		_rainbowStarParticles.Play();
	}

	public void FancyPranceEntrance(UIBeast fancyPrance, BaseDurational.Duration duration)
	{
		_fancyPrance = fancyPrance;
		
		// The -0.01 Z offset keeps the beast from sharing a depth with the start target. The 90° Z
		// tilt is later lerped back to identity by the post-intro gallop.
		_fancyPrance.transform.position = _fancyPranceIntroStartTarget.position + Vector3.zero.WithZ(-0.01f);
		_fancyPrance.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(90f));

		// Unflips the image stack so the beast starts from its default facing.
		if (_fancyPrance.imageStack.flipped)
		{
			_fancyPrance.imageStack.transform.localScale = Vector3.one;
			_fancyPrance.imageStack.flipped = false;
		}
		
		_fancyPrance.PlayAnimation("prance");
		// The timer only limits how long Update keeps turning the beast around the rainbow. The
		// movement itself happens in Update.
		_fancyPrancePreIntroGallopTimer.Start(duration);
	}

	public void ShowFancyPranceIntro(BaseDurational.Duration duration)
	{
		_fancyPranceTitle.enabled = true;
		_fancyPranceInfoText.enabled = true;
		_fancyPrance.PlayAnimationThenIdle("intro");
		// Rotations pause while the title fades in and resume when the intro tween ends.
		foreach (var t in _rainbowRotations)
			t.enabled = false;
		
		_fancyPranceIntroTween.onTweenEndOnce += () =>
		{
			foreach (var t in _rainbowRotations)
				t.enabled = true;
		};
		
		_fancyPranceIntroTween.Start(duration, 0f, 1f);
	}

	public void HideFancyPranceIntro()
	{
		_fancyPranceTitle.enabled = false;
		_fancyPranceInfoText.enabled = false;
		_fancyPrance.PlayAnimation("prancerun");
	}

	public void FancyPranceExit(BaseDurational.Duration duration)
	{
		_fancyPrancePostIntroGallopTween.Start(duration, 0f, 1f);
	}

	public void RainbowExit(BaseDurational.Duration duration)
	{
		foreach (var t in _rainbowRotations)
			t.enabled = false;
		_rainbow.transform.localRotation = Quaternion.Euler(Vector3.zero);
		_rainbowStars.transform.localRotation = Quaternion.Euler(Vector3.zero);
		_rainbowMirror.enabled = false;
		_rainbowStarsMirror.enabled = false;
		// Mirrors the tail by negating the X of the position and scale cached in Start. Reset
		// writes the unmirrored values back.
		_rainbowTail.transform.localPosition = _rainbowTailPosition.WithX(_rainbowTailPosition.x * -1f);
		_rainbowTail.transform.localScale = _rainbowTailScale.WithX(_rainbowTailScale.x * -1f);
		_rainbowTail.enabled = true;
		
		_rainbowStarParticles.Play();
		_rainbowExitTween.Start(duration, 0f, 1f);
	}
	
	public void PortalExit(BaseDurational.Duration duration)
	{
		_rainbowPortalExitTween.onTweenEndOnce += () =>
		{
			Reset();
		};
		
		// Runs from 1 to 0, so Update shrinks the portal width to zero.
		_rainbowPortalExitTween.Start(duration, 1f, 0f);
		_fancyPrance.PlayAnimation("intro");
	}

	private void Start()
	{
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
		GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCollapse;
		
		// These values must be cached before Reset, because Reset writes them back onto the tail.
		_rainbowTailPosition = _rainbowTail.transform.localPosition;
		_rainbowTailScale = _rainbowTail.transform.localScale;
		
		Reset();
	}

	private void Update()
	{
		if (_rainbowPortalEntranceTween.running)
		{
			float t = _rainbowPortalEntranceTween.Update();
			
			// Star particles stop at 40% progress, or as soon as a collapse has happened.
			if (t >= 0.4f || GameManager.instance.collapseManager.collapsed)
				_rainbowStarParticles.Stop();
			
			// Width is Lerp(0, 1, 1.5t), which clamps, so the portal reaches full width at t≈0.67;
			// for example, t=0.4 gives 0.6. The rotation 180·(1−t) runs from Reset's 180° down to
			// 0°.
			_rainbowPortal.transform.localScale = _rainbowPortal.transform.localScale.WithXY(Mathf.Lerp(0f, 1f, t * 1.5f), 1f);
			_rainbowPortalGlow.transform.localScale = _rainbowPortalGlow.transform.localScale.WithXY(Mathf.Lerp(0f, 1f, t * 1.5f), 1f);
			_rainbow.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(180f * (1f - t)));
			_rainbowStars.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(180f * (1f - t)));
		}
		
		if (_rainbowPortalExitTween.running)
		{
			float t = _rainbowPortalExitTween.Update();
			
			_rainbowPortal.transform.localScale = _rainbowPortal.transform.localScale.WithXY(t, 1f);
			_rainbowPortalGlow.transform.localScale = _rainbowPortalGlow.transform.localScale.WithXY(t, 1f);
		}

		if (_fancyPrancePreIntroGallopTimer.running)
		{
			_fancyPrancePreIntroGallopTimer.Update();

			// Vector3.Angle treats both positions as directions from the world origin. The
			// resulting degrees are applied every frame as a turn about −Z around the rainbow's
			// position, so the speed depends on frame rate.
			float angle = Vector3.Angle(_fancyPrance.transform.position, _fancyPranceIntroTarget.position);
			_fancyPrance.transform.RotateAround(_rainbow.transform.position, -Vector3.forward, angle);
		}

		if (_fancyPrancePostIntroGallopTween.running)
		{
			float t = _fancyPrancePostIntroGallopTween.Update();
			
			float angle = Vector3.Angle(_rainbowPortalGlow.transform.position, _fancyPrance.transform.position);
			_fancyPrance.transform.RotateAround(_rainbow.transform.position, -Vector3.forward, angle);
			
			// Lerps from the current rotation toward identity by t each frame. At t=1 the result
			// is exactly upright.
			_fancyPrance.transform.localRotation = Quaternion.Lerp(_fancyPrance.transform.localRotation, Quaternion.identity, t);
		}

		if (_fancyPranceIntroTween.running)
		{
			float t = _fancyPranceIntroTween.Update();

			_fancyPranceTitle.SetAlpha(t);
			_fancyPranceInfoText.SetAlpha(t);
		}

		if (_rainbowExitTween.running)
		{
			float t = _rainbowExitTween.Update();
			
			// Both layers swing from 0° to −200°, and star particles stop once a quarter of the
			// way through.
			_rainbow.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(Mathf.Lerp(0f, -200f, t)));
			_rainbowStars.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(Mathf.Lerp(0f, -200f, t)));
			
			if (t >= 0.25f)
				_rainbowStarParticles.Stop();
		}
	}

	private void OnDestroy()
	{
		GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
	}
	
	private void Reset()
	{
		// Start pose: mirrors hidden, rainbow at 180° to match the entrance tween's first frame,
		// portal and glow at zero scale so nothing shows before RainbowEntrance, and title hidden
		// and transparent.
		_rainbowMirror.enabled = false;
		_rainbowStarsMirror.enabled = false;
		
		_rainbowTail.enabled = true;
		_rainbowStarParticles.Stop();
		_rainbow.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(180f));
		_rainbowStars.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(180f));
		_rainbowTail.transform.localPosition = _rainbowTailPosition;
		_rainbowTail.transform.localScale = _rainbowTailScale;
		_rainbowPortal.transform.localScale = Vector3.zero;
		_rainbowPortalGlow.transform.localScale = Vector3.zero;

		_fancyPranceTitle.enabled = false;
		_fancyPranceInfoText.enabled = false;
		_fancyPranceTitle.SetAlpha(0f);
		_fancyPranceInfoText.SetAlpha(0f);
		
		foreach (var t in _rainbowRotations)
			t.enabled = false;
	}

	private void OnStartCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
	{
		// Stops gallop movement when a collapse begins, so Update no longer moves the beast.
		if (_fancyPrancePreIntroGallopTimer.running)
		    _fancyPrancePreIntroGallopTimer.Cancel(false);
		
		if (_fancyPrancePostIntroGallopTween.running)
		    _fancyPrancePostIntroGallopTween.Cancel(false);
	}

	private void OnCancelUI()
	{
		// Called whenever the UI cancel event fires. It covers every tween and the timer this
		// class drives.
		GameManager.instance.uiManager.ChangeDuration(_rainbowPortalEntranceTween);
		GameManager.instance.uiManager.ChangeDuration(_rainbowPortalExitTween);
		
		GameManager.instance.uiManager.ChangeDuration(_fancyPrancePreIntroGallopTimer);
		GameManager.instance.uiManager.ChangeDuration(_fancyPrancePostIntroGallopTween);
		GameManager.instance.uiManager.ChangeDuration(_fancyPranceIntroTween);
		
		GameManager.instance.uiManager.ChangeDuration(_rainbowExitTween);
	}
}
