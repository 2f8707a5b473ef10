/*
 * Drives an app settings screen with three mutually exclusive pages: the main settings page, a
 * clear-data confirmation and a clear-data completion notice. SetState hides the page for the
 * current state and shows the new one, while OnEnable forces the main page. The audio and UI speed
 * controls write straight into MusicManager and the persistence manager, then restyle their
 * labels, icons and check marks. Other buttons hand control to GameManager states such as parental
 * lock, DIY mode, credits and the main menu.
 */
using System;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAppSettings : MonoBehaviour
{
	public enum State {
		Main,
		ClearDataConfirm,
		ClearDataFinished
	}

	public Color OnColor;
	public Color OffColor;
	public Color slowColor;
	public Color mediumColor;
	public Color fastColor;
	public TextMeshProUGUI MusicButtonLabel;
	public TextMeshProUGUI SFXButtonLabel;
	public TextMeshProUGUI uiSpeedLabel;
	public SVGImage uiSpeedImage;
	public SVGAsset uiSpeedImageSlow;
	public SVGAsset uiSpeedImageMedium;
	public SVGAsset uiSpeedImageFast;
	public Toggle MusicToggle;
	public Toggle SFXToggle;
	public GameObject musicToggleCheckMark;
	public GameObject sfxToggleCheckMark;
	public GameObject unregisterAddonsButton;
	public GameObject diyModeButton;
	public GameObject showCreditsButton;

	public LayoutGroup buttonsLayoutGroup;
	
	public GameObject mainSettingsPageGO;
	public GameObject clearDataConfirmGO;
	public GameObject clearDataFinishedGO;
	
	public Camera _camera;
	
	/// <summary>
	/// Records which page is showing so SetState knows which one to hide; switching pages without
	/// going through SetState leaves it out of step with what is visible.
	/// </summary>
	private State state = State.Main;

	/// <summary>
	/// Hides both clear-data pages directly instead of calling SetState, because state may still
	/// name a page left open on an earlier visit. The controls are then rebuilt from the stored
	/// mute flags and speed.
	/// </summary>
	void OnEnable() {
		TurnOff(State.ClearDataConfirm);
		TurnOff(State.ClearDataFinished);
		TurnOn(State.Main);

		SetMusic(!MusicManager.instance.musicMuted);
		SetSoundEffects(!MusicManager.instance.sfxMuted);
		SetUISpeed(GameManager.instance.persistenceManager.uiSpeed);
		// The unregister button appears only when addonsSeen is above zero; clicking it hides the
		// button again.
		unregisterAddonsButton.SetActive(GameManager.instance.pieceManager.addonsSeen > 0);
		diyModeButton.SetActive(GameManager.instance.persistenceManager.diyUnlocked);
		
		state = State.Main;
	}
	
	public void OnClickUnregisterAddons()
	{
		GameManager.instance.persistenceManager.UnregisterAddons();
		unregisterAddonsButton.SetActive(false);
	}

	public void OnClickClearData()
	{
		SetState(State.ClearDataConfirm);
	}

	public void OnClickClearDataConfirm()
	{
		GameManager.instance.persistenceManager.DeleteAll();
		GameManager.instance.persistenceManager.Save();
		// Re-reads the DIY unlock flag after the wipe, since deleting the data can change it.
		diyModeButton.SetActive(GameManager.instance.persistenceManager.diyUnlocked);
		SetState(State.ClearDataFinished);
	}

	public void OnClickClearDataFinished()
	{
		SetState(State.Main);
	}

	public void OnClickClearDataCancel()
	{
		SetState(State.Main);
	}

	public void OnClickParentalLock()
	{
		GameManager.instance.SetState(GameManager.State.ParentalLock);

		// Passes a callback that returns GameManager to the AppSettings state; SetNewPassCode
		// decides when it runs.
		GameManager.instance.uiManager.parentalLock.SetNewPassCode(() =>
		{
			GameManager.instance.SetState(GameManager.State.AppSettings);
		});
	}

	public void OnClickDIYMode()
	{
		GameManager.instance.SetState(GameManager.State.DIYMode);
	}

	public void OnClickReportBug()
	{
		GameManager.instance.SendFeedback();
	}

	public void SetState(State newState)
	{
		// Returns early when the requested page is already current, which skips a needless
		// off-then-on toggle of the same page.
		if (state == newState) return;

		TurnOff(state);
		TurnOn(newState);
		
		state = newState;
	}

	public void RefreshDIYModeState()
	{
		diyModeButton.SetActive(GameManager.instance.persistenceManager.diyUnlocked);
		// Marks the layout for rebuild so the button group reflows after the DIY button is shown
		// or hidden.
		LayoutRebuilder.MarkLayoutForRebuild(buttonsLayoutGroup.GetRectTransform());
	}

	private void TurnOff(State _state)
	{
		switch (_state)
		{
			case State.Main:
				mainSettingsPageGO.SetActive(false);
				break;
			case State.ClearDataConfirm:
				clearDataConfirmGO.SetActive(false);
				break;
			case State.ClearDataFinished:
				clearDataFinishedGO.SetActive(false);
				break;
		}
	}

	private void TurnOn(State _state)
	{
		switch (_state)
		{
			case State.Main:
				mainSettingsPageGO.SetActive(true);
				break;
			case State.ClearDataConfirm:
				clearDataConfirmGO.SetActive(true);
				break;
			case State.ClearDataFinished:
				clearDataFinishedGO.SetActive(true);
				break;
		}
	}

	public void OnClickBack() {
		GameManager.instance.SetState(GameManager.State.MainMenu);
	}

	
	public void OnClickZeroPlinth() {
		GameManager.instance.weightManager.SetZeroWeight();
	}

	/// <summary>
	/// On means audible, so the stored mute flag is its inverse; the check mark, the label text and
	/// the label colour all follow On.
	/// </summary>
	public void SetMusic(bool On) {
		MusicManager.instance.musicMuted = !On;
		musicToggleCheckMark.SetActive(On);
		
		if(On) {
			MusicButtonLabel.text = Localizer.Value("menu.appSettings.on");
			MusicButtonLabel.color = OnColor;
		} else {
			MusicButtonLabel.text = Localizer.Value("menu.appSettings.off");
			MusicButtonLabel.color = OffColor;
		}
	}
	
	public void SetSoundEffects(bool On) {
		MusicManager.instance.sfxMuted = !On;
		sfxToggleCheckMark.SetActive(On);
		
		if(On) {
			SFXButtonLabel.text = Localizer.Value("menu.appSettings.on");
			SFXButtonLabel.color = OnColor;
		} else {
			SFXButtonLabel.text = Localizer.Value("menu.appSettings.off");
			SFXButtonLabel.color = OffColor;
		}
	}

	/// <summary>
	/// Cycles Slow to Medium to Fast and back to Slow; for example, a stored Fast becomes Slow. Any
	/// other stored value throws.
	/// </summary>
	public void IterateUISpeed() {
		switch (GameManager.instance.persistenceManager.uiSpeed)
		{
			case UIManager.UISpeed.Slow:
				SetUISpeed(UIManager.UISpeed.Medium);
				break;
			
			case UIManager.UISpeed.Medium:
				SetUISpeed(UIManager.UISpeed.Fast);
				break;
			
			case UIManager.UISpeed.Fast:
				SetUISpeed(UIManager.UISpeed.Slow);
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	
	public void SetUISpeed(UIManager.UISpeed uiSpeed) {
		
		// The speed is stored before the switch, so an unlisted value is already saved when the
		// default case throws.
		GameManager.instance.persistenceManager.uiSpeed = uiSpeed;
		
		switch (uiSpeed)
		{
			case UIManager.UISpeed.Slow:
				uiSpeedImage.vectorGraphics = uiSpeedImageSlow;
				uiSpeedLabel.text = Localizer.Value("menu.appsettings.uispeed.slow");
				uiSpeedLabel.color = slowColor;
				break;
			
			case UIManager.UISpeed.Medium:
				uiSpeedImage.vectorGraphics = uiSpeedImageMedium;
				uiSpeedLabel.text = Localizer.Value("menu.appsettings.uispeed.medium");
				uiSpeedLabel.color = mediumColor;
				break;
			
			case UIManager.UISpeed.Fast:
				uiSpeedImage.vectorGraphics = uiSpeedImageFast;
				uiSpeedLabel.text = Localizer.Value("menu.appsettings.uispeed.fast");
				uiSpeedLabel.color = fastColor;
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	
	public void OnClickShowCredits()
	{
		GameManager.instance.SetState(GameManager.State.Credits);
	}

	/// <summary>
	/// Only enables the camera and activates the main page; state and the two clear-data pages are
	/// left as they were.
	/// </summary>
	public void Show() {
		_camera.enabled = true;
		TurnOn(State.Main);
	}

	public void Hide() {
		_camera.enabled = false;
	}
	
	/// <summary>
	/// Copies the mute flags onto the Toggles every frame, so they track changes made through
	/// SetMusic, SetSoundEffects or anywhere else.
	/// </summary>
	void Update() {
		MusicToggle.isOn = !MusicManager.instance.musicMuted;
		SFXToggle.isOn = !MusicManager.instance.sfxMuted;
	}
}
