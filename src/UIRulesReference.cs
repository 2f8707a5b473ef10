/*
 * Drives the in-game rules reference. A Selmevo button opens a reference window that asks the
 * player to scan a piece, then shows details for the scanned piece or card, or switches to a full
 * rules page. Start subscribes to game, UI, card, piece and collapse events. Every screen change
 * goes through SetState, which picks one Set…State method to toggle pages and run window tweens.
 * Opening records the game manager's state and switches it to RulesReference, and closing restores
 * it; scan events are acted on only while the game is in RulesReference.
 */
using System;
using UnityEngine;
using SVGImporter;

public class UIRulesReference : MonoBehaviour
{
    public GameObject _selmevoButton;
    public GameObject _backButton;
    public CircleCollider2D _backButtonCollider;
    public UITutorialIris _referenceWindow;
    public GameObject _scanArtefactPage;
    public GameObject _artefactScannedPage;
    public GameObject _cardScannedPage;
    public SVGImage _artefactRenderer;
    public TMPro.TextMeshProUGUI _artefactNameText;
    public TMPro.TextMeshProUGUI _artefactTypeText;
    public TMPro.TextMeshProUGUI _artefactDescriptionText;
    public SVGImage _cardRenderer;
    public TMPro.TextMeshProUGUI _cardNameText;
    public TMPro.TextMeshProUGUI _cardDescriptionText;
    public Animator _selmevoAnimator;
    public SVGRenderer _glyph;
    public SVGRenderer _glyphGlow;

    public GameObject _rulesButton;
    public UITutorialIris _rulesWindow;
    public UIRulesPage _rulesPage;
    public CircleCollider2D _rulesWindowCollider;

    /// <summary>
    /// Last scanned piece and card, read by the content setters when the reference window finishes
    /// tweening out.
    /// </summary>
    private PieceManager.PieceData _currentArtefact;
    private CardDefinition _currentCard;
    /// <summary>
    /// Game manager state captured when the reference is opened; null until the Selmevo button is
    /// first pressed, so the Closed state set from Start leaves the game state alone.
    /// </summary>
    private GameManager.State? _previousState = null;
    /// <summary>
    /// Lets SetToScanState choose between the appear and gesture animation sets; cleared on
    /// closing.
    /// </summary>
    private bool _selmevoIsVisible = false;

    /// <summary>
    /// Assigned by SetState before any page work, so tween callbacks can check whether the screen
    /// is still the one they were started for.
    /// </summary>
    private RulesReferenceState _state;

    private enum RulesReferenceState
    {
        Closed,
        ScanAnArtefact,
        ArtefactScanned,
        CardScanned,
        Rules
    }

    #region Unity
    void Start()
    {
        // Puts every page, button and window into the closed layout before any event can arrive.
        SetState(RulesReferenceState.Closed);

        GameManager.instance.piecePresentingManager.onPiecePresentedInRulesReference += OnPresentPiece;
        GameManager.instance.cardManager.onCardPresented += OnPresentCard;
        GameManager.instance.uiManager.onUISequenceStarted += OnStartUISequence;
        GameManager.instance.uiManager.onUISequenceFinished += OnEndUISequence;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnCancelCollapse;
        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.onShowSelmevoPrompt += OnShowSelmevoPrompt;
        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.onHideSelmevoPrompt += OnHideSelmevoPrompt;
        GameManager.instance.onSetState += OnGameManagerSetState;
    }
    
    void Update()
    {
        // A click closes the reference only when the window is showing, the click lands outside
        // both the rules window collider and the back button collider, the screen is a scan or
        // scanned page, and the window is not still tweening in, so the opening click or a click
        // on those controls does not dismiss it.
        if (Input.GetMouseButtonDown(0) && _referenceWindow.Showing && _rulesWindowCollider.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition)) == false && _backButtonCollider.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition)) == false && _state != RulesReferenceState.Rules && _state != RulesReferenceState.Closed && !_referenceWindow.tweenIn.running)
        {
            SetState(RulesReferenceState.Closed);

        }
        if (_scanArtefactPage.activeSelf)
        {
            // PingPong over Time.time runs from 0 to 1 and back every two seconds, and the clamp
            // holds each value at its floor for part of the swing; e.g. at time 1.7 PingPong gives
            // 0.3, so the glyph is at 0.5 and the glow at 0.3.
            _glyph.SetAlpha(Mathf.Clamp(Mathf.PingPong(Time.time, 1f), 0.5f, 1f));
            _glyphGlow.SetAlpha(Mathf.Clamp(Mathf.PingPong(Time.time, 1f), 0.25f, 1f));
        }
        
    }
    private void OnDestroy()
    {
        GameManager.instance.piecePresentingManager.onPiecePresentedInRulesReference -= OnPresentPiece;
        GameManager.instance.cardManager.onCardPresented -= OnPresentCard;
        GameManager.instance.uiManager.onUISequenceStarted -= OnStartUISequence;
        GameManager.instance.uiManager.onUISequenceFinished -= OnEndUISequence;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnStartCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= OnCancelCollapse;
        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.onShowSelmevoPrompt -= OnShowSelmevoPrompt;
        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.onHideSelmevoPrompt -= OnHideSelmevoPrompt;
        GameManager.instance.onSetState -= OnGameManagerSetState;
    }
    #endregion

    #region Hide Selmevo button when UI events happen
    private void OnStartUISequence()
    {
        _selmevoButton.SetActive(false);
    }

    /// <summary>
    /// The button comes back only during GameBeforePiece or GamePiecePlayed, and only when the
    /// stack manager reports an empty stack; otherwise it stays hidden after a UI sequence.
    /// </summary>
    private void OnEndUISequence(UIManager.SequenceType sequenceType)
    {
        if (GameManager.instance.state == GameManager.State.GameBeforePiece || GameManager.instance.state == GameManager.State.GamePiecePlayed)
        {
            if (GameManager.instance.stackManager.IsStackEmpty())
            {
                _selmevoButton.SetActive(true);
            }
        }
    }
    private void OnGameManagerSetState(GameManager.State state)
    {
        if (state == GameManager.State.LegendaryMinigame)
        {
            _selmevoButton.SetActive(false);
        }
    }
    private void OnShowSelmevoPrompt()
    {
        _selmevoButton.SetActive(false);
    }
    private void OnHideSelmevoPrompt()
    {

        // Restores the button only when no UI sequence is running, the collapse manager does not
        // report collapsed, and the legendary minigame is not active.
        if (!GameManager.instance.uiManager.InUISequence() && !GameManager.instance.collapseManager.collapsed && GameManager.instance.state != GameManager.State.LegendaryMinigame)
        {
            _selmevoButton.SetActive(true);
        }
    }
    #endregion

    #region State management

    void OnPresentPiece(PieceManager.PieceData pieceData)
    {
        // Pieces presented while the game is in any other state are ignored;
        // OnSelmevoButtonPressed is what puts the game into RulesReference.
        if (GameManager.instance.state == GameManager.State.RulesReference)
        {
            _currentArtefact = pieceData;
            // An artefact scan drops any previously scanned card, while a card scan leaves the
            // artefact as it was.
            _currentCard = null;
            SetState(RulesReferenceState.ArtefactScanned);
        }
    }

    void OnPresentCard(CardDefinition cardDefinition)
    {
        if (GameManager.instance.state == GameManager.State.RulesReference)
        {
            _currentCard = cardDefinition;
            SetState(RulesReferenceState.CardScanned);
        }
    }

    void OnStartCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        if (_state != RulesReferenceState.Closed)
        {
            SetState(RulesReferenceState.Closed);
        }
        // Hidden after closing because SetClosedState re-enables the button whenever the collapse
        // manager does not yet report collapsed.
        _selmevoButton.SetActive(false);
    }

    void OnCancelCollapse()
    {
        _selmevoButton.SetActive(true);
    }

    // Metodo per controllare i bottono
    public void OnSelmevoButtonPressed()
    {
        SetState(RulesReferenceState.ScanAnArtefact);
        // Recorded before switching to RulesReference so SetClosedState can return the game to
        // this state.
        _previousState = GameManager.instance.state;
        GameManager.instance.SetState(GameManager.State.RulesReference);
    }

    public void OnShowRulesButtonPressed()
    {
        SetState(RulesReferenceState.Rules);
    }

    public void OnCloseRulesButtonPressed()
    {
        SetState(RulesReferenceState.Closed);
    }

    /// <summary>
    /// Back steps one screen: from the scan prompt it closes, from a scanned artefact or card it
    /// returns to the prompt, and in Rules or Closed it does nothing.
    /// </summary>
    public void OnBackButtonPressed()
    {
        if (_state == RulesReferenceState.ScanAnArtefact)
        {
            SetState(RulesReferenceState.Closed);
        }
        else if(_state == RulesReferenceState.ArtefactScanned || _state == RulesReferenceState.CardScanned)
        {
            SetState(RulesReferenceState.ScanAnArtefact);
        }
    }

    private void SetState(RulesReferenceState state)
    {
        _state = state;
        switch (state)
        {
            case RulesReferenceState.Closed:
                SetClosedState();
                break;
            case RulesReferenceState.ScanAnArtefact:
                SetToScanState();
                break;
            case RulesReferenceState.ArtefactScanned:
                SetArtefactScannedState();
                break;
            case RulesReferenceState.CardScanned:
                SetCardScannedState();
                break;
            case RulesReferenceState.Rules:
                SetRulesState();
                break;
        }
    }

    private void SetClosedState()
    {
        // Returns the game manager to the state captured when the reference was opened.
        if (_previousState.HasValue)
        {
            GameManager.instance.SetState(_previousState.Value);
        }
        // Unlike the Rules screen, closing deactivates the reference window object once its tween
        // out has finished.
        _referenceWindow.TweenOut(() => { _referenceWindow.gameObject.SetActive(false); });
        _selmevoAnimator.Play("disappear");
        _backButton.SetActive(false);
        _rulesButton.SetActive(false);
        _scanArtefactPage.SetActive(false);
        _artefactScannedPage.SetActive(false);
        _cardScannedPage.SetActive(false);
        _selmevoIsVisible = false;
        // When the rules window is up, the Selmevo button waits for the rules window's tween out;
        // in both branches the button stays hidden if the collapse manager reports collapsed.
        if (_rulesWindow.Showing)
        {
            _rulesWindow.TweenOut(() =>
            {
                if (!GameManager.instance.collapseManager.collapsed)
                {
                    _selmevoButton.SetActive(true);
                }
            });
        }
        else if (!GameManager.instance.collapseManager.collapsed)
        {
            _selmevoButton.SetActive(true);
        } 
        // Resets the rules page so a later opening starts from its reset position.
        _rulesPage.Reset();
        _rulesPage.gameObject.SetActive(false);
    }

    private void SetToScanState()
    {
        // Selmevo plays the appear animation only the first time; once visible a gesture is
        // enough.
        if(_selmevoIsVisible)
        {
            ChooseSelmevoAnimation("gesture");

        } else
        {
            ChooseSelmevoAnimation("appeargesture");
            _selmevoIsVisible = true;
        }

        _artefactScannedPage.SetActive(false);
        _cardScannedPage.SetActive(false);
        _referenceWindow.gameObject.SetActive(true);
        // If the window is already up, for example after Back from a scanned page, it tweens out
        // and back in so the page swap is animated; the scan page is shown only if the screen is
        // still ScanAnArtefact when the tween ends.
        if (_referenceWindow.Showing)
        {
            _referenceWindow.TweenOut(() => { _referenceWindow.TweenIn(() => { _backButton.SetActive(true);  if (_state == RulesReferenceState.ScanAnArtefact) {  _scanArtefactPage.SetActive(true); } }); });
        } 
        else
        {
            _referenceWindow.TweenIn(() => { _backButton.SetActive(true); if (_state == RulesReferenceState.ScanAnArtefact) { _scanArtefactPage.SetActive(true); } });
        }

        _selmevoButton.SetActive(false);
        // The rules button appears only after the rules window finishes tweening in.
        _rulesWindow.TweenIn(() => { _rulesButton.SetActive(true); });
    }

    private void SetArtefactScannedState()
    {
        // Content is swapped only when the reference window is idle: it tweens out, the artefact
        // fields are filled and a gesture is played, then it tweens back in. All pages are hidden
        // at once, and the scanned page is shown only if no other screen was chosen in the
        // meantime.
        if (!_referenceWindow.tweenIn.running && !_referenceWindow.tweenOut.running)
        {
            _referenceWindow.TweenOut(() => { SetArtefactReferenceContent(); ChooseSelmevoAnimation("gesture"); _referenceWindow.TweenIn(() => { if (_state == RulesReferenceState.ArtefactScanned) { _artefactScannedPage.SetActive(true); } }); });

            _scanArtefactPage.SetActive(false);
            _artefactScannedPage.SetActive(false);
            _cardScannedPage.SetActive(false);
        }

    }

    private void SetCardScannedState()
    {
        // Same sequence as SetArtefactScannedState, but with the card content and the card page.
        if (!_referenceWindow.tweenIn.running && !_referenceWindow.tweenOut.running)
        {
            _referenceWindow.TweenOut(() => { SetCardReferenceContent(); ChooseSelmevoAnimation("gesture"); _referenceWindow.TweenIn(() => { if (_state == RulesReferenceState.CardScanned) { _cardScannedPage.SetActive(true); } }); });
            _scanArtefactPage.SetActive(false);
            _artefactScannedPage.SetActive(false);
            _cardScannedPage.SetActive(false);

        }

    }

    private void SetRulesState()
    {
        _selmevoAnimator.Play("disappear");
        // A null callback leaves the reference window object active, whereas the Closed state
        // deactivates it.
        _referenceWindow.TweenOut(null);
        _rulesButton.SetActive(false);
        _scanArtefactPage.SetActive(false);
        _artefactScannedPage.SetActive(false);
        _cardScannedPage.SetActive(false);
        _backButton.SetActive(false);
        _rulesPage.gameObject.SetActive(true);
        _rulesPage.OpenRulesPage();
    }

    #endregion


    #region Supporting methods

    private void ChooseSelmevoAnimation(string prefix)
    {
        // Range with integer bounds excludes the maximum, so n is 1 to 4. A 1 plays the bare
        // prefix, and 2 to 4 play clips such as gesture2 to gesture4, each with equal chance.
        int n = UnityEngine.Random.Range(1, 5);

        if (n > 1)
        {
            _selmevoAnimator.Play(prefix + n);
        }
        else
        {
            _selmevoAnimator.Play(prefix);
        }
    }


    private void SetArtefactReferenceContent()
    {

        _artefactRenderer.vectorGraphics = _currentArtefact.assets.constellationPrefab.bgImage.vectorGraphics;
        _artefactNameText.text = _currentArtefact.type.GetName();
        // Localization keys are built from the type's ToString text, so each artefact type needs
        // its own artefactType and artefactDescription entries.
        _artefactTypeText.text = Localizer.Value("rulesReference.artefactType." + _currentArtefact.type.ToString());
        _artefactDescriptionText.text = Localizer.Value("rulesReference.artefactDescription." + _currentArtefact.type.ToString());
    }

    private void SetCardReferenceContent()
    {
        _cardRenderer.vectorGraphics = _currentCard.buttonIcon;
        _cardNameText.text = _currentCard.upperName;
        // The description key is built from the card action's ToString text.
        _cardDescriptionText.text = Localizer.Value("rulesReference.cardDescription." + _currentCard.action.ToString());
    }

    #endregion

}
