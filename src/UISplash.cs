/*
 * Runs the title screen for the cooperative and competitive modes. Show makes the current mode's
 * background primary, nests the other inside its portal and shows that mode's buttons. The
 * transitions then disable input and drive the iris and backgrounds, passing the callers'
 * completion callbacks on. Press handlers forward to the UI manager or ErrorTesting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISplash : MonoBehaviour
{
	public Transform _backgroundContainer;
	public UIIris _iris;
	public UISplashGameTypeBackground _cooperativeBackground;
	public UISplashGameTypeBackground _competitiveBackground;
	public Button _cooperativeChangeModeButton;
	public Button _competitiveChangeModeButton;
	public Button _cooperativeTutorialButton;
	public Button _competitiveTutorialButton;
	public List<Button> _allButtons;
	public float _cooperativeTransitionSplashOutDuration;
	public float _competitiveTransitionSplashOutDuration;

	[Header("Internal")]
	public UISplashGameTypeBackground _primaryBackground;
	public UISplashGameTypeBackground _adoptedBackground;

	public delegate void OnTransitionSplashOut();
	public event OnTransitionSplashOut onTransitionSplashOut;

	public void Show()
	{
		gameObject.SetActive(true);
		
		_iris.Reset();
		SetAllButtonsEnabled(true);

		// Both backgrounds return to the container first, because an earlier Show nested the
		// adopted one inside the other's portal and the mode may have flipped since.
		ResetBackground(_cooperativeBackground);
		ResetBackground(_competitiveBackground);

		bool competitive = GameManager.instance.competitive;
		if (competitive)
		{
			_primaryBackground = _competitiveBackground;
			_adoptedBackground = _cooperativeBackground;
		}
		else
		{
			_primaryBackground = _cooperativeBackground;
			_adoptedBackground = _competitiveBackground;
		}

		_cooperativeChangeModeButton.gameObject.SetActive(!competitive);
		_competitiveChangeModeButton.gameObject.SetActive(competitive);
		
		_cooperativeTutorialButton.gameObject.SetActive(!competitive);
		_competitiveTutorialButton.gameObject.SetActive(competitive);

		// Reparents the adopted background into the primary's portal. SetAdopted then hides its
		// portal, start button and swirls and makes its hole stopper opaque.
		_primaryBackground.Adopt(_adoptedBackground);
		_primaryBackground.SetPrimary();
		_adoptedBackground.SetAdopted();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void TransitionSplashOut(BaseTween.OnTweenEnd onDoneTransitioning)
	{
		SetAllButtonsEnabled(false);

		// Each mode has its own splash-out duration, and the iris and the swirly-bit acceleration
		// share it so they run for the same time.
		bool competitive = GameManager.instance.competitive;
		float transitionDuration = competitive ? _competitiveTransitionSplashOutDuration : _cooperativeTransitionSplashOutDuration;

		_iris.Transition(transitionDuration, onDoneTransitioning);

		_primaryBackground.TransitionSplashOut(transitionDuration);
		// Subscribers run at once as the transition starts, not when it ends; the end is signalled
		// only through onDoneTransitioning.
		if (onTransitionSplashOut != null)
		{
			onTransitionSplashOut();
		}
	}

	public void TransitionGameTypeOut(BaseTween.OnTweenEnd onDoneTransitioning)
	{
		SetAllButtonsEnabled(false);
		
		_cooperativeChangeModeButton.gameObject.SetActive(false);
		_competitiveChangeModeButton.gameObject.SetActive(false);

		_primaryBackground.TransitionGameTypeOut(onDoneTransitioning);
		_adoptedBackground.PrepeareForGameTypeIn();

		GameManager.instance.sfxManager.PlayDefinitionWithName("MenuModeSwitch", 1f);
	}

	public void TransitionGameTypeIn(BaseTween.OnTweenEnd onDoneTransitioning)
	{
		// Buttons follow the competitive flag at call time. The buttons disabled by
		// TransitionGameTypeOut stay disabled until the next Show.
		bool competitive = GameManager.instance.competitive;

		_cooperativeChangeModeButton.gameObject.SetActive(!competitive);
		_competitiveChangeModeButton.gameObject.SetActive(competitive);

		_cooperativeTutorialButton.gameObject.SetActive(!competitive);
		_competitiveTutorialButton.gameObject.SetActive(competitive);

		_primaryBackground.TransitionGameTypeIn(onDoneTransitioning);
	}

	public void OnPressStart()
	{
		GameManager.instance.uiManager.OnPressStart();
	}

	public void OnPressChangeMode()
	{
		GameManager.instance.uiManager.OnPressChangeMode();
    }

	public void OnPressShowAppSettings()
	{
		GameManager.instance.uiManager.OnPressShowAppSettings();
	}

	public void OnPressShowBestiary()
	{
		GameManager.instance.uiManager.OnPressShowBestiary();
	}

	public void OnPressShowStore()
	{
		GameManager.instance.uiManager.OnPressShowStore();
	}

	public void OnPressStartTutorial()
	{
		GameManager.instance.uiManager.OnPressStartTutorial();
	}
	
	public void OnPressThrowException()
	{
		ErrorTesting.ThrowException();
	}

	public void OnPressThrowAndCatchException()
	{
		ErrorTesting.ThrowAndCatchException();
	}
	
	public void OnPressFillMemory()
	{
		ErrorTesting.FillMemory();
	}

	public void OnPressLogError()
	{
		ErrorTesting.LogError();
    }

	public void OnPressLogException()
	{
		ErrorTesting.LogException();
	}
    
	public void OnPressCrash()
	{
		ErrorTesting.Crash();
	}

	/// <summary>
	/// Sibling index 0 puts the background first under the container, so in Unity UI it draws
	/// behind later siblings. Unit scale and zero local position undo any placement left by
	/// adoption.
	/// </summary>
	private void ResetBackground(UISplashGameTypeBackground gameTypeBackground)
	{
		gameTypeBackground.Reset();
		gameTypeBackground.transform.SetParent(_backgroundContainer);
		gameTypeBackground.transform.SetSiblingIndex(0);
		gameTypeBackground.transform.localScale = Vector3.one;
		gameTypeBackground.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Toggles only the Button component, so the buttons remain visible while they stop responding.
	/// </summary>
	private void SetAllButtonsEnabled(bool enabled)
	{
		foreach (Button button in _allButtons)
		{
			button.enabled = enabled;
		}
	}
}
