/*
 * Decides whether a game may start by checking that the weighing plinth reads close to its stored
 * zero weight. ShowWarningOrStartGame keeps the callback and runs it at once in the editor,
 * without a Bluetooth connection or when the settled reading is within threshold. Otherwise it
 * shows the tare prompt through Over with a message chosen by what is missing. While the prompt's
 * object is active, Update shows or hides the tare button as a settled reading comes and goes.
 * When the reading comes back within threshold, Update re-zeroes and runs the callback, and
 * OnPressTare does the same by hand.
 */
using System;
using TMPro;
using UINavigation;
using UnityEngine;
using UnityEngine.UI;
using static GameManager;
using static UINavigation.UINavigationManager;

public class ZeroWeight : MonoBehaviour
{

	public Button tareButton;
	public UISelectableElement tareSelectabe;
	public Animator tareButtonAnim;
	public GameObject tareButtonGO;
	public TextMeshProUGUI tareButtonText;
	public TextMeshProUGUI messageText;
	/// <summary>
	/// Static and shared by every instance; compared against differences in the weight manager's
	/// reading units.
	/// </summary>
	public static float threshold = 150;
	public static float minimumZeroWeightThreshold = 50;
	/// <summary>
	/// Set by ShowWarningOrStartGame and invoked without a null check by CloseZeroWeightScreen, so
	/// it must be set before the prompt can close.
	/// </summary>
	public Action _callback;
	public bool hidden
	{
		get
		{
			return !gameObject.activeSelf;
		}
	}
	[ContextMenu("MaybeOver")]
	void Over()
	{
		Logging.LogInfo("zero weight : MaybeOver");
		// The button is always shown and selected for navigation, but it is enabled and animated
		// in only while a settled reading exists.
		GameManager.instance.SetState(State.NotZeroStart);
		tareButtonGO.SetActive(true);
		tareSelectabe.WasSelectedAsFirstNavigationElement();
		if (GameManager.instance.weightManager.longSettledReading != null)
		{
			tareButton.enabled = true;
			tareButtonAnim.SetTrigger("appear");
			tareButtonText.gameObject.SetActive(true);
		}
		else
		{
			tareButton.enabled = false;
			tareButtonAnim.Play("null");
			tareButtonText.gameObject.SetActive(false);
		}
	}
	void Update()
	{
		WeightManager weightManager = GameManager.instance.weightManager;
		// tareButton.enabled serves as the remembered state, so the appear and disappear triggers
		// fire only when the availability of a settled reading changes, not every frame.
		if (weightManager.longSettledReading == null && tareButton.enabled == true)
		{
			tareButton.enabled = false;
			tareButtonAnim.SetTrigger("disappear");
			tareButtonText.gameObject.SetActive(false);
		}
		else
		if (weightManager.longSettledReading != null && tareButton.enabled == false)
		{
			tareButton.enabled = true;
			tareButtonAnim.SetTrigger("appear");
			tareButtonText.gameObject.SetActive(true);
		}
		if (weightManager.longSettledReading != null && weightManager.zeroWeight != null)
		{
			// With a settled reading of 1020 and a zero of 1000, d is 20, which is under 150, so
			// the scale re-zeroes and the callback runs without a press.
			float d = weightManager.longSettledReading.Value - weightManager.zeroWeight.Value;
			if(Mathf.Abs(d) < threshold)
			{
				GameManager.instance.weightManager.SetZeroWeight();
				CloseZeroWeightScreen();
			}
		}
	}
	public void OnPressTare()
	{
		if (GameManager.instance.weightManager.longSettledReading != null)
		{
			GameManager.instance.weightManager.SetZeroWeight();
			CloseZeroWeightScreen();
			// On TV builds the navigation selection is cleared.
			if(AmazonFireTV.Platform.AnyTV)
			{
				UINavigation.UINavigationManager.RegisterNewSelectedObject(null);
			}
		}
	}
	public void ShowWarningOrStartGame(Action callback)
	{
		_callback = callback;
		// The editor and a disconnected Bluetooth link skip the weight check entirely.
		if (Application.isEditor || !GameManager.instance.bluetooth.connected)
		{
			_callback();
			return;
		}
		WeightManager weightManager = GameManager.instance.weightManager;
		Logging.LogInfo(new object[] { "ShowWarningOrStartGame lsr.hasval:", weightManager.longSettledReading.HasValue, " zwr.hasval:",weightManager.zeroWeight.HasValue });
		// The branches are ordered so that a missing live reading wins over a missing zero, which
		// wins over an unsettled reading, and each picks its own message.
		if (weightManager.liveReading == float.NegativeInfinity)
		{
			Over();
			messageText.text = Localizer.Value("menu.zeroWeight.clearplinth.noweight");
		}
		else
		if (weightManager.zeroWeight == null)
		{
			Over();
			messageText.text = Localizer.Value("menu.zeroWeight.clearplinth.nozero");
		}
		else
		if (weightManager.longSettledReading == null)
		{
			Over();
			messageText.text = Localizer.Value("menu.zeroWeight.clearplinth");
		}
		else
		{
			float d = weightManager.longSettledReading.Value - weightManager.zeroWeight.Value;
			Logging.LogInfo(new object[] { "ShowWarningOrStartGame diff:", d });

			// A settled reading of 1200 against a zero of 1000 gives d of 200, which is over 150,
			// so the prompt shows. A d of exactly 150 starts the game here, yet Update would not
			// auto-tare at 150 because it tests strictly less.
			if (Mathf.Abs(d) > threshold)
			{
				Over();
				messageText.text = Localizer.Value("menu.zeroWeight.clearplinth");
			}
			else
			{
				_callback();
			}
		}
	}
	public void Show()
	{
		gameObject.SetActive(true);
		// Forces the canvas layout to update in the same frame the object is activated.
		Canvas.ForceUpdateCanvases();
	}
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	[ContextMenu("Hide")]
	void CloseZeroWeightScreen()
	{
		Logging.LogInfo(new object[] { "zero weight : Hide" });

		_callback();
	}
}
