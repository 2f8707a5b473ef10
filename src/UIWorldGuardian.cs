/*
 * Drives one region's guardian in the world. It wakes the guardian when the current player's
 * region matches, runs the attack and charge effects on the glow, score-circle cap, spikes, sparks
 * and screenshake, and passes reactions, score and speech to the rig. OnEnable resets everything,
 * subscribes to player changes and game resets, and attaches the decoration and adornments to the
 * rig; OnDisable unsubscribes. Attack effects follow three tweens advanced in Update, while
 * charging effects follow levels pushed in by SetChargingLevel.
 */
using UnityEngine;
using SVGImporter;

public class UIWorldGuardian : MonoBehaviour {

	public Animator shockwave;
	public BeastModel.Element region;
	public UIGuardianAttack attack;
	public SVGRenderer glow;
	public SVGRenderer whiteScoreCircleCap;
	public Transform spikeyBits;
	public ParticleSystem sparksParticles;
	public Screenshake screenshake;
	public ManualTween glowTween;
	public ManualTween spikeyBitsTween;
	public ManualTween sparkParticlesTween;

	public delegate void OnDisplayScoreChanged();
	public event OnDisplayScoreChanged onDisplayScoreChanged;
	public UIGuardianSpeechBubble speechBubble;
	
	public UIGuardianRig _guardianRig;
	public UIGuardianDecoration _decoration;
	public GameObject _adornments;
	public UIGuardianInYourElement elementEffectMarker;
	
	[Header("Internal")]
	public bool _awake;
	/// <summary>
	/// This is null when no reaction is showing; ClearReaction uses it to decide whether idle needs
	/// restoring.
	/// </summary>
	public GuardianReaction? _maybeReaction;
	public State _state;
	public int _displayScore;
	
	public int displayScore {
		get { return _displayScore; }
	}
	
	public GuardianReaction? maybeReaction {
		get { return _maybeReaction; }
	}
	
	/**
	* Guardian is attacking
	*/
	public void SetAttacking (float duration) {
		// Repeated calls during an attack are ignored. Only Air and Sea play an attack sound. Each
		// of the three tweens runs over duration, and Update applies their values.
		if (_state != UIWorldGuardian.State.Attacking) {
			if (region == BeastModel.Element.Air) {
				GameManager.instance.sfxManager.PlayDefinitionWithName("GuardianAttackAir");
			} else if (region == BeastModel.Element.Sea) {
				GameManager.instance.sfxManager.PlayDefinitionWithName("GuardianAttackSea");
			}
			_guardianRig.PlayStaticIdleAnimation();
			glowTween.Start(duration, 0);
			spikeyBitsTween.Start(duration, 0);
			sparkParticlesTween.Start(duration, 0);
			sparksParticles.gameObject.SetActive(true);
			screenshake.enabled = true;
			_state = UIWorldGuardian.State.Attacking;
		}
	}

	/// <summary>
	/// This also runs from Reset on enable, so the effect objects are null-checked. It re-derives
	/// awake or asleep from the current player before zeroing the effects.
	/// </summary>
	public void ClearAttacking () {
		if (GameManager.instance.playerManager.currentPlayer != null) {
			SetAwake(GameManager.instance.playerManager.currentPlayer.region == region);
		}

		if (whiteScoreCircleCap != null) {
			whiteScoreCircleCap.SetAlpha(0);
		}
		if (glow != null) {
			glow.transform.SetScale(0);
		}
		if (spikeyBits != null) {
			spikeyBits.SetScale(0);
		}
		if (sparksParticles != null) {
			sparksParticles.SetConstantEmissionRate(0);
			sparksParticles.gameObject.SetActive(false);
		}
		_state = UIWorldGuardian.State.Idle;
		screenshake.Reset();
		screenshake.enabled = false;
	}

	public void SetChargingFromCard () {
		sparksParticles.gameObject.SetActive(true);
		_state = UIWorldGuardian.State.ChargingFromCard;
	}

	/// <summary>
	/// The effects are zeroed only when charging was in progress, but the state becomes Idle in
	/// either case.
	/// </summary>
	public void ClearChargingFromCard () {
		if (_state == UIWorldGuardian.State.ChargingFromCard) {
			whiteScoreCircleCap.SetAlpha(0);
			glow.transform.SetScale(0);
			spikeyBits.SetScale(0);
			sparksParticles.SetConstantEmissionRate(0);
			sparksParticles.gameObject.SetActive(false);
		}
		_state = UIWorldGuardian.State.Idle;
	}

	/// <summary>
	/// Levels are ignored unless the guardian is charging; 0.5 gives cap alpha 0.5, scale 0.5 and
	/// 100 particles per second.
	/// </summary>
	public void SetChargingLevel (float level) {
		if (_state == UIWorldGuardian.State.ChargingFromCard) {
			whiteScoreCircleCap.SetAlpha(level);
			glow.transform.SetScale(level);
			spikeyBits.SetScale(level);
			sparksParticles.SetConstantEmissionRate(level * 200f);
		}
	}

	public void SetScore (int score) {
		_displayScore = score;
		_guardianRig.ShowScore(score);

		if (onDisplayScoreChanged != null) {
			onDisplayScoreChanged();
		}
	}

	public void PlayShockwave () {
		shockwave.gameObject.SetActive(true);
		shockwave.Play("animation", -1, 0);
	}

	public void ShowElementEffectMarker(float duration) {
		_decoration.Hide();
		elementEffectMarker.Show(duration);
	}
	
	public void FlashElementEffectMarker() {
		elementEffectMarker.Flash();
	}

	/// <summary>
	/// The decoration comes back only for an awake guardian, matching SetAwake.
	/// </summary>
	public void HideElementEffectMarker () {
		if (_awake) {
			_decoration.Show();
		}
		elementEffectMarker.Hide();
	}

	/// <summary>
	/// A reaction without a case plays no animation but is still stored.
	/// </summary>
	public void SetReaction (GuardianReaction reaction) {
		switch (reaction) {
			case GuardianReaction.Curious:
				_guardianRig.PlayCuriousAnimation();
				break;
			case GuardianReaction.Aggressive:
				_guardianRig.PlayAggressiveAnimation();
				break;
			case GuardianReaction.Pleased:
				_guardianRig.PlayPleasedAnimation();
				break;
			case GuardianReaction.Awed:
				_guardianRig.PlayAwedAnimation();
				break;
			case GuardianReaction.Panicked:
				_guardianRig.PlayPanickedAnimation();
				break;
		}
		
		_maybeReaction = reaction;
	}

	/// <summary>
	/// Idle is replayed only if a reaction was showing, choosing active or inactive idle by _awake.
	/// </summary>
	public void ClearReaction () {
		if (_maybeReaction != null) {
			if (_awake) {
				_guardianRig.PlayIdleAnimation();
			} else {
				_guardianRig.PlayInactiveIdleAnimation();
			}
		}
		
		_maybeReaction = null;
	}
	
	public void PlayIdleAnimation () {
		_guardianRig.PlayIdleAnimation();
	}
	
	public void PlayInactiveIdleAnimation () {
		_guardianRig.PlayInactiveIdleAnimation();
	}
	
	public void ShowTopSpeechBubble(string speech) {
		_guardianRig.ShowTopSpeechBubble(speech);
	}
	
	public void HideTopSpeechBubble() {
		_guardianRig.HideTopSpeechBubble();
	}

	/// <summary>
	/// Reset runs before the subscriptions are made. The attachments are stored on the rig, so they
	/// survive its later prefab swaps.
	/// </summary>
	void OnEnable () {
		Reset();

		GameManager.instance.playerManager.onCurrentPlayerChanged += OnCurrentPlayerChanged;
		GameManager.instance.onResetGame += Reset;
		
		_guardianRig.AttachToBody(_decoration.transform);
		_guardianRig.AttachToScoreCircle(_adornments.transform);
	}

	void OnDisable () {
		if (GameManager.instance != null) {
			GameManager.instance.playerManager.onCurrentPlayerChanged -= OnCurrentPlayerChanged;
			GameManager.instance.onResetGame -= Reset;
		}
	}

	/// <summary>
	/// One glow tween value drives the cap alpha, the glow scale and the shake magnitude, so 1
	/// gives a magnitude of 0.09.
	/// </summary>
	void Update () {
		if (glowTween.running) {
			float b = glowTween.Update();
			whiteScoreCircleCap.SetAlpha(b);
			glow.transform.SetScale(b);
			screenshake.magnitude = b * 0.09f;
		}
		if (spikeyBitsTween.running) {
			float s = spikeyBitsTween.Update();
			spikeyBits.SetScale(s);
		}
		if (sparkParticlesTween.running) {
			float e = sparkParticlesTween.Update();
			sparksParticles.SetConstantEmissionRate(e * 200);
		}
	}

	/// <summary>
	/// The guard on players.Count is checked before currentPlayer is read.
	/// </summary>
	void OnCurrentPlayerChanged() {
		if (GameManager.instance.playerManager.players.Count > 0) {
			SetAwake(GameManager.instance.playerManager.currentPlayer.region == region);
		}
	}
	
	void Reset () {
		ClearAttacking();
		HideElementEffectMarker();
	}
	
	/// <summary>
	/// The rig's activeness, idle animation and decoration visibility all follow the awake flag.
	/// </summary>
	private void SetAwake (bool awake) {
		_awake = awake;
		
		if (_awake) {
			_guardianRig.SetActive();
			_guardianRig.PlayIdleAnimation();
			// While the element effect marker is showing, the decoration stays hidden, as
			// ShowElementEffectMarker left it.
			if (!elementEffectMarker.IsActive) {
				_decoration.Show();
			}
		} else {
			_guardianRig.SetInactive();
			_guardianRig.PlayInactiveIdleAnimation();
			_decoration.Hide();
		}
	}
	
	public enum State {
		Idle,
		Attacking,
		ChargingFromCard
	}
}
