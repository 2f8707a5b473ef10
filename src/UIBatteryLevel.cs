/*
 * Shows a low-battery indicator made of two SVG images, driven by battery reports from the game
 * manager's bluetooth object. OnEnable subscribes to the manager's init and screen-state events.
 * Init then subscribes to the bluetooth events, so battery handlers attach only once onInit fires.
 * The stored state persists across screen changes: the Bestiary and AppSettings screens force the
 * images off, and other screens restore them from state.
 */
using System;
using SVGImporter;
using UnityEngine;

public class UIBatteryLevel : MonoBehaviour
{
	public enum State
	{
		Hidden,
		Low,
		VeryLow,
	}
	
    //
    // Editor
    //
    
	public SVGImage plinth;
	public SVGImage trickle;

	public State state = State.Hidden;
	
	//
	// Instance Methods
	//

    private void OnEnable()
	{
		GameManager.instance.onInit += Init;
		GameManager.instance.onSetState += GMSetState;
		// Starts hidden until a battery report arrives.
		Hide();
	}

	private void GMSetState(GameManager.State gmState)
	{
		if (gmState == GameManager.State.Bestiary || gmState == GameManager.State.AppSettings)
		{
			trickle.gameObject.SetActive(false);
			plinth.gameObject.SetActive(false);
		}
		else
		{
			switch (state)
			{
				case State.Hidden:
					Hide();
					break;
				case State.Low:
					ShowLow();
					break;
				case State.VeryLow:
					ShowVeryLow();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	private void Init()
	{
		GameManager.instance.bluetooth.onConnected += BTConnected;
		GameManager.instance.bluetooth.onDisconnected += BTDisconnected;
		GameManager.instance.bluetooth.onNewBatteryLevel += BTNewBatteryLevel;
	}
	
	private void BTConnected()
	{
	}

	private void BTDisconnected()
	{
		Hide();
	}

	private void BTNewBatteryLevel(bool veryLow, int percentageCharge)
	{
		// The veryLow flag overrides the percentage. Otherwise a charge below 10 (for example 9)
		// shows Low, and 10 or more hides the indicator.
		if (veryLow)
			ShowVeryLow();
		else if (percentageCharge < 10)
			ShowLow();
		else
			Hide();
	}

	private void Hide()
	{
		state = State.Hidden;
		trickle.gameObject.SetActive(false);
		plinth.gameObject.SetActive(false);
	}

	private void ShowLow()
	{
		// The state is recorded even when the current screen keeps the images off, so GMSetState
		// can show them again later.
		state = State.Low;

		if (GameManager.instance.state != GameManager.State.Bestiary && GameManager.instance.state != GameManager.State.AppSettings)
		{
			trickle.gameObject.SetActive(true);
			plinth.gameObject.SetActive(true);
		}
	}

	private void ShowVeryLow()
	{
		state = State.VeryLow;

		if (GameManager.instance.state != GameManager.State.Bestiary && GameManager.instance.state != GameManager.State.AppSettings)
		{
			trickle.gameObject.SetActive(true);
			plinth.gameObject.SetActive(true);
		}
	}
	
	private void Update()
	{
		if (state == State.VeryLow)
		{
			// Blinks the trickle once per second, visible in the second half of each second. For
			// example, Time.time 3.7 leaves 0.7, which is above 0.5, so alpha is 1.
			trickle.SetAlpha(Time.time % 1.0f > 0.5f ? 1.0f : 0.0f);
		}
	}
}
