/*
 * Runs a step-by-step tutorial on top of the cooperative game by reacting to game-state changes,
 * collapse-timer events and hook calls made at fixed points of a turn. Each step records itself in
 * tutorialSectionsSeen, sets state, fills the shared tutorial overlay and registers a dismiss
 * handler. tutorialSectionsSeen is the real progress record, and most checks are Contains tests on
 * it. Hooks that must hold the game until the player reads a page set pausing and return a
 * WaitForContinue that reads pausing; the dismiss handlers clear it. The volcano overlay is driven
 * separately, mapping each collapse type to one of four messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CooperativeTutorialManager : MonoBehaviour
{
	/// <summary>
	/// Message currently on the volcano overlay; NONE means it is hidden, and the collapse handlers
	/// use that to decide whether to react.
	/// </summary>
	private enum TutorialVolcanoMessage
	{
		NONE,
		WRONG_PIECE,
		NOT_SCANNED,
		REBUILD,
	}

	/// <summary>
	/// Tutorial step names; the same values also serve as markers in tutorialSectionsSeen.
	/// DoneIntroLoop, ExtinctionPlaceholderToMakeItHappenNextTurn and VolcanoRestack are only ever
	/// added as markers and never become state.
	/// </summary>
	public enum TutorialState
	{
		FireflyIntro,
		FireflyFeedback,
		DoneIntroLoop,
		ExtinctionPlaceholderToMakeItHappenNextTurn,
		ExtinctionRecovered,
		ExtinctionDead,
		ExtinctionYouCanSaveThem,
		Extinction,
		NotInTutorial,
		FirstBeast,
		FirstBeastPlace,
		SecondBeast,
		SecondBeastAfter,
		Jealousy,
		JealousyFixedWithElements,
		JealousyFixedWithElementsAfterEffect,
		ExplainMiracles,
		HintMigrate,
		HintCross,
		HintMiracle,
		VolcanoRestack,
		CrossDone,
		TryAgain
	}

	public bool firstRunTutorial;

	/// <summary>
	/// Step whose overlay is showing or was shown last. Several handlers act only while it has a
	/// particular value, for example the firefly feedback and the second jealousy page.
	/// </summary>
	public TutorialState state;

	/// <summary>
	/// Ordered history of steps reached. Most steps are added once, but VolcanoRestack is appended
	/// on each rebuild message so its count drives the volcano text. CrossDone can repeat, which
	/// does not change Contains checks.
	/// </summary>
	public List<TutorialState> tutorialSectionsSeen;

	/// <summary>
	/// Read through the closures of the WaitForContinue objects returned below. Setting it false in
	/// a dismiss handler is what those waiters observe.
	/// </summary>
	public bool pausing;

	/// <summary>
	/// Weakest beast when the extinction warning fired; checked a turn later to choose the "dead"
	/// or "recovered" follow-up.
	/// </summary>
	public Beast beastForExtinctionWarning;

	public GameObject firstBeastAnimPrefab;

	public GameObject placeFirstBeastAnimPrefab;

	public GameObject secondBeastAnimPrefab;

	public GameObject hintMigratePrefab;

	public GameObject hintCrossPrefab;

	public GameObject hintMiraclePrefab;

	public GameObject saveWithElementPrefab;

	public GameObject airElementsPrefab;

	public GameObject landElementsPrefab;

	public GameObject seaElementsPrefab;

	public GameObject miraclesPage1Prefab;

	public GameObject miraclesPage2Prefab;

	public GameObject endTryAgainPrefab;

	public GameObject fireflyPrefab;

	private TutorialVolcanoMessage tutorialVolcanoMessage;

	/// <summary>
	/// Beast named on both cross-done pages, stored because the second page is built after
	/// DoneCross has returned.
	/// </summary>
	private Beast doneCrossBeast;

	/// <summary>
	/// Set by StartTutorial. Cleared by Quit, by MaybeReset outside the first-run tutorial, and by
	/// OnEnd once every section has been seen.
	/// </summary>
	private bool _inTutorialDuringCooperativeGameType = false;

	/// <summary>
	/// Listeners run at the end of each OnSetState. Every ClearEventListeners call drops them all,
	/// so they last only until the next overlay step.
	/// </summary>
	public event GameManager.OnSetState onSetGameStateAutoClear;

	/// <summary>
	/// True only while a tutorial was started and the game is not competitive, so a competitive
	/// game disables every tutorial step.
	/// </summary>
	public bool inTutorial => _inTutorialDuringCooperativeGameType && !GameManager.instance.competitive;

	/// <summary>
	/// Every TutorialState value. OnEnd compares it with the history to decide whether the tutorial
	/// is complete.
	/// </summary>
	public IEnumerable<TutorialState> allTutorialSections => Enum.GetValues(typeof(TutorialState)) as TutorialState[];

	/// <summary>
	/// True once the JealousyFixedWithElements step has been reached at a GameBeforePiece. After
	/// that OnSetState runs the later hints in place of the intro checks.
	/// </summary>
	private bool DoneIntroLoop => tutorialSectionsSeen.Contains(TutorialState.DoneIntroLoop);

	/// <summary>
	/// Starts with an empty history. A first-run tutorial hides the overlay's quit button, so the
	/// player cannot leave it, and any other tutorial shows it.
	/// </summary>
	public void StartTutorial(bool firstRunTutorial)
	{
		this.firstRunTutorial = firstRunTutorial;
		_inTutorialDuringCooperativeGameType = true;
		tutorialSectionsSeen.Clear();
		if (firstRunTutorial)
		{
			GameManager.instance.uiManager.tutorialIntro.HideQuitButton();
		}
		else
		{
			GameManager.instance.uiManager.tutorialIntro.ShowQuitButton();
		}
	}

	/// <summary>
	/// Leaves tutorial mode unless this is the first-run tutorial, which stays active across calls.
	/// </summary>
	public void MaybeReset()
	{
		if (!firstRunTutorial)
		{
			_inTutorialDuringCooperativeGameType = false;
		}
	}

	public void Quit()
	{
		_inTutorialDuringCooperativeGameType = false;
	}

	/// <summary>
	/// Builds the key from the piece enum's name, for example a piece named Cross gives
	/// "menu.tutorial.firstplay.Cross". The overlay only appears when the localizer has that key.
	/// It stays up until the piece is played or clicked away, and it flags the constellation's
	/// onetimeHigh.
	/// </summary>
	public void AddonFirstPlay(PieceManager.Piece piece)
	{
		string key = "menu.tutorial.firstplay." + piece;
		if (Localizer.ContainsKey(key))
		{
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Bottom, Localizer.Value(key), null, DismissOverlayOnClick, null, null);
			GameManager.instance.onSetState += DismissOverlayOnPlaced;
			GameManager.instance.uiManager.uiWorld.constellation.onetimeHigh = true;
		}
	}

	/// <summary>
	/// Always clears pausing. For the two steps whose overlays stay up after a piece is presented,
	/// it also drops listeners and animates the overlay out.
	/// </summary>
	public void MaybeHideOnPresented()
	{
		pausing = false;
		if (state == TutorialState.JealousyFixedWithElements || state == TutorialState.CrossDone)
		{
			pausing = false;
			ClearEventListeners();
			GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
		}
	}

	/// <summary>
	/// Uses the first beast's population as the reference; any beast with a different value means a
	/// second beast of another size is now on the board. This needs at least one beast, and the
	/// explanation is shown only once per history.
	/// </summary>
	public WaitForContinue EndOfAddedBeast()
	{
		int pop = GameManager.instance.beastModel.beasts[0].pop;
		if (inTutorial && GameManager.instance.beastModel.beasts.Any((Beast b) => b.pop != pop) && !tutorialSectionsSeen.Contains(TutorialState.SecondBeastAfter))
		{
			state = TutorialState.SecondBeastAfter;
			tutorialSectionsSeen.Add(state);
			_StartSecondBeastAfter();
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		return null;
	}

	/// <summary>
	/// Begins the two cross-done pages once the cross hint has been seen, and only the first time.
	/// It returns null on both paths, so the game is not held by this call.
	/// </summary>
	public WaitForContinue DoneCross(Beast beast)
	{
		if (inTutorial && tutorialSectionsSeen.Contains(TutorialState.HintCross) && !tutorialSectionsSeen.Contains(TutorialState.CrossDone))
		{
			doneCrossBeast = beast;
			DoneCrossPage1();
		}
		return null;
	}

	/// <summary>
	/// Acts only while the firefly intro is the current step. Moving to FireflyFeedback means this,
	/// the cross version and the firefly branches of EndOfElementBoost stop matching afterwards.
	/// </summary>
	public WaitForContinue MaybeShowFireflyFeedbackForMigrate(LegacyShowableEvent showableEvent)
	{
		if (inTutorial && state == TutorialState.FireflyIntro)
		{
			ClearEventListeners();
			state = TutorialState.FireflyFeedback;
			tutorialSectionsSeen.Add(state);
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyResult.migrate", new Dictionary<string, string>
			{
				{
					"beast",
					showableEvent.beast.fromMigrate.name
				}
			}), null, DismissOverlayOnClick, null, null);
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		return null;
	}

	/// <summary>
	/// Same as the migrate version but names the first beast involved in the cross.
	/// </summary>
	public WaitForContinue MaybeShowFireflyFeedbackForCross(Beast beast)
	{
		if (inTutorial && state == TutorialState.FireflyIntro)
		{
			ClearEventListeners();
			state = TutorialState.FireflyFeedback;
			tutorialSectionsSeen.Add(state);
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyResult.cross", new Dictionary<string, string>
			{
				{
					"beast",
					beast.fromCross1.name
				}
			}), null, DismissOverlayOnClick, null, null);
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		return null;
	}

	/// <summary>
	/// The first call in a tutorial explains jealousy. Later calls explain miracles once, and only
	/// when at least one miracle is active.
	/// </summary>
	public WaitForContinue ShowJealousy()
	{
		if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.Jealousy))
		{
			return StartJealousy();
		}
		if (inTutorial && GameManager.instance.miracleManager.currentMiracles.Any() && !tutorialSectionsSeen.Contains(TutorialState.ExplainMiracles))
		{
			return StartExplainMiracles();
		}
		return null;
	}

	/// <summary>
	/// Shows the second jealousy page only if nothing has replaced the Jealousy step since
	/// ShowJealousy ran.
	/// </summary>
	public WaitForContinue ShowJealousyBeforeShockwave()
	{
		if (inTutorial && state == TutorialState.Jealousy)
		{
			return StartJealousyPage2();
		}
		return null;
	}

	/// <summary>
	/// The first call explains boosting with elements. Later calls show the reminder that an
	/// element can save the beast, but only while the extinction warning is the current step. It
	/// then moves to ExtinctionYouCanSaveThem, which OnSetState uses to schedule the outcome
	/// message a turn later.
	/// </summary>
	public WaitForContinue StartYouCanBoostThem()
	{
		if (inTutorial)
		{
			if (!tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElements))
			{
				state = TutorialState.JealousyFixedWithElements;
				tutorialSectionsSeen.Add(state);
				_StartYouCanBoostThem();
				pausing = true;
				return new WaitForContinue(() => pausing);
			}
			if (state == TutorialState.Extinction)
			{
				Logging.LogInfo("added don't forget overlay");
				state = TutorialState.ExtinctionYouCanSaveThem;
				tutorialSectionsSeen.Add(state);
				GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.extinction2"), saveWithElementPrefab, DismissOverlayOnClick);
				GameManager.instance.onSetState += DismissOverlayOnPresented;
				pausing = true;
				return new WaitForContinue(() => pausing);
			}
		}
		return null;
	}

	/// <summary>
	/// Fires once, when some beast has population 1. The lowest-population beast is stored, since a
	/// beast at 1 exists it has population 1 or less, and it is named in the overlay and checked a
	/// turn later.
	/// </summary>
	public WaitForContinue MaybeStartExtinction()
	{
		if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.Extinction) && GameManager.instance.beastModel.beasts.Any((Beast b) => b.pop == 1))
		{
			ClearEventListeners();
			state = TutorialState.Extinction;
			tutorialSectionsSeen.Add(state);
			beastForExtinctionWarning = GameManager.instance.beastModel.beasts.MinBy((Beast b) => b.pop);
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.extinction1", new Dictionary<string, string>
			{
				{
					"warthog",
					beastForExtinctionWarning.name
				}
			}), null, DismissOverlayOnClick);
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			Logging.LogInfo("TUT: extinction 1");
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		return null;
	}

	/// <summary>
	/// Three cases, tried in order. The first call in a tutorial explains the result of the boost.
	/// During the firefly intro, a fire boost that made a beast newly fabulous gets the "becomes
	/// fabulous" text, and any other fire boost gets the plain fire text. Unlike the feedback
	/// hooks, the two firefly branches leave state at FireflyIntro.
	/// </summary>
	public WaitForContinue EndOfElementBoost(List<ElementIncrease> elementIncreases)
	{
		if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElementsAfterEffect))
		{
			state = TutorialState.JealousyFixedWithElementsAfterEffect;
			tutorialSectionsSeen.Add(state);
			_StartEndOfElementBoost(elementIncreases);
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		if (inTutorial && state == TutorialState.FireflyIntro && elementIncreases.Any((ElementIncrease ei) => ei.elementEffect == BeastModel.ElementEffect.Fire) && elementIncreases.Any((ElementIncrease ei) => ei.beast.isFabulous && !ei.beast.wasFabulousAfterLastCascade))
		{
			ClearEventListeners();
			Beast becameFabulous = elementIncreases.First((ElementIncrease ei) => ei.beast.isFabulous && !ei.beast.wasFabulousAfterLastCascade).beast;
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyResult.becomeFab", new Dictionary<string, string>
			{
				{
					"beast",
					becameFabulous.baseName
				}
			}), null, DismissOverlayOnClick);
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		if (inTutorial && state == TutorialState.FireflyIntro && elementIncreases.Any((ElementIncrease ei) => ei.elementEffect == BeastModel.ElementEffect.Fire))
		{
			ClearEventListeners();
			Beast beast = elementIncreases.First((ElementIncrease ei) => ei.elementEffect == BeastModel.ElementEffect.Fire).beast;
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyResult.fireElement", new Dictionary<string, string>
			{
				{
					"beast",
					beast.baseName
				}
			}), null, DismissOverlayOnClick);
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			pausing = true;
			return new WaitForContinue(() => pausing);
		}
		return null;
	}

	/// <summary>
	/// Subscribes to the game-state and collapse events; OnDisable removes the same four handlers.
	/// </summary>
	private void OnEnable()
	{
		GameManager.instance.onSetState += OnSetState;
		GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer += OnStartCollapseTimer;
		GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer += OnCancelCollapseTimer;
		GameManager.instance.collapseManager.onUpdateCollapseType += OnUpdateCollapseType;
	}

	private void OnDisable()
	{
		GameManager.instance.onSetState -= OnSetState;
		GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer -= OnStartCollapseTimer;
		GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer -= OnCancelCollapseTimer;
		GameManager.instance.collapseManager.onUpdateCollapseType -= OnUpdateCollapseType;
	}

	/// <summary>
	/// Main driver, called on every game-state change. Its branches either start the next intro
	/// step or keep the later hints and extinction follow-up moving.
	/// </summary>
	private void OnSetState(GameManager.State state)
	{
		// Runs even outside tutorial mode. Losing before the intro loop is complete resets the
		// history to only FirstBeast, so the next game skips the turn-0 scan page. OnEnd, called
		// later in this same call, then sees no TryAgain entry and can show the loss overlay
		// again.
		if (state == GameManager.State.End && !DoneIntroLoop)
		{
			tutorialSectionsSeen.Clear();
			tutorialSectionsSeen.Add(TutorialState.FirstBeast);
		}
		if (!inTutorial)
		{
			return;
		}
		// When the game itself presents a migrate, cross or miracle piece, its hint is marked as
		// seen so that hint overlay is never shown.
		if (state == GameManager.State.GamePiecePresented)
		{
			if (GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.Migrate) && !tutorialSectionsSeen.Contains(TutorialState.HintMigrate))
			{
				tutorialSectionsSeen.Add(TutorialState.HintMigrate);
			}
			if (GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.Cross) && !tutorialSectionsSeen.Contains(TutorialState.HintCross))
			{
				tutorialSectionsSeen.Add(TutorialState.HintCross);
			}
			if ((GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleDistraction) || GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleTiming) || GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleWeight)) && !tutorialSectionsSeen.Contains(TutorialState.HintMiracle))
			{
				tutorialSectionsSeen.Add(TutorialState.HintMiracle);
			}
		}
		if (state == GameManager.State.GameBeforePiece)
		{
			// Intro checks, tried in turn order. Turn 0 shows the scan page. A later turn with no
			// beasts repeats it until the second-beast step has been seen.
			if (!DoneIntroLoop)
			{
				if (GameManager.instance.turn == 0 && !tutorialSectionsSeen.Contains(TutorialState.FirstBeast))
				{
					StartFirstBeast();
				}
				if (GameManager.instance.turn > 0 && !GameManager.instance.beastModel.beasts.Any() && !tutorialSectionsSeen.Contains(TutorialState.SecondBeast))
				{
					StartFirstBeast();
				}
				// With exactly one beast, the second-beast page is shown, unless that beast has
				// population 6, in which case the player is asked for a smaller beast.
				if (GameManager.instance.turn > 0 && GameManager.instance.beastModel.beasts.Count() == 1 && !tutorialSectionsSeen.Contains(TutorialState.SecondBeast))
				{
					if (GameManager.instance.beastModel.beasts[0].pop != 6)
					{
						StartSecondBeast();
					}
					else
					{
						PlaceASmallerBeast();
					}
				}
				// When every beast shares one population, for example two beasts at 3, the player
				// is asked for a bigger beast; any other shared value asks for a smaller one.
				// These prompts add nothing to the history, so they repeat each turn until the
				// populations differ.
				if (GameManager.instance.turn > 0 && GameManager.instance.beastModel.beasts.Count() > 1 && !tutorialSectionsSeen.Contains(TutorialState.SecondBeastAfter))
				{
					int pop = GameManager.instance.beastModel.beasts[0].pop;
					if (GameManager.instance.beastModel.beasts.All((Beast b) => b.pop == pop))
					{
						if (pop == 3)
						{
							PlaceABiggerBeast();
						}
						else
						{
							PlaceASmallerBeast();
						}
					}
				}
				// The boost explanation has been reached, so the intro loop is marked done and the
				// later hints run from the next GameBeforePiece.
				if (tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElements))
				{
					tutorialSectionsSeen.Add(TutorialState.DoneIntroLoop);
				}
			}
			else if (GameManager.instance.beastModel.beasts.Any())
			{
				// The turn after the extinction reminder only adds a placeholder marker. At the
				// following GameBeforePiece the stored beast's extinct flag picks the dead or
				// recovered message, once.
				if (this.state == TutorialState.ExtinctionYouCanSaveThem && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn))
				{
					tutorialSectionsSeen.Add(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn);
				}
				else if (tutorialSectionsSeen.Contains(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn) && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionRecovered) && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionDead))
				{
					if (beastForExtinctionWarning.extinct)
					{
						ExtinctionDead();
					}
					else
					{
						ExtinctionRecovered();
					}
				}
				else if (GameManager.instance.beastModel.beasts.All((Beast b) => b.pop != 1))
				{
					if (GameManager.instance.turn > 0 && GameManager.instance.beastModel.beasts.Count() >= 2 && !tutorialSectionsSeen.Contains(TutorialState.HintCross))
					{
						StartHintCross();
					}
					if (GameManager.instance.turn >= 6 && GameManager.instance.beastModel.beasts.Any() && !tutorialSectionsSeen.Contains(TutorialState.FireflyIntro))
					{
						StartFireflyIntro();
					}
					if (GameManager.instance.turn >= 8 && GameManager.instance.beastModel.beasts.Any() && !GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.Migrate) && !tutorialSectionsSeen.Contains(TutorialState.HintMigrate))
					{
						StartHintMigrate();
					}
					// The miracle hint needs turn 10 or later, at least two beasts, at least two
					// different populations, and no miracle piece presented yet.
					if (GameManager.instance.turn >= 10 && GameManager.instance.beastModel.beasts.Count() >= 2 && GameManager.instance.beastModel.beasts.GroupBy((Beast b) => b.pop).Count() > 1 && !GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleDistraction) && !GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleTiming) && !GameManager.instance.pieceManager.GetPieceEverPresentedDuringGame(PieceManager.Piece.MiracleWeight) && !tutorialSectionsSeen.Contains(TutorialState.HintMiracle))
					{
						StartHintMiracle();
					}
				}
			}
			else
			{
				Logging.LogError("No beasts!");
			}
		}
		else if (state == GameManager.State.End)
		{
			OnEnd();
		}
		// Runs after the handling above, so a listener added by a step started during this call
		// already sees this state.
		this.onSetGameStateAutoClear?.Invoke(state);
	}

	/// <summary>
	/// Called before each new overlay or dismissal so callbacks from the previous page cannot fire
	/// against the new one. It does not detach the handlers added to GameManager.onSetState.
	/// </summary>
	private void ClearEventListeners()
	{
		this.onSetGameStateAutoClear = null;
		GameManager.instance.uiManager.tutorialOverlay.ClearListeners();
	}

	/// <summary>
	/// Waits for the first piece to be presented, then moves to the placing page through
	/// ProgressToPlaceFirstBeast.
	/// </summary>
	private void StartFirstBeast()
	{
		ClearEventListeners();
		state = TutorialState.FirstBeast;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.firstBeast"), firstBeastAnimPrefab);
		GameManager.instance.onSetState += ProgressToPlaceFirstBeast;
		Logging.LogInfo("TUT: let's scan first beast");
	}

	/// <summary>
	/// The check on state makes it act only while the first-beast scan page is current.
	/// </summary>
	private void ProgressToPlaceFirstBeast(GameManager.State gmState)
	{
		if (gmState == GameManager.State.GamePiecePresented && state == TutorialState.FirstBeast)
		{
			ClearEventListeners();
			state = TutorialState.FirstBeastPlace;
			tutorialSectionsSeen.Add(state);
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Bottom, Localizer.Value("menu.tutorial.placeFirstBeast"), placeFirstBeastAnimPrefab);
			GameManager.instance.onSetState += DismissOverlayOnPlaced;
			Logging.LogInfo("TUT: let's place first beast");
		}
	}

	private void StartSecondBeast()
	{
		state = TutorialState.SecondBeast;
		tutorialSectionsSeen.Add(state);
		_StartSecondBeast();
	}

	/// <summary>
	/// Names the lowest-population beast and the current score. The callbacks link this page
	/// forward to SecondBeastPage2, which links back here.
	/// </summary>
	private void _StartSecondBeast()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.placeFirstBeastAfter", new Dictionary<string, string>
		{
			{
				"warthog",
				GameManager.instance.beastModel.beasts.MinBy((Beast b) => b.pop).name
			},
			{
				"x",
				GameManager.instance.scoreManager.score.ToString()
			}
		}), null, null, SecondBeastPage2);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: let's place second beast");
	}

	private void SecondBeastPage2()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.secondBeast"), secondBeastAnimPrefab, DismissOverlayOnClick, null, _StartSecondBeast);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: let's place second beast");
	}

	/// <summary>
	/// Names the most recently added beast and its starting population.
	/// </summary>
	private void _StartSecondBeastAfter()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.secondBeastAfter", new Dictionary<string, string>
		{
			{
				"shark",
				GameManager.instance.beastModel.beasts.Last().name
			},
			{
				"x",
				GameManager.instance.beastModel.beasts.Last().startPop.ToString()
			}
		}), null, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: placed second beast");
	}

	private void PlaceABiggerBeast()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.placeBiggerBeast"), secondBeastAnimPrefab, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: let's place bigger beast");
	}

	private void PlaceASmallerBeast()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.placeSmallerBeast"), firstBeastAnimPrefab, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: let's place smaller beast");
	}

	private void StartHintMigrate()
	{
		ClearEventListeners();
		state = TutorialState.HintMigrate;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.hintMigrate"), hintMigratePrefab, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: try migrate?");
	}

	/// <summary>
	/// The Contains check keeps the history from getting a second HintCross entry when this runs
	/// again.
	/// </summary>
	private void StartHintCross()
	{
		ClearEventListeners();
		state = TutorialState.HintCross;
		if (!tutorialSectionsSeen.Contains(TutorialState.HintCross))
		{
			tutorialSectionsSeen.Add(state);
		}
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.hintCross"), hintCrossPrefab, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: try cross?");
	}

	/// <summary>
	/// Page 1 and page 2 link to each other, and each visit appends CrossDone. Only page 2 offers
	/// the dismiss-on-click callback.
	/// </summary>
	private void DoneCrossPage1()
	{
		ClearEventListeners();
		state = TutorialState.CrossDone;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.crossDone.page1", new Dictionary<string, string>
		{
			{
				"beast",
				doneCrossBeast.name
			}
		}), null, null, DoneCrossPage2);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void DoneCrossPage2()
	{
		ClearEventListeners();
		state = TutorialState.CrossDone;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.crossDone.page2", new Dictionary<string, string>
		{
			{
				"beast",
				doneCrossBeast.name
			}
		}), null, null, DismissOverlayOnClick, DoneCrossPage1);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	/// <summary>
	/// Three linked pages. Page 1 hides the scan-select sprite, and page 2 shows it again.
	/// </summary>
	private void StartFireflyIntro()
	{
		state = TutorialState.FireflyIntro;
		tutorialSectionsSeen.Add(state);
		FireflyIntroPage1();
	}

	private void FireflyIntroPage1()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = true;
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.fireflyIntro.page1"), fireflyPrefab, null, FireflyIntroPage2);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void FireflyIntroPage2()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyIntro.page2"), null, null, FireflyIntroPage3, FireflyIntroPage1);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void FireflyIntroPage3()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.fireflyIntro.page3"), null, DismissOverlayOnClick, null, FireflyIntroPage2);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void StartHintMiracle()
	{
		ClearEventListeners();
		state = TutorialState.HintMiracle;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.hintMiracle"), hintMiraclePrefab, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: try a miracle?");
	}

	/// <summary>
	/// Shows jealousy page 1 and holds the game; pausing is set after the overlay so the returned
	/// closure sees it true.
	/// </summary>
	private WaitForContinue StartJealousy()
	{
		_StartJealousy();
		pausing = true;
		return new WaitForContinue(() => pausing);
	}

	private void _StartJealousy()
	{
		ClearEventListeners();
		state = TutorialState.Jealousy;
		tutorialSectionsSeen.Add(state);
		// Names the beast with the highest population.
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.jealousy.page1", new Dictionary<string, string>
		{
			{
				"shark",
				GameManager.instance.beastModel.beasts.MaxBy((Beast b) => b.pop).name
			}
		}), null, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: here's what's up with jealousy");
	}

	private WaitForContinue StartJealousyPage2()
	{
		JealousyPage2();
		pausing = true;
		return new WaitForContinue(() => pausing);
	}

	private void JealousyPage2()
	{
		ClearEventListeners();
		// Names both ends of the population range: the highest as the shark and the lowest as the
		// warthog.
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.jealousy.page2", new Dictionary<string, string>
		{
			{
				"shark",
				GameManager.instance.beastModel.beasts.MaxBy((Beast b) => b.pop).name
			},
			{
				"warthog",
				GameManager.instance.beastModel.beasts.MinBy((Beast b) => b.pop).name
			}
		}), null, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void _StartYouCanBoostThem()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.jealousy.boost", new Dictionary<string, string>
		{
			{
				"warthog",
				GameManager.instance.beastModel.beasts.MinBy((Beast b) => b.pop).name
			}
		}), saveWithElementPrefab, null, YouCanBoostThemPage2);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: fix jealousy with elements");
	}

	/// <summary>
	/// Picks the illustration from the element of the lowest-population beast. Any element other
	/// than Air, Land or Sea throws.
	/// </summary>
	private void YouCanBoostThemPage2()
	{
		ClearEventListeners();
		GameObject prefab;
		switch (GameManager.instance.beastModel.beasts.MinBy((Beast b) => b.pop).element)
		{
		case BeastModel.Element.Air:
			prefab = airElementsPrefab;
			break;
		case BeastModel.Element.Land:
			prefab = landElementsPrefab;
			break;
		case BeastModel.Element.Sea:
			prefab = seaElementsPrefab;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, Localizer.Value("menu.tutorial.jealousy.boost2"), prefab, DismissOverlayOnClick, null, _StartYouCanBoostThem);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private void ExtinctionDead()
	{
		ClearEventListeners();
		state = TutorialState.ExtinctionDead;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.extinctionDead", new Dictionary<string, string>
		{
			{
				"warthog",
				beastForExtinctionWarning.name
			}
		}), null, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: extinction dead");
	}

	private void ExtinctionRecovered()
	{
		ClearEventListeners();
		state = TutorialState.ExtinctionRecovered;
		tutorialSectionsSeen.Add(state);
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.extinctionRecovered", new Dictionary<string, string>
		{
			{
				"warthog",
				beastForExtinctionWarning.name
			}
		}), null, DismissOverlayOnClick);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
		Logging.LogInfo("TUT: extinction dead");
	}

	/// <summary>
	/// Uses the first beast's population as the reference. A boost that includes fire gets the fire
	/// text; otherwise the text depends on whether every beast now has that same population. All
	/// three texts name the boosted beast with the lowest starting population, so elementIncreases
	/// must not be empty.
	/// </summary>
	private void _StartEndOfElementBoost(List<ElementIncrease> elementIncreases)
	{
		ClearEventListeners();
		int pop = GameManager.instance.beastModel.beasts.First().pop;
		if (elementIncreases.Any((ElementIncrease ei) => ei.elementEffect == BeastModel.ElementEffect.Fire))
		{
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.jealousy.boostafter1.fire", new Dictionary<string, string>
			{
				{
					"warthog",
					elementIncreases.Select((ElementIncrease ei) => ei.beast).MinBy((Beast b) => b.startPop).name
				}
			}), null, DismissOverlayOnClick);
		}
		else if (GameManager.instance.beastModel.beasts.All((Beast b) => b.pop == pop))
		{
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.jealousy.boostafter1", new Dictionary<string, string>
			{
				{
					"warthog",
					elementIncreases.Select((ElementIncrease ei) => ei.beast).MinBy((Beast b) => b.startPop).name
				}
			}), null, DismissOverlayOnClick);
		}
		else
		{
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Top, Localizer.Value("menu.tutorial.jealousy.boostafter1.noteven", new Dictionary<string, string>
			{
				{
					"warthog",
					elementIncreases.Select((ElementIncrease ei) => ei.beast).MinBy((Beast b) => b.startPop).name
				}
			}), null, DismissOverlayOnClick);
		}
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	private WaitForContinue StartExplainMiracles()
	{
		_StartExplainMiracles();
		pausing = true;
		return new WaitForContinue(() => pausing);
	}

	/// <summary>
	/// Exceptions are caught and logged. An empty currentMiracles list, for example, would fail at
	/// the index after state and history were already updated. Only the Distraction category gets
	/// its own text; every other category gets the haste text.
	/// </summary>
	private void _StartExplainMiracles()
	{
		try
		{
			ClearEventListeners();
			state = TutorialState.ExplainMiracles;
			tutorialSectionsSeen.Add(state);
			if (GameManager.instance.miracleManager.currentMiracles[0].category == MiracleManager.MiracleCategory.Distraction)
			{
				GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.miracles.page1.distraction"), miraclesPage1Prefab, null, ExplainMiraclesPage2);
			}
			else
			{
				GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.miracles.page1.haste"), miraclesPage1Prefab, null, ExplainMiraclesPage2);
			}
			GameManager.instance.onSetState += DismissOverlayOnPresented;
			Logging.LogInfo("TUT: here's what's up with miracles");
		}
		catch (Exception e)
		{
			Logging.LogException(e);
		}
	}

	private void ExplainMiraclesPage2()
	{
		ClearEventListeners();
		GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, Localizer.Value("menu.tutorial.miracles.page2"), miraclesPage2Prefab, DismissOverlayOnClick, null, _StartExplainMiracles);
		GameManager.instance.onSetState += DismissOverlayOnPresented;
	}

	/// <summary>
	/// Closes the overlay when the next piece is presented and detaches itself. If the firefly
	/// intro was left on page 1, the scan-select sprite is shown again.
	/// </summary>
	private void DismissOverlayOnPresented(GameManager.State gmState)
	{
		if (gmState == GameManager.State.GamePiecePresented)
		{
			ClearEventListeners();
			GameManager.instance.onSetState -= DismissOverlayOnPresented;
			pausing = false;
			if (state == TutorialState.FireflyIntro)
			{
				GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;
			}
			GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
		}
	}

	/// <summary>
	/// Same as the presented version, but triggered when a piece is played.
	/// </summary>
	private void DismissOverlayOnPlaced(GameManager.State gmState)
	{
		if (gmState == GameManager.State.GamePiecePlayed)
		{
			ClearEventListeners();
			pausing = false;
			GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
		}
	}

	/// <summary>
	/// Click dismissal also detaches DismissOverlayOnPresented, so that handler cannot fire later
	/// for an overlay that is already closed.
	/// </summary>
	private void DismissOverlayOnClick()
	{
		ClearEventListeners();
		GameManager.instance.onSetState -= DismissOverlayOnPresented;
		GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
		pausing = false;
	}

	/// <summary>
	/// The tutorial ends only when every TutorialState value appears in the history. Otherwise,
	/// before the intro loop is done, it shows the try-again overlay once per history. The overlay
	/// uses the "not scanned" text if the last volcano message was NOT_SCANNED or WRONG_PIECE. The
	/// volcano overlay is hidden in every case.
	/// </summary>
	private void OnEnd()
	{
		Logging.LogInfo("TUT: on end");
		if (!allTutorialSections.Except(tutorialSectionsSeen).Any())
		{
			_inTutorialDuringCooperativeGameType = false;
			Logging.LogInfo("TUT: FIN");
		}
		else if (!tutorialSectionsSeen.Any((TutorialState s) => s == TutorialState.TryAgain) && !DoneIntroLoop)
		{
			ClearEventListeners();
			state = TutorialState.TryAgain;
			tutorialSectionsSeen.Add(state);
			string lossText;
			if (tutorialVolcanoMessage == TutorialVolcanoMessage.NOT_SCANNED || tutorialVolcanoMessage == TutorialVolcanoMessage.WRONG_PIECE)
			{
				lossText = Localizer.Value("menu.tutorial.loss.notscanned");
			}
			else
			{
				lossText = Localizer.Value("menu.tutorial.loss");
			}
			GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.TextAndImage, lossText, endTryAgainPrefab, DismissOverlayOnClick);
		}
		HideVolcanoText();
	}

	private void OnStartCollapseTimer(WeightManager.CollapseType type)
	{
		if (inTutorial)
		{
			SetCollapseType(type);
		}
	}

	/// <summary>
	/// Updates only while a volcano message is showing, so changes in collapse type outside an
	/// active warning are ignored.
	/// </summary>
	private void OnUpdateCollapseType(WeightManager.CollapseType type)
	{
		if (tutorialVolcanoMessage != TutorialVolcanoMessage.NONE)
		{
			SetCollapseType(type);
		}
	}

	private void OnCancelCollapseTimer()
	{
		if (tutorialVolcanoMessage != TutorialVolcanoMessage.NONE)
		{
			HideVolcanoText();
		}
	}

	private void HideVolcanoText()
	{
		tutorialVolcanoMessage = TutorialVolcanoMessage.NONE;
		GameManager.instance.uiManager.tutorialVolcanoOverlay.Hide();
	}

	/// <summary>
	/// Maps the collapse type to a message. Unknown means NOT_SCANNED before any piece has been
	/// played and REBUILD afterwards, and an unlisted type throws. If the message is unchanged, the
	/// overlay is left alone.
	/// </summary>
	private void SetCollapseType(WeightManager.CollapseType type)
	{
		TutorialVolcanoMessage tutorialVolcanoMessage = TutorialVolcanoMessage.NONE;
		switch (type)
		{
		case WeightManager.CollapseType.PlacingSteadyUnder:
			tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			break;
		case WeightManager.CollapseType.PlacingSteadyBetween:
			tutorialVolcanoMessage = TutorialVolcanoMessage.WRONG_PIECE;
			break;
		case WeightManager.CollapseType.PlacingSteadyOver:
			tutorialVolcanoMessage = TutorialVolcanoMessage.WRONG_PIECE;
			break;
		case WeightManager.CollapseType.PlacingLiveUnder:
			tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			break;
		case WeightManager.CollapseType.Unstable:
			tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			break;
		case WeightManager.CollapseType.StableOver:
			tutorialVolcanoMessage = TutorialVolcanoMessage.NOT_SCANNED;
			break;
		case WeightManager.CollapseType.StableUnder:
			tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			break;
		case WeightManager.CollapseType.LiveOver:
			tutorialVolcanoMessage = TutorialVolcanoMessage.NOT_SCANNED;
			break;
		case WeightManager.CollapseType.LiveUnder:
			tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			break;
		case WeightManager.CollapseType.Unknown:
			if (GameManager.instance.pieceManager.piecesPlayed == 0)
			{
				tutorialVolcanoMessage = TutorialVolcanoMessage.NOT_SCANNED;
			}
			else
			{
				tutorialVolcanoMessage = TutorialVolcanoMessage.REBUILD;
			}
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		if (tutorialVolcanoMessage == this.tutorialVolcanoMessage)
		{
			return;
		}
		this.tutorialVolcanoMessage = tutorialVolcanoMessage;
		// The rebuild text is shown at most nine times per history. After that, REBUILD is still
		// stored but the overlay is hidden.
		if (this.tutorialVolcanoMessage == TutorialVolcanoMessage.REBUILD && tutorialSectionsSeen.Count((TutorialState s) => s == TutorialState.VolcanoRestack) >= 9)
		{
			GameManager.instance.uiManager.tutorialVolcanoOverlay.Hide();
			return;
		}
		string text = null;
		Dictionary<string, string> args = null;
		switch (this.tutorialVolcanoMessage)
		{
		case TutorialVolcanoMessage.REBUILD:
			// Cycles through three texts by count: with 4 earlier rebuilds, 4 % 3 = 1 gives
			// "menu.tutorial.volcano1", and the count then becomes 5.
			text = "menu.tutorial.volcano" + tutorialSectionsSeen.Count((TutorialState s) => s == TutorialState.VolcanoRestack) % 3;
			tutorialSectionsSeen.Add(TutorialState.VolcanoRestack);
			break;
		case TutorialVolcanoMessage.NOT_SCANNED:
			text = "menu.tutorial.volcano.notscanned";
			break;
		case TutorialVolcanoMessage.WRONG_PIECE:
		{
			// Reads the piece waiting on top of the stack. When that piece is a core beast, the
			// message names it.
			PieceManager.Piece pieceToResolve = GameManager.instance.stackManager.AttemptGetTopStackEntry().pieceStackEntry.pieceToResolve;
			if (pieceToResolve.IsCoreBeast())
			{
				text = "menu.tutorial.volcano.wrongpiecebeast";
				args = new Dictionary<string, string>
				{
					{
						"beast",
						GameManager.instance.pieceManager.GetPieceAssets(pieceToResolve).name
					}
				};
			}
			else
			{
				text = "menu.tutorial.volcano.wrongpiece";
			}
			break;
		}
		default:
			throw new ArgumentOutOfRangeException();
		}
		string s2 = ((args != null) ? Localizer.Value(text, args) : Localizer.Value(text));
		GameManager.instance.uiManager.tutorialVolcanoOverlay.Show(s2);
	}
}
