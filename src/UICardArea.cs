/*
 * Drives the card area for the top entry of the game's stack: the title, prompt and description
 * texts, the confirm button, the card stack display, the liquid and the cave rock layers, all
 * coloured by the owning player's region. ResetView is the central rebuild from stack and
 * card-manager state. It runs on start, on game reset, on card-manager state and stack change
 * events (unless _ignoreModelEvents is set), and whenever a UI sequence finishes. Holding the
 * confirm button starts _confirmTween, and Update feeds its 0 to 1 progress into screenshake,
 * flash, liquid level and the guardian's charge. The tween's end calls OnConfirmDone, which
 * confirms the card, while an early release calls ClearCharging. The public Display, Fade, Scale
 * and Shake methods animate nope, pure-chaos and piece-selection presentations on top of that
 * state.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using UnityEngine;
using System;
using SVGImporter;

public class UICardArea : MonoBehaviour {

    /// <summary>
    /// Visual set for one region. rockLayers is indexed in parallel with _rockLayerSVGRenderers, so
    /// it needs at least as many entries as there are renderers or the rock loops throw.
    /// </summary>
    [Serializable]
    public class PlayerConfiguration {
        public BeastModel.Element region;
        public List<SVGAsset> rockLayers;
        public SVGAsset buttonBackground;
        public SVGAsset cardBackground;
        public SVGAsset currentCardBackground;
        public SVGAsset cardHighlight;
        public SVGAsset liquidFront;
        public SVGAsset liquidBack;
        public Color color;
    }

	/// <summary>
	/// Looked up by region. ResetView uses Single, so exactly one entry per region is required
	/// there, while other methods take the first match.
	/// </summary>
	public List<PlayerConfiguration> _playerConfigurations;

    public TMPro.TMP_Text _titleText;
    public TMPro.TMP_Text _promptText;
    public TMPro.TMP_Text _descriptionText;
    public UICardAreaButton _confirmButton;
    public UIStack _cardStack;
    public UICardAreaLiquid _liquid;

    /// <summary>
    /// Seconds the confirm button must be held; passed as the duration to _confirmTween.Start.
    /// </summary>
    public float _confirmHoldTime = 3f;
    /// <summary>
    /// Both curves are evaluated with the tween progress, which runs from 0 at press to 1 at
    /// confirmation.
    /// </summary>
    public AnimationCurve _screenshakeCurve;
    public AnimationCurve _flashCurve;

    public enum CardAreaState {
        Inactive,
        ActivatingCard
    }

    /// <summary>
    /// While true, card-manager and stack events do not rebuild the view. OnConfirmDone sets it so
    /// the view stays put during the UI sequence that confirming may start, and a finished sequence
    /// or a game reset clears it.
    /// </summary>
    public bool _ignoreModelEvents;

    /// <summary>
    /// Remembers whether a card was already shown, so the "CardPlayed" sound plays only on the
    /// change from Inactive to ActivatingCard.
    /// </summary>
    private CardAreaState _cardAreaState;
    /// <summary>
    /// Created in Awake and advanced by hand in Update rather than by itself.
    /// </summary>
    private ManualTween _confirmTween;
    private Vector2 _fullProgressBarSizeDelta;

    /// <summary>
    /// Cave background layers; renderer i always receives rockLayers[i] of whichever configuration
    /// is active.
    /// </summary>
    public List<SVGRenderer> _rockLayerSVGRenderers;

    /// <summary>
    /// Colours and art used for a noped card instead of any player's region.
    /// </summary>
    public PlayerConfiguration _nopeConfiguration;

    public GameObject _nextButton;

    public TMPro.TMP_FontAsset _defaultCaveTitleFont;
    public TMPro.TMP_FontAsset _constellationCaveTitleFont;

    //UI for charging
    private UIWorldGuardian _currentGuardian;

    /// <summary>
    /// Baseline captured by StartCardShake and restored by EndCardShake.
    /// </summary>
    private Transform _cardStackCard;
    private Vector2 _shakeCoords;
    private Vector2 _initialCardPos;
    private Vector2 _initialCardScale;
    private Vector2 _initialTextPos;
    private Vector2 _initialTextScale;

    public bool IsWaitingForBeastSelection() {
        return GameManager.instance.cardManager.IsWaitingForBeastSelections();
    }

    /// <summary>
    /// Clicks are ignored unless the card manager is waiting for beast selections.
    /// </summary>
    public void OnBeastClicked(UIBeast uiBeast) {
        if (GameManager.instance.cardManager.IsWaitingForBeastSelections()) {
            GameManager.instance.sfxManager.PlayDefinitionWithName("BeastPickedForCard");
            GameManager.instance.cardManager.BeastPicked(uiBeast.beast);
        }
    }

    /// <summary>
    /// Shows the noped card as if it were on top of the stack without touching the stack manager,
    /// then paints the cave in the nope colours.
    /// </summary>
    public void DisplayNopeCave(CardStackEntry nopedCard) {
        // Copies the list so that appending the preview entry leaves the manager's stack
        // unchanged.
        List<StackEntry> previewStackEntries = new List<StackEntry>(GameManager.instance.stackManager.stackEntries);
        previewStackEntries.Add(new StackEntry(nopedCard));
        UpdateStackDisplay(previewStackEntries.AsReadOnly());

        _liquid.Reset();
        _confirmButton.gameObject.SetActive(false);
        _promptText.gameObject.SetActive(false);
        _descriptionText.gameObject.SetActive(false);
        GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
        _titleText.text = nopedCard.card.upperName;
        _titleText.color = _nopeConfiguration.color;
        for (int i = 0; i < _rockLayerSVGRenderers.Count; i++) {
            _rockLayerSVGRenderers[i].vectorGraphics = _nopeConfiguration.rockLayers[i];
        }
        _liquid.OverrideWaterColour(_nopeConfiguration);
        // Runs after UpdateStackDisplay, so the current entry is the appended noped card.
        _cardStack.GetCurrentStackEntry().OverrideCardBackground(_nopeConfiguration);
        _cardStack.GetCurrentStackEntry().TurnOffHighlight();
        ShowCardStack();
        _liquid.gameObject.SetActive(true);
        _titleText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the top stack entry, a card or a piece, in its player's cave at full rock alpha with
    /// the title visible.
    /// </summary>
    public void DisplayPureChaosCave(CompetitivePlayer player, StackEntry stackEntry)
    {
        _liquid.Reset();
        _confirmButton.gameObject.SetActive(false);
        _promptText.gameObject.SetActive(false);
        _descriptionText.gameObject.SetActive(false);
        UpdateStackDisplay(GameManager.instance.stackManager.stackEntries);
        GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
        // Captured before any scaling so that ResetStackScale can restore the card's size.
        _initialCardScale = _cardStack.GetCurrentStackEntry().transform.localScale;

        // SetCardCave hides the title, which is why the title is re-enabled at the end of this
        // method.
        SetCardCave(player, 1f);
        if (stackEntry.IsCardStackEntry())
        {
            _titleText.text = stackEntry.cardStackEntry.card.upperName;
            // First throws if no configuration matches the player's region.
            _titleText.color = _playerConfigurations.First((config) => { return (config.region == player.region); }).color;
            _cardStack.GetCurrentStackEntry().TurnOffHighlight();
        } else
        {
            // Entries that are not cards are read as pieces. The font switch persists until
            // ResetView restores the default font.
            _titleText.text = stackEntry.pieceStackEntry.maybePieceData.type.GetName();
            _titleText.color = _playerConfigurations.First((config) => { return (config.region == player.region); }).color;
            _titleText.font = _constellationCaveTitleFont;
        }
        ShowCardStack();
        _liquid.gameObject.SetActive(true);
        _titleText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Passes the same multiple to both the title and the top card; it is not relative to their
    /// captured scales.
    /// </summary>
    public void ScaleStackForPureChaos(float multiple)
    {
        _titleText.transform.SetXYScale(multiple);
        _cardStack.GetCurrentStackEntry().transform.SetXYScale(multiple);
    }

    /// <summary>
    /// Restores from the x component only, so uniform scaling is assumed. The card value comes from
    /// DisplayPureChaosCave or StartCardShake, and the text value comes from Awake.
    /// </summary>
    public void ResetStackScale()
    {
        _titleText.transform.SetXYScale(_initialTextScale.x);
        _cardStack.GetCurrentStackEntry().transform.SetXYScale(_initialCardScale.x);
    }

    /// <summary>
    /// Colours the stack, liquid and rock layers for the player's region at the given rock alpha.
    /// It hides every text and the confirm button, and leaves the liquid at rest.
    /// </summary>
    public void SetCardCave(CompetitivePlayer player, float caveAlpha)
    {

        UpdateStackDisplay(GameManager.instance.stackManager.stackEntries);

        _liquid.SetStack(GameManager.instance.stackManager.stackEntries);
        // FirstOrDefault yields null for an unknown region; the rock loop below dereferences it,
        // so such a region throws there.
        _cardStack.GetCurrentStackEntry().OverrideCardBackground(_playerConfigurations.FirstOrDefault((config) => { return (config.region == player.region); }));
        _liquid.OverrideWaterColour(_playerConfigurations.FirstOrDefault((config) => { return (config.region == player.region); }));

        for (int i = 0; i < _rockLayerSVGRenderers.Count; i++) {
            _rockLayerSVGRenderers[i].SetAlpha(caveAlpha);
            _rockLayerSVGRenderers[i].vectorGraphics = _playerConfigurations.FirstOrDefault((config) => { return(config.region == player.region);} ).rockLayers[i];
        }

        _confirmButton.gameObject.SetActive(false);
        _promptText.gameObject.SetActive(false);
        _descriptionText.gameObject.SetActive(false);
        _titleText.gameObject.SetActive(false);

        _cardStack.gameObject.SetActive(true);
        _liquid.gameObject.SetActive(true);
        // Reset comes last so the liquid ends Idle at its starting height after the earlier calls.
        _liquid.Reset();
    }

    /// <summary>
    /// Swaps only the icon shown on the top entry; the stack data is not changed.
    /// </summary>
    public void OverrideCardStackEntry(CardDefinition newCard)
    {
        UIStackEntry topCard = _cardStack.GetCurrentStackEntry();
        topCard.OverrideCardIcon(newCard);
    }

    /// <summary>
    /// The colour is taken from the player only when requested; otherwise the title keeps its
    /// current colour.
    /// </summary>
    public void OverrideTitleTextForCard(CardDefinition cardDefinition, CompetitivePlayer player, bool overrideTextColour)
    {
        _titleText.gameObject.SetActive(true);
        _titleText.text = cardDefinition.upperName;
        if (overrideTextColour)
        {
            _titleText.color = player.color;
        }
    }

    /// <summary>
    /// Piece counterpart of OverrideCardStackEntry, again affecting only the displayed top entry.
    /// </summary>
    public void OverridePieceStackEntry(PieceManager.Piece newPiece)
    {
        UIStackEntry topCard = _cardStack.GetCurrentStackEntry();
        topCard.OverridePieceIcon(newPiece);
    }

    /// <summary>
    /// A font override persists until ResetView sets the default font back.
    /// </summary>
    public void OverrideTitleTextForArtefact(PieceManager.Piece piece, CompetitivePlayer player, bool overrideTextColour, bool overrideFont)
    {
        if (overrideFont)
        {
            _titleText.font = _constellationCaveTitleFont;
        }
        _titleText.gameObject.SetActive(true);
        _titleText.text = piece.GetName();
        if (overrideTextColour)
        {
            _titleText.color = player.color;
        }
    }

    /// <summary>
    /// Makes the rocks fully transparent and hides every part of the area.
    /// </summary>
    public void SetNeutralCardCave()
    {
        for (int i = 0; i < _rockLayerSVGRenderers.Count; i++)
        {
            _rockLayerSVGRenderers[i].SetAlpha(0);
        }
        _confirmButton.gameObject.SetActive(false);
        _promptText.gameObject.SetActive(false);
        _descriptionText.gameObject.SetActive(false);
        _cardStack.gameObject.SetActive(false);
        _titleText.gameObject.SetActive(false);
        _liquid.gameObject.SetActive(false);
    }

    /// <summary>
    /// alphaValue is fade progress from 0 to 1, the mirror of FadeCardCaveToPlayer. At 0.25 the
    /// rocks are at 0.75 alpha, the white icon at 0.25, and the liquid is at falling level 0.75.
    /// </summary>
    public void FadeCardCaveToNeutral(float alphaValue, StackEntry stackEntry)
    {
        for (int i = 0; i < _rockLayerSVGRenderers.Count; i++)
        {
            _rockLayerSVGRenderers[i].SetAlpha(1 - alphaValue);
        }
        // Highlight, button scale and title tint apply only to card entries; piece entries get
        // only the rock, icon and liquid changes.
        if (stackEntry.IsCardStackEntry())
        {
            _cardStack.GetCurrentStackEntry().SetHighlightAlpha(1 - alphaValue);
            _confirmButton.transform.SetScale(1 - alphaValue);
            Color tempColor = _titleText.color;
            // Lerps from the colour left by the previous call, so the path depends on how many
            // calls are made, but alphaValue 1 always lands on pure white.
            _titleText.color = Color.Lerp(tempColor, Color.white, alphaValue);
        }

        _cardStack.GetCurrentStackEntry().SetWhiteIconAlpha(alphaValue);
        _liquid.gameObject.SetActive(true);
        // SetFalling must precede SetLevel; an Idle liquid ignores SetLevel.
        _liquid.SetFalling();
        _liquid.SetLevel(1 - alphaValue);
    }

    /// <summary>
    /// Fades from neutral into the card owner's cave. At 0.25 the rocks and button scale are 0.25,
    /// the title is a quarter of the way from white to the player colour, and the white icon is at
    /// 0.75.
    /// </summary>
    public void FadeCardCaveToPlayer(float alphaValue, StackEntry stackEntry)
    {
        for (int i = 0; i < _rockLayerSVGRenderers.Count; i++)
        {
            _rockLayerSVGRenderers[i].SetAlpha(alphaValue);
        }
        // Refreshes the stack every call so the entry being faded is the current stack top.
        UpdateStackDisplay(GameManager.instance.stackManager.stackEntries);
        if (stackEntry.IsCardStackEntry())
        {
            _cardStack.GetCurrentStackEntry().SetHighlightAlpha(alphaValue);
            _confirmButton.transform.SetScale(alphaValue);
            _titleText.color = Color.Lerp(Color.white, stackEntry.cardStackEntry.player.color, alphaValue);
        }

        _cardStack.GetCurrentStackEntry().SetWhiteIconAlpha(1- alphaValue);
        _liquid.gameObject.SetActive(true);
        _liquid.SetFalling();
        _liquid.SetLevel(alphaValue);
    }

    //used when fadin in or out piece selections
    public void FadeCardCaveForPieceSelection(float alphaValue, bool fadeOut)
    {
        // Fades the stack, title and liquid together; fadeOut only gates the confirm button.
        _cardStack.SetStackAlpha(alphaValue);
        _titleText.SetAlpha(alphaValue);
        _liquid.SetFalling();
        _liquid.SetLevel(alphaValue);

        // The button appears once a fade-in passes 0.9. Fading out never hides it here.
        if (!fadeOut && alphaValue > 0.9f)
        {
            _confirmButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Must run before CardShake, which moves _cardStackCard and offsets from these baselines.
    /// </summary>
    public void StartCardShake()
    {
        _cardStackCard = _cardStack.GetCurrentStackEntry().transform;
        _initialCardPos = _cardStackCard.localPosition;
        _initialCardScale = _cardStackCard.localScale;
        _initialTextPos = _titleText.transform.localPosition;
    }

    /// <summary>
    /// Each call picks a fresh random offset inside the unit circle; the title moves five times as
    /// far. With an initial scale of 1 and tweenUpdate 0.2, the card's x and y scale become 1.2.
    /// </summary>
    public void CardShake(float tweenUpdate)
    {
        _shakeCoords = UnityEngine.Random.insideUnitCircle;
        _cardStackCard.localPosition = _initialCardPos + _shakeCoords;
        _titleText.transform.localPosition = _initialTextPos + _shakeCoords * 5f;
        // WithXY leaves the z scale as it is.
        _cardStackCard.localScale = _cardStackCard.localScale.WithXY(_initialCardScale.x + tweenUpdate, _initialCardScale.y + tweenUpdate);
    }

    /// <summary>
    /// The null check covers calls made without a prior StartCardShake; _initialTextPos is already
    /// valid from Awake.
    /// </summary>
    public void EndCardShake()
    {
        if (_cardStackCard != null)
        {
            _cardStackCard.localPosition = _initialCardPos;
            _cardStackCard.localScale = _initialCardScale;
        }
        _titleText.transform.localPosition = _initialTextPos;
    }

    public void ShowCardStack() {
        _cardStack.gameObject.SetActive(true);
    }

    public void HideCardStack()
    {
        _cardStack.gameObject.SetActive(false);
    }

    public void HideNextButtonAndPrompt()
    {
        _nextButton.SetActive(false);
        _promptText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates the tween before Start or Update can use it and records the title's resting position
    /// and scale.
    /// </summary>
    private void Awake()
    {
        _confirmTween = new ManualTween();
        _initialTextPos = _titleText.transform.localPosition;
        _initialTextScale = _titleText.transform.localScale;
    }

    /// <summary>
    /// Hands the same read-only configuration view to the stack and the liquid, hooks the button
    /// events, and builds the first view.
    /// </summary>
    private void Start() {
		// Card, stack and UI-sequence events are subscribed only in OnResetGame, so they reach
		// this area only after a reset.
		GameManager.instance.onResetGame += OnResetGame;

        var readonlyPlayerConfigurations = _playerConfigurations.AsReadOnly();

        _cardStack.Init(readonlyPlayerConfigurations);
		_liquid.Init(readonlyPlayerConfigurations);
		_confirmButton.onButtonUp += OnConfirmButtonPointerUp;
        _confirmButton.onButtonDown += OnConfirmButtonPointerDown;

		ResetView();
	}

	/// <summary>
	/// Runs only while a confirm hold is in progress; the tween progress drives all four charging
	/// effects in the same frame.
	/// </summary>
	private void Update()
	{
		if (_confirmTween != null && _confirmTween.running) 
        {
			var tweenProgress = _confirmTween.Update();

			GameManager.instance.uiManager.uiWorld.competitive.screenshake.magnitude = _screenshakeCurve.Evaluate(tweenProgress);
			GameManager.instance.uiManager.uiWorld.competitive.fullscreenFlash.SetDirectControlAlpha(_flashCurve.Evaluate(tweenProgress));
			_liquid.SetLevel(tweenProgress);
            // _currentGuardian is assigned by ResetView whenever a card is on top.
            _currentGuardian.SetChargingLevel(tweenProgress);
        }
	}

	private void OnDestroy() 
    {
		// Skips unsubscribing when GameManager.instance is null.
		if (GameManager.instance != null) 
        {
			GameManager.instance.onResetGame -= OnResetGame;
			ClearEventHandlers();
		}
	}

	/// <summary>
	/// Card-manager state events rebuild the view unless a confirm sequence is being shown.
	/// </summary>
	private void OnCardManagerStateChanged() 
    {
		if (!_ignoreModelEvents) {
			ResetView();
		}
	}

	private void OnStackChanged() 
    {
		if (!_ignoreModelEvents) {
			ResetView();
		}
	}

	/// <summary>
	/// The sequence type is not checked; any finished sequence releases the ignore flag and
	/// rebuilds.
	/// </summary>
	private void OnUISequenceFinished(UIManager.SequenceType sequenceType) 
    {
		_ignoreModelEvents = false;
		ResetView();
	}

	/// <summary>
	/// Cancels any charge and removes handlers before re-adding them, so repeated resets never
	/// subscribe twice. The model events are subscribed only in competitive games.
	/// </summary>
	private void OnResetGame() 
    {
		_confirmTween.Cancel(false);
		_confirmTween.ClearTweenEndEvents();
		_ignoreModelEvents = false;
		ClearEventHandlers();
		if (GameManager.instance.competitive) {
			GameManager.instance.cardManager.onStateChanged += OnCardManagerStateChanged;
			GameManager.instance.stackManager.onStackChanged += OnStackChanged;
			GameManager.instance.uiManager.onUISequenceFinished += OnUISequenceFinished;
		}
		ResetView();
	}

	/// <summary>
	/// Called once the hold tween completes; finishes the charging effects and confirms the card.
	/// </summary>
	private void OnConfirmDone() 
    {
		var screenshake = GameManager.instance.uiManager.uiWorld.competitive.screenshake;
		var fullscreenFlash = GameManager.instance.uiManager.uiWorld.competitive.fullscreenFlash;

		// Set before CardConfirmed so that the state and stack events it raises do not rebuild the
		// view mid-animation.
		_ignoreModelEvents = true;
		screenshake.Reset();
		screenshake.enabled = false;
		fullscreenFlash.SetFadingOut();
        _currentGuardian.ClearChargingFromCard();

		// Clearing the end events keeps OnConfirmDone from firing again on a later tween run.
		_confirmTween.Cancel(false);
		_confirmTween.ClearTweenEndEvents();
        GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
		GameManager.instance.cardManager.CardConfirmed();

        // If confirming started no UI sequence, OnUISequenceFinished will not come to clear the
        // flag, so it is cleared here.
        if (!GameManager.instance.uiManager.InUISequence())
        {
            _ignoreModelEvents = false;
        }
    }

	/// <summary>
	/// Starts a 0 to 1 tween lasting _confirmHoldTime and registers OnConfirmDone for its end, then
	/// turns on screenshake, direct flash control, rising liquid and guardian charging.
	/// </summary>
	private void OnConfirmButtonPointerDown() 
    {
		_confirmTween.Start(_confirmHoldTime, 0.0f, 1.0f);
		_confirmTween.onTweenEndOnce += OnConfirmDone;
		var screenshake = GameManager.instance.uiManager.uiWorld.competitive.screenshake;
		screenshake.enabled = true;

		var fullscreenFlash = GameManager.instance.uiManager.uiWorld.competitive.fullscreenFlash;
		fullscreenFlash.SetUnderDirectControl();
		_liquid.SetRising();

        _currentGuardian.SetChargingFromCard();
        GameManager.instance.sfxManager.PlayDefinitionWithName("CardConfirm");
    }

	/// <summary>
	/// Releasing after completion does nothing, because the tween is no longer running; an early
	/// release undoes the charge.
	/// </summary>
	private void OnConfirmButtonPointerUp() 
    {
		if (_confirmTween.running) {
			ClearCharging();
		}
	}

    /// <summary>
    /// Removing a handler that is not subscribed has no effect, so this can run whether or not
    /// OnResetGame subscribed.
    /// </summary>
    private void ClearEventHandlers() 
    {
		GameManager.instance.cardManager.onStateChanged -= OnCardManagerStateChanged;
		GameManager.instance.stackManager.onStackChanged -= OnStackChanged;
		GameManager.instance.uiManager.onUISequenceFinished -= OnUISequenceFinished;
	}

	/// <summary>
	/// Rebuilds the whole area from the top of the stack and the card manager's state, cancelling
	/// any confirm hold first.
	/// </summary>
	private void ResetView() 
    {
        _confirmTween.Cancel(false);
        _confirmTween.ClearTweenEndEvents();

        _titleText.font = _defaultCaveTitleFont;
        // An empty stack or a piece on top both count as having no card, which takes the inactive
        // branch.
        CardStackEntry currentStackEntry = GameManager.instance.stackManager.TopIsCardStackEntry() ? GameManager.instance.stackManager.AttemptGetTopStackEntry().cardStackEntry : null;

        if (currentStackEntry == null) {
            GameManager.instance.uiManager.RemoveCardAreaCameraTarget();
            _cardAreaState = CardAreaState.Inactive;
			_confirmButton.gameObject.SetActive(false);
            HideCardStack();
            _liquid.gameObject.SetActive(false);
            _titleText.gameObject.SetActive(false);
			_promptText.gameObject.SetActive(false);
			_descriptionText.gameObject.SetActive(false);
            _nextButton.SetActive(false);
			GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
        } 
        else
        {
            GameManager.instance.uiManager.AddCardAreaCameraTarget();
			// Undoes any half-finished hold before the area is reconfigured.
			ClearCharging();

            if (_cardAreaState == CardAreaState.Inactive)
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardPlayed");
            }
            _cardAreaState = CardAreaState.ActivatingCard;

			var card = currentStackEntry;
			ShowCardStack();
            _liquid.gameObject.SetActive(true);
            _titleText.gameObject.SetActive(true);
            SetPrompt(card, _playerConfigurations);
            _nextButton.SetActive(false);

            _liquid.gameObject.SetActive(true);
            _liquid.Reset();

            // Piece selection hides the confirm button and offers Next only for BoobyTrap cards.
            // Beast selection and any other non-Ready state also hide it, and only Ready shows it.
            if (GameManager.instance.cardManager.IsWaitingForPieceSelection())
            {
                _confirmButton.gameObject.SetActive(false);
                if (card.action == CardDefinition.CardAction.BoobyTrap)
                {
                    _nextButton.SetActive(true);
                }
            } else if (GameManager.instance.cardManager.IsWaitingForBeastSelections())
            {
                _confirmButton.gameObject.SetActive(false);
                _descriptionText.gameObject.SetActive(false);
            } else if (GameManager.instance.cardManager.state == CardManager.State.Ready)
            {
                _confirmButton.gameObject.SetActive(true);
            } else
            {
                _confirmButton.gameObject.SetActive(false);
                _descriptionText.gameObject.SetActive(false);
            }

            UpdateStackDisplay(GameManager.instance.stackManager.stackEntries);

			// Single throws if no configuration, or more than one, has the card owner's region.
			var currentPlayerConfiguration = _playerConfigurations.Single((pc) => { return pc.region == card.player.region; });
            _titleText.text = card.card.upperName;
            _titleText.color = currentPlayerConfiguration.color;

            for (int i = 0; i < _rockLayerSVGRenderers.Count; i++)
            {
                _rockLayerSVGRenderers[i].vectorGraphics = currentPlayerConfiguration.rockLayers[i];
            }
            _confirmButton.SetPlayerConfiguration(currentPlayerConfiguration, card.card);
            // This guardian receives the charging effects from Update, OnConfirmDone and
            // ClearCharging.
            _currentGuardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(card.player.region);

            // During beast selection the candidates become tappable alongside the current picks;
            // in Ready nothing is tappable but the picks stay marked.
            if (GameManager.instance.cardManager.IsWaitingForBeastSelections()) {
                var selectedBeastsList = card.beastSelections;
                var beastsCanPick = GameManager.instance.cardManager.GetBeastSelectionCandidates();
                GameManager.instance.uiManager.uiWorld.SetTappableAndPickedBeasts(beastsCanPick, selectedBeastsList);
            } 
            else if (GameManager.instance.cardManager.IsWaitingForPieceSelection())
            {
                GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
            } 
            else if (GameManager.instance.cardManager.state == CardManager.State.Ready)
            {
                var selectedBeastsList = card.beastSelections;
                var beastsCanPick = new List<Beast>().AsReadOnly();
                GameManager.instance.uiManager.uiWorld.SetTappableAndPickedBeasts(beastsCanPick, selectedBeastsList);
            } 
            else 
            {
                GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
            }
        }
	}

	/// <summary>
	/// Keeps the card stack and the liquid art in step with the same entries.
	/// </summary>
	private void UpdateStackDisplay(ReadOnlyCollection<StackEntry> stackEntries)
	{
		_cardStack.SetStack(stackEntries);
		_liquid.SetStack(stackEntries);
	}

	/// <summary>
	/// Uses the same state order as ResetView, so the prompt matches the buttons shown.
	/// </summary>
	private void SetPrompt(CardStackEntry cardStackEntry, List<PlayerConfiguration> configurations) 
    {
        if (GameManager.instance.cardManager.IsWaitingForBeastSelections())
        {
            var action = cardStackEntry.action;
			
			_promptText.gameObject.SetActive(true);
            // The message depends on how many beasts are already selected.
            _promptText.text = CardDefinition.GetBeastSelectionMessage(action, cardStackEntry.beastSelections.Count);
        }
        else if (GameManager.instance.cardManager.IsWaitingForPieceSelection())
        {
            if (cardStackEntry.action == CardDefinition.CardAction.BoobyTrap)
            {
				_promptText.gameObject.SetActive(true);
                _promptText.text = CardDefinition.GetSelectedMessage(cardStackEntry, configurations);
            } else
            {
				_promptText.gameObject.SetActive(false);
            }
        }
        else if (GameManager.instance.cardManager.state == CardManager.State.Ready)
        {
            var action = cardStackEntry.action;

			_promptText.gameObject.SetActive(true);
            _promptText.text = CardDefinition.GetSelectedMessage(cardStackEntry, configurations);
        } else
        {
            _promptText.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Undoes everything OnConfirmButtonPointerDown started: the tween and its end handler, the
	/// liquid, screenshake, flash, guardian charge, button effects and the confirm sound.
	/// </summary>
	private void ClearCharging() 
    {
		_confirmTween.Cancel(false);
		_confirmTween.ClearTweenEndEvents();
		_liquid.Reset();

		var screenshake = GameManager.instance.uiManager.uiWorld.competitive.screenshake;
        if (screenshake.enabled) {
			screenshake.Reset();
			screenshake.enabled = false;
		}

		var fullscreenFlash = GameManager.instance.uiManager.uiWorld.competitive.fullscreenFlash;
		fullscreenFlash.Reset();

        // The guardian is null until ResetView has shown a card.
        if (_currentGuardian != null)
        {
            _currentGuardian.ClearChargingFromCard();
        }
        
        _confirmButton.Reset();
        GameManager.instance.sfxManager.StopSoundEffect("CardConfirm");
    }
}
