/*
 * Shows a prompt on one of three panels (World, Constellation or WorldOverlay) and hides it again.
 * Each panel has its own animator, iris circle, body text and region label. The public
 * Show...IfNecessary methods read a stack entry to choose the panel and the localized text, then
 * call Show. Show records _state, fires onShowSelmevoPrompt and plays the appear animation. Hide
 * reads _state to close that same panel and fires onHideSelmevoPrompt. The WorldOverlay panel also
 * has three pages, chosen by _worldOverlayState, and this must be set before Show runs; a UI
 * sequence start, a stack change or a competitive collapse each hides the prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class UICompetitiveSelmevoPrompt : MonoBehaviour
{
	public enum State
	{
		Hidden,
		World,
		Constellation,
		WorldOverlay
	}

	public enum WorldOverlayState
	{
		CardPrompt,
		LegendaryRequirements,
		LegendaryRequirementsConfirmation
	}

	/// <summary>
	/// Each State except Hidden uses its own animator, iris, body text and region text from the
	/// fields below, and Show and Hide pick the set with a switch on _state.
	/// </summary>
	public Animator _selmevoWorld;
	public Animator _selmevoConstellation;
	public Animator _selmevoWorldOverlay;
	public UITutorialIris _circleWorld;
	public UITutorialIris _circleConstellation;
	public UITutorialIris _circleWorldOverlay;
	public TextMeshProUGUI _bodyTextWorld;
	public TextMeshProUGUI _regionTextWorld;
	public TextMeshProUGUI _bodyTextConstellation;
	public TextMeshProUGUI _regionTextConstellation;
	public TextMeshProUGUI _bodyTextWorldOverlay;
	public TextMeshProUGUI _regionTextWorldOverlay;
	public GameObject _worldOverlayCardPromptPage;
	public GameObject _worldOverlayLegendaryRequirementPage;
	public GameObject _worldOverlayLegendaryRequirementConfirmation;

	/// <summary>
	/// Receives the legendary requirement text built by LegendaryBeastText; it is separate from the
	/// overlay body text, which is left empty for that prompt.
	/// </summary>
	public TextMeshProUGUI _legendaryRequirementsFailedText;

	public delegate void OnShowSelmevoPrompt();

	public delegate void OnHideSelmevoPrompt();


	[Header("Internal")]
	public State _state;
	public WorldOverlayState _worldOverlayState;
	
	/// <summary>
	/// Set by ShowLegendaryRequirementsPrompt and read through ScannedLegendary; Hide doesn't clear
	/// it, so it keeps the last scanned piece.
	/// </summary>
	public PieceManager.PieceData _scannedLegendary;

	public event OnShowSelmevoPrompt onShowSelmevoPrompt;
	public event OnHideSelmevoPrompt onHideSelmevoPrompt;

	public bool IsHdden => _state == State.Hidden;
	public PieceManager.PieceData ScannedLegendary => _scannedLegendary;
	
	/// <summary>
	/// Shows the present prompt on the World panel with the entry's presented piece, labelled with
	/// the placing player's region.
	/// </summary>
	public void ShowPresentPromptIfNecessary(StackEntry stackEntry)
	{
		PromptPresentArtefact(stackEntry.pieceStackEntry);
	}

	/// <summary>
	/// Checks the cases in priority order: a stolen piece wins over the finish-placing rule, which
	/// wins over a randomised piece. If none applies, nothing is shown and the current state is
	/// left alone. The stolen and randomised prompts use the benefiting player's region, and the
	/// finish-placing prompt uses the placing player's.
	/// </summary>
	public void ShowPlacePromptIfNecessary(StackEntry stackEntry)
	{
		if (stackEntry.pieceStackEntry.stolen)
		{
			PromptArtefactStolen(stackEntry.pieceStackEntry.maybeCompetitivePlayerToBenefit.region);
		}
		else if (ShouldShowFinishPlacingBeforeChallengePrompt(stackEntry.pieceStackEntry))
		{
			PromptFinishPlacingBeforeChallenge(stackEntry.pieceStackEntry);
		}
		else if (stackEntry.pieceStackEntry.pieceToPresent != stackEntry.pieceStackEntry.pieceToResolve)
		{
			PromptArtefactRandomised(
				stackEntry.pieceStackEntry.maybeCompetitivePlayerToBenefit.region,
				stackEntry.pieceStackEntry.pieceToPresent,
				stackEntry.pieceStackEntry.pieceToResolve
				);
		}
	}

	public void ShowOutOfPiecesPrompt(BeastModel.Element region)
	{
		// Set before Show, because Show activates the overlay page from this field.
		_worldOverlayState = WorldOverlayState.CardPrompt;
		Show(State.WorldOverlay,Localizer.Value("battles.selmevoPrompt.CelestialChallenge.OutOfArtefacts"),region);
	}

	public void ShowLegendaryRequirementsPrompt(PieceManager.PieceData piece)
	{
		// Stored before showing, so callers can read it back through ScannedLegendary while the
		// requirement page is up.
		_scannedLegendary = piece;
		_worldOverlayState = WorldOverlayState.LegendaryRequirements;
		// Fills _legendaryRequirementsFailedText, which carries the message, so the body text
		// passed to Show is empty.
		LegendaryBeastText(piece);
		// The region comes from the current player rather than from a stack entry.
		var region = GameManager.instance.playerManager.currentPlayer.region;
		Show(State.WorldOverlay,string.Empty,region);
	}

	/// <summary>
	/// Moves the overlay from the requirements page to the confirmation page, updating both
	/// _worldOverlayState and the visible page without replaying the panel animation.
	/// </summary>
	public void OnPressChangeLegendaryRequirementsPage()
	{
		SetWorldOverlayState(_worldOverlayState = WorldOverlayState.LegendaryRequirementsConfirmation);
	}

	public void Hide()
	{
		// Calling this while already hidden does nothing and fires no event, so the three
		// subscribed events can call it freely.
		if (_state != State.Hidden)
		{
			Animator animator = null;
			UITutorialIris circle = null;
			switch (_state)
			{
				case State.World:
					animator = _selmevoWorld;
					circle = _circleWorld;
					break;
				case State.Constellation:
					animator = _selmevoConstellation;
					circle = _circleConstellation;
					break;
				case State.WorldOverlay:
					animator = _selmevoWorldOverlay;
					circle = _circleWorldOverlay;
					break;
				default:
					// Reached only for a State value not listed here, since Hidden is excluded
					// above.
					throw new ArgumentOutOfRangeException("Trying to Hide UICompetitiveSelmevoPrompt from invalid State");
			}
			animator.SetTrigger("disappear");
			circle.CancelTweens();
			// The circle is deactivated only after its out tween finishes.
			circle.TweenOut(delegate
			{
				circle.gameObject.SetActive(false);
				circle.gameObject.SetActive(false);
			});
			// The state is cleared before the event fires, so handlers already see IsHdden as
			// true.
			_state = State.Hidden;
			
			if (onHideSelmevoPrompt != null)
			{
				onHideSelmevoPrompt();
			}
		}
	}

	private void Start()
	{
		// Every panel and iris starts inactive; Show activates the one it needs.
		_selmevoWorld.gameObject.SetActive(false);
		_selmevoConstellation.gameObject.SetActive(false);
		_selmevoWorldOverlay.gameObject.SetActive(false);
		_circleWorld.gameObject.SetActive(false);
		_circleConstellation.gameObject.SetActive(false);
		_circleWorldOverlay.gameObject.SetActive(false);
		// Each of these three events hides any visible prompt.
		GameManager.instance.uiManager.onUISequenceStarted += OnUISequenceStarted;
		GameManager.instance.stackManager.onStackChanged += OnStackChanged;
		GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCompetitiveCollapse;
	}

	private void OnDestroy()
	{
		// GameManager may already be destroyed during teardown, and in that case unsubscribing is
		// skipped.
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onUISequenceStarted -= OnUISequenceStarted;
			GameManager.instance.stackManager.onStackChanged -= OnStackChanged;
			GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnStartCompetitiveCollapse;
		}
	}

	private void OnUISequenceStarted()
	{
		Hide();
	}

	private void OnStackChanged()
	{
		Hide();
	}

	private void OnStartCompetitiveCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
	{
		Hide();
	}

	private bool ShouldShowFinishPlacingBeforeChallengePrompt(PieceStackEntry pieceStackEntry)
	{
		// True only when this entry is not a challenge itself and at least one piece entry on the
		// stack is a challenge. For example, a normal placement with a challenge entry elsewhere
		// on the stack returns true.
		return !pieceStackEntry.challenge && GameManager.instance.stackManager.stackEntries.Where((StackEntry se) => se.IsPieceStackEntry()).Select((StackEntry se) => se.pieceStackEntry).Any((PieceStackEntry pse) => pse.challenge);
	}

	private void PromptArtefactStolen(BeastModel.Element region)
	{
		Show(State.Constellation, Localizer.Value("battles.selmevoPrompt.ThankYouKindly.Place"), region);
	}

	private void PromptArtefactRandomised(BeastModel.Element region,PieceManager.Piece originalArtefact, PieceManager.Piece newArtefact)
	{
		// The placeholders are swapped by plain string replacement: {original_artefact} gets the
		// presented piece's name and {new_artefact} gets the resolved piece's name.
		string bodyText = Localizer.Value("battles.selmevoPrompt.PureChaos.Place").Replace("{original_artefact}", originalArtefact.GetName());
		bodyText = bodyText.Replace("{new_artefact}", (newArtefact).GetName());
		Show(State.Constellation, bodyText,region);
	}

	private void PromptPresentArtefact(PieceStackEntry pieceStackEntry)
	{
		ShowPieceStackEntryPrompt(State.World, "battles.selmevoPrompt.CelestialChallenge.Present", pieceStackEntry);
	}

	private void PromptFinishPlacingBeforeChallenge(PieceStackEntry pieceStackEntry)
	{
		ShowPieceStackEntryPrompt(State.Constellation, "battles.selmevoPrompt.CelestialChallenge.PlaceBeforeChallenge", pieceStackEntry);
	}

	private void ShowPieceStackEntryPrompt(State state, string localizationId, PieceStackEntry pieceStackEntry)
	{
		// The presented piece's name is passed to the localizer under the key artefact.
		var replacements = new Dictionary<string, string>
		{
			{"artefact", pieceStackEntry.pieceToPresent.GetName()}
		};
		// Only a WorldOverlay request resets the overlay page to the card prompt; World and
		// Constellation requests leave _worldOverlayState untouched.
		if (state == State.WorldOverlay)
			_worldOverlayState = WorldOverlayState.CardPrompt;
		Show(state, Localizer.Value(localizationId, replacements), pieceStackEntry.maybeCompetitivePlayerToPlace.region);
	}

	private void Show(State state, string bodyTextString, BeastModel.Element region)
	{
		// Recorded first, so the switch below and any later Hide use the new panel.
		_state = state;
		Animator animator = null;
		UITutorialIris circle = null;
		TextMeshProUGUI bodyText = null;
		TextMeshProUGUI regionText = null;

		// Listeners run before any panel is set up.
		if (onShowSelmevoPrompt != null)
		{
			onShowSelmevoPrompt();
		}
		
		switch (_state)
		{
			case State.World:
				animator = _selmevoWorld;
				circle = _circleWorld;
				bodyText = _bodyTextWorld;
				regionText = _regionTextWorld;
				break;
			case State.Constellation:
				animator = _selmevoConstellation;
				circle = _circleConstellation;
				bodyText = _bodyTextConstellation;
				regionText = _regionTextConstellation;
				break;
			case State.WorldOverlay:
				animator = _selmevoWorldOverlay;
				circle = _circleWorldOverlay;
				bodyText = _bodyTextWorldOverlay;
				regionText = _regionTextWorldOverlay;
				// Activates the overlay page that the caller chose earlier through
				// _worldOverlayState.
				SetWorldOverlayState(_worldOverlayState);
				break;
			default:
				throw new ArgumentOutOfRangeException("Trying to Show UICompetitiveSelmevoPrompt using invalid State");
		}
		// Stops any unfinished tween on this iris before starting it again.
		circle.CancelTweens();
		regionText.gameObject.SetActive(true);
		regionText.text = region.GetName();
		// The label color comes from the player who owns this region.
		regionText.color = GameManager.instance.playerManager.GetPlayerByRegion(region).color;
		bodyText.text = bodyTextString;
		animator.gameObject.SetActive(true);
		animator.SetTrigger("appear");
		circle.gameObject.SetActive(true);
		// The iris starts from zero scale, so TweenIn grows it from nothing.
		circle.SetScale(0f);
		circle.TweenIn();
	}

	private void SetWorldOverlayState(WorldOverlayState worldOverlayState)
	{
		// All three pages are turned off first, so exactly one is active afterwards; a value
		// outside the enum leaves none active.
		_worldOverlayCardPromptPage.SetActive(false);
		_worldOverlayLegendaryRequirementPage.SetActive(false);
		_worldOverlayLegendaryRequirementConfirmation.SetActive(false);
		switch (worldOverlayState)
		{
			case WorldOverlayState.CardPrompt:
				_worldOverlayCardPromptPage.SetActive(true);
				break;
			case WorldOverlayState.LegendaryRequirements:
				_worldOverlayLegendaryRequirementPage.SetActive(true);
				break;
			case WorldOverlayState.LegendaryRequirementsConfirmation:
				_worldOverlayLegendaryRequirementConfirmation.SetActive(true);
				break;
		}
	}

	private void LegendaryBeastText(PieceManager.PieceData piece)
	{
		var replacements = new Dictionary<string, string>();
		string suffix = null;
		var requirements = piece.assets.requirements;
		// The count still missing; for example, 5 required with 3 met gives 2.
		int remaining = requirements.TotalRequired() - requirements.TotalTowardsRequirementsMet();
		// Only some piece types add a placeholder value; MobyBrick and any unlisted type use the
		// text with no replacements.
		switch (piece.type)
		{
			case PieceManager.Piece.Hotbelly:
				replacements.Add("remaining_beasts",$"{remaining}");
				break;
			case PieceManager.Piece.MobyBrick:
				break;
			case PieceManager.Piece.FancyPrance:
				replacements.Add("remaining_elements",$"{remaining}");
				break;
			case PieceManager.Piece.Omnibeast:
				replacements.Add("remaining_beasts",$"{remaining}");
				// For example, remaining 2 picks .plural, while 1 or 0 picks .singular.
				suffix = (remaining > 1) ? ".plural" : ".singular";
				break;
		}
		// The key is the fixed prefix plus the piece type name; a null suffix adds nothing, so the
		// other types use the bare key.
		_legendaryRequirementsFailedText.text = Localizer.Value("battles.selmevoPrompt.LegendaryRequirements." + piece.type.ToString() + suffix, replacements);
	}
}
