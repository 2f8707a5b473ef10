/*
 * Confirm button visuals: pressing raises onButtonDown, stops the idle pulse and plays both
 * particle systems, and releasing raises onButtonUp, then returns to the idle pulse with particles
 * stopped and cleared. Listeners always run before the visual change. Enabling the object restores
 * the same idle state as Reset.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UICardAreaButton : MonoBehaviour {
    public SVGRenderer _background;
    public SVGRenderer _icon;
	public ParticleSystem _bigDotsParticleSystem;
	public ParticleSystem _smallDotsParticleSystem;

	public PulseScale _pulseScaleBehavior;

	public delegate void OnButtonDownEvent();
	public event OnButtonDownEvent onButtonDown;
	public delegate void OnButtonUpEvent();
	public event OnButtonUpEvent onButtonUp;
    /// <summary>
    /// The background follows the player's region and the icon follows the card being confirmed.
    /// </summary>
    public void SetPlayerConfiguration(UICardArea.PlayerConfiguration playerConfiguration, CardDefinition cardDefintion) {
        _background.vectorGraphics = playerConfiguration.buttonBackground;
        _icon.vectorGraphics = cardDefintion.buttonIcon;
    }

	public void Reset() {
		_pulseScaleBehavior.enabled = true;
		_bigDotsParticleSystem.Stop();
		_bigDotsParticleSystem.Clear();
		_smallDotsParticleSystem.Stop();
		_smallDotsParticleSystem.Clear();
	}

	public void OnButtonDown() 
    {
		if (onButtonDown != null) {
			onButtonDown();
		}
		_pulseScaleBehavior.enabled = false;
		_bigDotsParticleSystem.Play();
		_smallDotsParticleSystem.Play();
	}

	/// <summary>
	/// The UICardArea handler may itself call Reset through ClearCharging, so Reset can run twice
	/// on one release.
	/// </summary>
	public void OnButtonUp() 
    {
		if (onButtonUp != null) {
			onButtonUp();
		}
		Reset();
	}

	/// <summary>
	/// Repeats Reset so a re-enabled button always starts idle with no leftover particles.
	/// </summary>
	void OnEnable()
	{
		_pulseScaleBehavior.enabled = true;
		_bigDotsParticleSystem.Stop();
		_bigDotsParticleSystem.Clear();
		_smallDotsParticleSystem.Stop();
		_smallDotsParticleSystem.Clear();
	}
}
