/*
 * Wraps a beast in an elemental portal and animates it. A flash opens the portal and the beast
 * sinks behind a mask. The portal crossfades between its enacting and active looks, a glow rises
 * and falls, and the beast re-emerges. The beast is reparented under beastParent and found again
 * through GetBeast. The region stack decides which of the air, land or sea variants is visible.
 * Each tween stays in _tweens until it ends, so OnCancelUI can pass every in-flight one to the UI
 * manager. AnimateDescent must run before AnimateAscent, because the ascent returns the beast to
 * the position the descent recorded.
 */
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class UIBeastPortal : MonoBehaviour {

	public enum State {
		Inactive,
		Enacting,
		Transitioning,
		Active
	}

	//Set
	public Transform beastParent;
	public GameObject _beastMask;
	public GameObject _flash;
	public GameObject _enactingPortal;
	public GameObject _airEnactingPortal;
	public GameObject _landEnactingPortal;
	public GameObject _seaEnactingPortal;
	public GameObject _activePortal;
	public GameObject _airActivePortal;
	public GameObject _landActivePortal;
	public GameObject _seaActivePortal;
	public GameObject _portalGlow;
	public GameObject _airPortalGlow;
	public GameObject _landPortalGlow;
	public GameObject _seaPortalGlow;

	public Vector3 _beastDescentOffset;
	public Vector3 _legendaryBeastDescentScale;
	public Vector3 _portalGlowInitialOffset;
	public Vector3 _portalGlowLowOffset;

	//Internal
	[Header("Internal")]
	public Vector3 _portalGlowTargetPosition;

	public Mask _beastMaskMask;
	public Image _beastMaskImage;

	/// <summary>
	/// Regions applied so far, with the last entry being the one currently shown; usedCount reports
	/// its size and PopConnectedRegion falls back to the entry below the last.
	/// </summary>
	public List<BeastModel.Element> _connectedRegionStack;
	/// <summary>
	/// Set to Transitioning while an enaction or activation crossfade runs, and to Enacting or
	/// Active when that crossfade finishes.
	/// </summary>
	public State _state;

	/// <summary>
	/// Recorded by AnimateDescent and used by AnimateAscent as the place to return the beast to.
	/// </summary>
	public Vector3 _beastStartPosition;

	/// <summary>
	/// Tweens still running; each one removes itself in its own end handler, so the list holds only
	/// tweens in progress.
	/// </summary>
	private List<AutoTween> _tweens;

	public int usedCount {
		get {
			return _connectedRegionStack.Count;
		}
	}

	public void Show () {
		gameObject.SetActive(true);
	}

	public void Hide () {
		gameObject.SetActive(false);
	}

	//Mask of the beast
	public void ApplyToBeast (UIBeast uiBeast) {
		uiBeast.transform.SetParent(beastParent);
		// The default SetParent keeps the beast where it is on screen, so its new local position
		// is relative to beastParent. The portal is moved onto it and placed in z one unit past
		// the negated parent depth, e.g. a beastParent at z 5 puts the portal at z -4.
		transform.localPosition = uiBeast.transform.localPosition.WithZ(-beastParent.localPosition.z + 1f);
	}

	//When swapping beast for portal animation, after enation but before activation
	public void ApplyToBeastMidSwap (UIBeast uiBeast) {
		// Passing false keeps the beast's existing local position and scale, so the descent offset
		// is added on top of them. The beast appears already sunk, and legendary beasts also get
		// their shrunken descent scale, matching where AnimateDescent would have left them.
		uiBeast.transform.SetParent(beastParent, false);
		uiBeast.transform.localPosition += _beastDescentOffset;
		if (uiBeast.beast.definition.isLegendary) {
			uiBeast.transform.localScale = _legendaryBeastDescentScale;
		}
	}

	//Reset to initial beast
	public void DestroySelf () {
		var slot = GetSlot();
		var beast = GetBeast();
		if (beast != null) {
			// Moves the beast back under its slot first, because destroying the portal also
			// destroys its child objects, the beast included.
			beast.transform.SetParent(slot.transform);
		}
		Destroy(gameObject);
	}

	public void ApplyConnectedRegion(BeastModel.Element connectedRegion, float duration = 0f) {
		// The new region becomes the top of the stack before any visuals change.
		_connectedRegionStack.PushLast(connectedRegion);

		List<GameObject> regionGameObjects = new List<GameObject>();
		List<GameObject> otherRegionGameObjects = new List<GameObject>();

		// Each case sorts the nine per-region objects into three to reveal and six to hide; an
		// element with no case leaves both lists empty, so only the stack changes.
		switch (connectedRegion) {
			case BeastModel.Element.Air:
				regionGameObjects.Add(_airEnactingPortal);
				regionGameObjects.Add(_airActivePortal);
				regionGameObjects.Add(_airPortalGlow);
				otherRegionGameObjects.Add(_landEnactingPortal);
				otherRegionGameObjects.Add(_landActivePortal);
				otherRegionGameObjects.Add(_landPortalGlow);
				otherRegionGameObjects.Add(_seaEnactingPortal);
				otherRegionGameObjects.Add(_seaActivePortal);
				otherRegionGameObjects.Add(_seaPortalGlow);
				break;
			case BeastModel.Element.Land:
				regionGameObjects.Add(_landEnactingPortal);
				regionGameObjects.Add(_landActivePortal);
				regionGameObjects.Add(_landPortalGlow);
				otherRegionGameObjects.Add(_airEnactingPortal);
				otherRegionGameObjects.Add(_airActivePortal);
				otherRegionGameObjects.Add(_airPortalGlow);
				otherRegionGameObjects.Add(_seaEnactingPortal);
				otherRegionGameObjects.Add(_seaActivePortal);
				otherRegionGameObjects.Add(_seaPortalGlow);
				break;
			case BeastModel.Element.Sea:
				regionGameObjects.Add(_seaEnactingPortal);
				regionGameObjects.Add(_seaActivePortal);
				regionGameObjects.Add(_seaPortalGlow);
				otherRegionGameObjects.Add(_airEnactingPortal);
				otherRegionGameObjects.Add(_airActivePortal);
				otherRegionGameObjects.Add(_airPortalGlow);
				otherRegionGameObjects.Add(_landEnactingPortal);
				otherRegionGameObjects.Add(_landActivePortal);
				otherRegionGameObjects.Add(_landPortalGlow);
				break;
		}

		foreach (var go in regionGameObjects) {
			go.SetActive(true);
		}

		// With a duration the other regions fade out while the chosen one fades in; without one
		// they are switched off at once.
		if (duration > 0) {
			var connectedRegionImages = regionGameObjects.SelectMany(go => go.GetComponentsInChildren<SVGImage>());
			// Collected once up front so the same images that are faded out are the ones reset at
			// the end.
			var otherRegionImages = otherRegionGameObjects.SelectMany(go => go.GetComponentsInChildren<SVGImage>()).ToList();
			var switchTween = new AutoTween(this, duration, 0f, 1f);
			_tweens.Add(switchTween);
			switchTween.onTweenUpdate += delegate(float t) {
				foreach (var image in otherRegionImages) {
					image.SetAlpha(Mathf.Lerp(1f, 0f, t));
				}
				foreach (var image in connectedRegionImages) {
					image.SetAlpha(Mathf.Lerp(0f, 1f, t));
				}
			};
			// Hidden images go back to full alpha, so a later zero-duration ApplyConnectedRegion,
			// which does no fading, shows their region opaque.
			switchTween.onTweenEnd += delegate() {
				_tweens.Remove(switchTween);
				foreach (var go in otherRegionGameObjects) {
					go.SetActive(false);
				}
				foreach (var image in otherRegionImages) {
					image.SetAlpha(1f);
				}
			};
		}
		else {
			foreach (var go in otherRegionGameObjects) {
				go.SetActive(false);
			}
		}
	}

	public void PopConnectedRegion(float duration = 0f) {
		// Discards the current region; the second PopLast takes the one below, which
		// ApplyConnectedRegion pushes straight back, so the stack ends one entry shorter and the
		// earlier region is shown again. Popping the only entry leaves the visuals as they were.
		_connectedRegionStack.PopLast();
		if (_connectedRegionStack.Count > 0) {
			ApplyConnectedRegion(_connectedRegionStack.PopLast(), duration);
		}
	}

	//Animations

	public void SetAnimating (bool state) {
		var uiBeast = GetBeast();
		// The mask clips the beast only while it is animating; annotations are hidden for the same
		// span and shown again when animation stops.
		_beastMaskMask.enabled = state;
		_beastMaskImage.enabled = state;
		if (uiBeast != null) {
			if (state) {
				uiBeast.HideAnnotations();
			}
			else {
				uiBeast.ShowAnnotations();
			}
		}
	}

	public void AnimatePortalIn (SfxManager sfxManager, float flashHalfDuration, bool playSfx = true) {
		// Runs in two halves of flashHalfDuration each: the flash grows from zero to full size and
		// the enacting portal is revealed at its peak. A second tween, created at that moment,
		// then shrinks the flash away and deactivates it.
		_flash.SetActive(true);

		var flashAppearTween = new AutoTween(this, flashHalfDuration, 0f, 1f);
		_tweens.Add(flashAppearTween);
		flashAppearTween.onTweenUpdate += delegate (float t) {
			_flash.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
		};
		flashAppearTween.onTweenEnd += delegate () {
			_tweens.Remove(flashAppearTween);

			_enactingPortal.SetActive(true);

			var flashDisappearTween = new AutoTween(this, flashHalfDuration, 0f, 1f);
			_tweens.Add(flashDisappearTween);
			flashDisappearTween.onTweenUpdate += delegate (float t) {
				_flash.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
			};
			flashDisappearTween.onTweenEnd += delegate () {
				_tweens.Remove(flashDisappearTween);

				_flash.SetActive(false);
			};
		};

		if (playSfx) {
			sfxManager.PlayDefinitionWithName("BeastPortalAppear", 1f);
		}
	}

	public void AnimatePortalOut (SfxManager sfxManager, float duration, bool playSfx = true) {
		// Both portal looks shrink together, whichever of them is currently visible.
		var portalDisappearTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(portalDisappearTween);
		portalDisappearTween.onTweenUpdate += delegate (float t) {
			var a = Vector3.Lerp(Vector3.one, Vector3.zero, t);
			_enactingPortal.transform.localScale = a;
			_activePortal.transform.localScale = a;
		};
		portalDisappearTween.onTweenEnd += delegate () {
			_tweens.Remove(portalDisappearTween);

			_enactingPortal.SetActive(false);
			_activePortal.SetActive(false);

			// Scales are restored after hiding so the next reveal does not start at zero size.
			_enactingPortal.transform.localScale = Vector3.one;
			_activePortal.transform.localScale = Vector3.one;
		};

		if (playSfx) {
			sfxManager.PlayDefinitionWithName("BeastPortalDisappear", 1f);
		}
	}

	public void AnimateDescent (SfxManager sfxManager, float duration, bool playSfx = true) {
		var uiBeast = GetBeast();
		if (uiBeast == null) {
			return;
		}

		if (uiBeast.beast.definition.isLegendary) {
			var startScale = uiBeast.transform.localScale;
			var endScale = _legendaryBeastDescentScale;
			// A legendary beast shrinks to its descent scale during the first quarter of the
			// descent, e.g. 0.5 s of a 2 s descent, while the move itself uses the whole duration.
			var shrinkTween = new AutoTween(this, duration / 4f, 0f, 1f);
			_tweens.Add(shrinkTween);
			shrinkTween.onTweenUpdate += delegate (float t) {
				uiBeast.transform.localScale = Vector3.Lerp(startScale, endScale, t);
			};
			shrinkTween.onTweenEnd += delegate () {
				_tweens.Remove(shrinkTween);
			};
		}

		_beastStartPosition = uiBeast.transform.localPosition;
		var endPosition = _beastStartPosition + _beastDescentOffset;
		var descentTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(descentTween);
		descentTween.onTweenUpdate += delegate (float t) {
			// A destroyed beast compares equal to null in Unity, so the move is cancelled instead
			// of touching its transform.
			if (uiBeast == null) {
				descentTween.Cancel(false);
				return;
			}
			uiBeast.transform.localPosition = Vector3.Lerp(_beastStartPosition, endPosition, t);
		};
		descentTween.onTweenEnd += delegate () {
			_tweens.Remove(descentTween);
		};

		if (playSfx) {
			sfxManager.PlayDefinitionWithName("BeastPortalBeastDescend", 1f);
		}
	}

	public void AnimateAscent (SfxManager sfxManager, float duration, bool playSfx = true) {
		var uiBeast = GetBeast();
		if (uiBeast == null) {
			return;
		}

		if (uiBeast.beast.definition.isLegendary) {
			var startScale = uiBeast.transform.localScale;
			var endScale = Vector3.one;
			// The fifth argument sets the grow's start three quarters of the way through. For a 2
			// s ascent the legendary beast regains scale one between 1.5 s and 2 s, mirroring the
			// descent's shrink.
			var growTween = new AutoTween(this, duration / 4f, 0f, 1f, Time.time + 3f * duration / 4f);
			_tweens.Add(growTween);
			growTween.onTweenUpdate += delegate (float t) {
				uiBeast.transform.localScale = Vector3.Lerp(startScale, endScale, t);
			};
			growTween.onTweenEnd += delegate () {
				_tweens.Remove(growTween);
			};
		}

		var startPosition = uiBeast.transform.localPosition;
		// Returns the beast to where AnimateDescent started it, not to a fixed spot.
		var endPosition = _beastStartPosition;
		var ascentTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(ascentTween);
		ascentTween.onTweenUpdate += delegate (float t) {
			uiBeast.transform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
		};
		ascentTween.onTweenEnd += delegate () {
			_tweens.Remove(ascentTween);
		};

		if (playSfx) {
			sfxManager.PlayDefinitionWithName("BeastPortalBeastEmerge", 1f);
		}
	}

	public void AnimateEnaction (float duration) {
		// Crossfades from the active look to the enacting look; the state stays Transitioning
		// until the fade ends.
		_state = State.Transitioning;

		_enactingPortal.SetActive(true);

		var enactingPortalImages = _enactingPortal.GetComponentsInChildren<SVGImage>();
		var activePortalImages = _activePortal.GetComponentsInChildren<SVGImage>();

		var enactionTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(enactionTween);
		enactionTween.onTweenUpdate += delegate (float t) {
			foreach (var image in enactingPortalImages) {
				image.SetAlpha(Mathf.Lerp(0f, 1f, t));
			}
			foreach (var image in activePortalImages) {
				image.SetAlpha(Mathf.Lerp(1f, 0f, t));
			}
		};
		enactionTween.onTweenEnd += delegate () {
			_tweens.Remove(enactionTween);

			// The hidden images are reset to full alpha so they are opaque whenever the object is
			// next shown outside a fade.
			_activePortal.SetActive(false);
			foreach (var image in activePortalImages) {
				image.SetAlpha(1f);
			}

			_state = State.Enacting;
		};
	}

	public void AnimateActivation (float duration) {
		// The reverse of AnimateEnaction: the enacting look fades out, the active look fades in,
		// and the state becomes Active when the fade is done.
		_state = State.Transitioning;
		
		_activePortal.SetActive(true);

		var enactingPortalImages = _enactingPortal.GetComponentsInChildren<SVGImage>();
		var activePortalImages = _activePortal.GetComponentsInChildren<SVGImage>();

		var activationTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(activationTween);
		activationTween.onTweenUpdate += delegate(float t) {
			foreach (var image in enactingPortalImages) {
				image.SetAlpha(Mathf.Lerp(1f, 0f, t));
			}
			foreach (var image in activePortalImages) {
				image.SetAlpha(Mathf.Lerp(0f, 1f, t));
			}
		};
		activationTween.onTweenEnd += delegate () {
			_tweens.Remove(activationTween);

			_enactingPortal.SetActive(false);
			foreach (var image in enactingPortalImages) {
				image.SetAlpha(1f);
			}

			_state = State.Active;
		};
	}

	public AutoTween AnimatePortalGlowFull (float duration) {
		_portalGlow.SetActive(true);

		// Each glow method returns its tween so callers can wait on it or add handlers.
		return AnimatePortalGlow(_portalGlowTargetPosition, duration);
	}

	public AutoTween AnimatePortalGlowLow (float duration) {
		_portalGlow.SetActive(true);
		
		return AnimatePortalGlow(_portalGlowTargetPosition + _portalGlowLowOffset, duration);
	}

	public AutoTween AnimatePortalGlowOut (float duration) {
		// Sends the glow back to the offset it started from in Awake, then deactivates it once it
		// arrives.
		var tween = AnimatePortalGlow(_portalGlowTargetPosition + _portalGlowInitialOffset, duration);
		tween.onTweenEnd += delegate() {
			_portalGlow.SetActive(false);
		};
		return tween;
	}

	private AutoTween AnimatePortalGlow (Vector3 endPosition, float duration) {
		// Starts from wherever the glow currently is rather than from a fixed point.
		var startPosition = _portalGlow.transform.localPosition;
		var portalGlowTween = new AutoTween(this, duration, 0f, 1f);
		_tweens.Add(portalGlowTween);
		portalGlowTween.onTweenUpdate += delegate (float t) {
			_portalGlow.transform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
		};
		portalGlowTween.onTweenEnd += delegate () {
			_tweens.Remove(portalGlowTween);
		};
		return portalGlowTween;
	}

	//Accessors

	public UIBeast GetBeast () {
		// Null when no beast is parented under the portal; the descent and ascent animations
		// return early in that case.
		return GetComponentInChildren<UIBeast>();
	}

	public UIBeastSlot GetSlot () {
		return GetComponentInParent<UIBeastSlot>();
	}

	//MonoBehaviour overrides

	private void Awake () {
		_beastMask.SetActive(true);
		_beastMaskMask = _beastMask.GetComponent<Mask>();
		_beastMaskImage = _beastMask.GetComponent<Image>();

		_flash.SetActive(false);
		_flash.transform.localScale = Vector3.zero;

		_enactingPortal.SetActive(false);
		_airEnactingPortal.SetActive(false);
		_landEnactingPortal.SetActive(false);
		_seaEnactingPortal.SetActive(false);

		_activePortal.SetActive(false);
		_airActivePortal.SetActive(false);
		_landActivePortal.SetActive(false);
		_seaActivePortal.SetActive(false);

		// The glow's authored position is stored as the target before the glow is moved by its
		// initial offset; the glow methods all work relative to that target.
		_portalGlowTargetPosition = _portalGlow.transform.localPosition;
		_portalGlow.SetActive(false);
		_portalGlow.transform.localPosition += _portalGlowInitialOffset;

		_airPortalGlow.SetActive(false);
		_landPortalGlow.SetActive(false);
		_seaPortalGlow.SetActive(false);

		// Turns the mask off and shows the annotations of any beast already present.
		SetAnimating(false);

		_tweens = new List<AutoTween>();

		// Paired with the unsubscribe in OnDestroy so the manager keeps no handler for a destroyed
		// portal.
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
	}

	private void OnDestroy () {
		GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
	}
	
	private void OnCancelUI () {
		foreach (var tween in _tweens) {
			GameManager.instance.uiManager.ChangeDuration(tween);
		}
	}
}
