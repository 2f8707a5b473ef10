/*
 * Runs the visuals of one mode's background. SetPrimary and SetAdopted give it its active or
 * dormant look, and the transitions sequence the swirly bits, portal, hole stopper and start
 * button. Update fades the hole stopper while its tween runs.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UISplashGameTypeBackground : MonoBehaviour 
{
	public UISplashPortal _portal;
	public UISwirlyBits _swirlyBits;
	public Button _startButton;
	public UIOutboundPrompt _outboundPrompt;
	public SVGImage _holeStopper;
	public Animator _bocketyAnimator;
	public ManualTween _holeStopperTween;
	public ManualTween _swirlyBitsTransitionInTween;
	public float _transitionGameTypeInHoleDuration;
	public float _transitionGameTypeInSwirlyBitsDuration;
	public float _transitionGameTypeOutPortalScale;
	public float _transitionGameTypeOutDuration;

	public void Reset()
	{
		_holeStopperTween.Cancel(false);
		_swirlyBits.Reset();
		_portal.Reset();
	}

	public void SetPrimary()
	{
		_portal.gameObject.SetActive(true);
	
		_startButton.gameObject.SetActive(true);
		_startButton.enabled = true;
		_startButton.interactable = true;
		// The start button's EventTrigger is re-enabled here; SetAdopted leaves it as it is.
		_startButton.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = true;

		_holeStopper.SetAlpha(0f);

		_bocketyAnimator.enabled = true;

		_outboundPrompt.Show();
		_swirlyBits.Show();
	}

	public void SetAdopted()
	{
		_startButton.gameObject.SetActive(false);
		_startButton.enabled = false;

		_portal.gameObject.SetActive(false);

		_holeStopper.SetAlpha(1f);

		_bocketyAnimator.enabled = false;

		_outboundPrompt.Hide();
		_swirlyBits.Hide();
	}

	public void Adopt(UISplashGameTypeBackground background)
	{
		_portal.Adopt(background);
	}

	public void TransitionSplashOut(float transitionDuration)
	{
		_swirlyBits.Accelerate(transitionDuration);

		_startButton.enabled = false;
	}
	
	public void TransitionGameTypeOut(BaseTween.OnTweenEnd onDoneTransitioning)
	{
		// Reset cancels the hole-stopper fade and restores the portal and swirly bits, so the
		// expansion starts from unit scale.
		Reset();
		
		// Portal
		_portal.Expand(_transitionGameTypeOutDuration, _transitionGameTypeOutPortalScale, onDoneTransitioning);
	}

	public void TransitionGameTypeIn(BaseTween.OnTweenEnd onDoneTransitioning)
	{

		// Start
		_startButton.gameObject.SetActive(false);
		_startButton.enabled = false;
		
		// Hole stopper
		_holeStopper.SetAlpha(1f);
		
		// Swirly bits
		_swirlyBits.Hide();

		// Portal
		_portal.Hide();

		// Outbound prompt
		_outboundPrompt.Hide();

		// The steps are chained: the swirly bits appear, then the hole stopper fades and the
		// portal appears, then the start button and prompt return.
		_swirlyBits.Appear(_transitionGameTypeInSwirlyBitsDuration, delegate() {
			_holeStopperTween.Start(_transitionGameTypeInHoleDuration, 0f, 1f, null);

			_portal.Appear();
		});

		// Handlers are attached before the fade starts and run in the order added, so the start
		// button is back before the caller's callback fires.
		_holeStopperTween.onTweenEndOnce += delegate() {

			// Start
			_startButton.gameObject.SetActive(true);
			_startButton.enabled = true;
			
			// Outbound prompt
			_outboundPrompt.Show();
		};
		_holeStopperTween.onTweenEndOnce += onDoneTransitioning;
	}

	public void PrepeareForGameTypeIn()
	{
		_bocketyAnimator.enabled = true;
		_bocketyAnimator.Play("idle");
	}

	private void Update()
	{
		if (_holeStopperTween.running)
		{
			float flutter = _holeStopperTween.Update();
			// Alpha is one minus the tween value, so 0.25 gives 0.75 and the stopper fades out as
			// the value rises from 0 to 1.
			_holeStopper.SetAlpha(1f - flutter);
		}
	}
}
