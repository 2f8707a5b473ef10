/*
 * Drives a looping horizontal carousel of artefact buttons inside a ScrollRect, used to pick a
 * piece when the top stack entry is a card waiting for one. ResetView decides whether to show.
 * Populate builds one item per selectable piece, and StartIntroCoroutine fades the card area out,
 * spins the strip and fades the items in. Update scales every item by its distance from the
 * viewport centre. OnScroll uses those scales to wrap items from one end to the other, show the
 * largest item's name and snap to it through SnapToElement. A running snap (_routine) blocks new
 * snaps, and a click on the item a snap finished on (_selectedRect) confirms the choice, fades out
 * and reports it to the card manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UIArtefactScrollSelect : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public GameObject _artefactPrefab;
    public TextMeshProUGUI _header;
    public TextMeshProUGUI _artefactName;
    public AnimationCurve _scaleCurve;
    public float _snapThreshold;
	public float _snapSpeed;
    public HorizontalLayoutGroup _horizontalLayoutGroup;
    public ContentSizeFitter _contentSizeFitter;

    // Number of instantiated artefacts should be even as there can't be an odd number to fit either side
    // Works best using powers of 2
    private List<RectTransform> _scrollingArtefacts;
    private ScrollRect _scrollRect;
    private bool _dragging;
    /// <summary>
    /// Handle of the running snap; while it is non-null, OnScroll and SelectThis start no new snap,
    /// and ResetView clears it after stopping all coroutines.
    /// </summary>
    private Coroutine _routine;
    /// <summary>
    /// Item the last completed snap landed on; a click on this same item confirms, and starting a
    /// drag or ResetView clears it.
    /// </summary>
    private RectTransform _selectedRect;
    /// <summary>
    /// Distance between neighbouring items, measured in Populate after the layout rebuild; a
    /// wrapped item moves by this times the item count.
    /// </summary>
    private float _artefactOffset;
    /// <summary>
    /// Half the strip length; an item further than this from the scroll rect's origin is wrapped to
    /// the other end.
    /// </summary>
    private float _artefactMargin;
    /// <summary>
    /// Fade-out-and-pick coroutine; a non-null handle stops a second confirm from starting another.
    /// </summary>
    private Coroutine _endSequence;
    private List<Button> _artefactButtons;

    /// <summary>
    /// Set by ResetView and read by StartCarouselEntrance, so the carousel can only be built after
    /// ResetView has found a card stack entry.
    /// </summary>
    private CardStackEntry _cardStackEntry;
    public AnimationCurve _carouselSpinCurve;
    public AnimationCurve _carouselSpeedCurve;
    public float _carouselSpinTime;
    public float _carouselSpinSpeed;
    public UICardArea _uiCardArea;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragging = true;
        // With the selection dropped, the next click on any item snaps again before it can
        // confirm, and a running snap is stopped so it does not pull against the finger.
        _selectedRect = null;
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _dragging = false;
        // Runs the wrap and snap pass from the drag end until the released scroll settles, because
        // nothing else triggers it after release.
        StartCoroutine(SettleAfterDrag());
    }

    private IEnumerator SettleAfterDrag()
    {
        OnScroll(Vector2.zero);
        // _snapThreshold is compared with the squared velocity, so a threshold of 100 means 10
        // units per second. The first pass at or below it starts a snap, which sets _routine and
        // ends this loop.
        while (!_dragging && _routine == null && _scrollRect.velocity.sqrMagnitude > _snapThreshold)
        {
            yield return null;
            if (!_dragging)
            {
                OnScroll(Vector2.zero);
            }
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnShowCarouselButtonPressed()
    {
        StartCarouselEntrance(false);
    }

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription however often the object is enabled.
        GameManager.instance.onResetGame -= OnResetGame;
        GameManager.instance.onResetGame += OnResetGame;
        _scrollRect = GetComponent<ScrollRect>();
        // Unrestricted movement never clamps or pulls back the content at its ends while items
        // wrap around.
        _scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        ResetView();
    }

    private void Awake()
    {
        _scrollingArtefacts = new List<RectTransform>();
        _artefactButtons = new List<Button>();
    }

    private void OnDisable()
    {
        // Stops snaps, spins and fades; their handles stay set until ResetView clears them on the
        // next enable.
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        // Unsubscribes only while a GameManager instance still exists.
        if (GameManager.instance != null)
        {
            GameManager.instance.onResetGame -= OnResetGame;
            ClearEventHandlers();
        }
    }

    private void Update()
    {
        float scrollWidth = _scrollRect.viewport.rect.width;
        float pos = _scrollRect.content.anchoredPosition.x - (scrollWidth * 0.5f);

        foreach (RectTransform rect in _scrollRect.content)
        {
            // Scale value from 0-1
            float normalisedScale = 1f - (Mathf.Abs(rect.anchoredPosition.x + pos) / (scrollWidth * 0.5f));
            // Example: viewport 1000 wide and content at x 0 give pos -500; an item at x 500 gives
            // 1, one at 250 gives 0.5, and one at 0 or 1000 gives 0, before _scaleCurve maps it.
            // Items further out go below zero.
            float scale = _scaleCurve.Evaluate(normalisedScale);
            rect.localScale = Vector3.one * scale;
        }
    }

    private void OnScroll(Vector2 scrollPos)
    {
		_horizontalLayoutGroup.enabled = true;
        _contentSizeFitter.enabled = true;

        foreach (RectTransform rect in _scrollingArtefacts)
        {
            // Left
            if (_scrollRect.transform.InverseTransformPoint(rect.transform.position).x > _artefactMargin)
            {
                // An item past the right margin jumps left by the whole strip length, and the last
                // child moves to the front. Example: 8 items 200 apart give a margin of 800, so an
                // item at 850 moves 1600 left to -750.
                Vector2 anchoredPosition = rect.anchoredPosition;
                anchoredPosition.x -= _scrollingArtefacts.Count * _artefactOffset;
                rect.anchoredPosition = anchoredPosition;
                _scrollRect.content.GetChild(_scrollingArtefacts.Count - 1).transform.SetAsFirstSibling();
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactScroll");
            }

            // Right
            else if (_scrollRect.transform.InverseTransformPoint(rect.gameObject.transform.position).x < -_artefactMargin)
            {
                // Mirror case for an item past the left margin: it jumps right by the strip length
                // and the first child moves to the end.
                Vector2 anchoredPosition = rect.anchoredPosition;
                anchoredPosition.x += _scrollingArtefacts.Count * _artefactOffset;
                rect.anchoredPosition = anchoredPosition;
                _scrollRect.content.GetChild(0).transform.SetAsLastSibling();
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactScroll");
            }
        }

        _horizontalLayoutGroup.enabled = false;
        _contentSizeFitter.enabled = false;

        // The largest item is the one nearest the centre, judged by the scales Update last wrote.
        RectTransform closestElement = GetClosestElement();

        // The name follows the centre item even while dragging, before any snap decision.
        _artefactName.text = closestElement.GetComponent<UIArtefactSelectButton>().piece.GetName().ToUpper();

        // No snap while the user drags, while a snap is already running or while the strip still
        // coasts; SettleAfterDrag calls back here until it slows.
        if (_dragging || _routine != null || _scrollRect.velocity.sqrMagnitude > _snapThreshold)
        {
            return;
        }

        // Passing true lets the snap retarget to whichever item grows largest as the strip moves.
        SelectThis(closestElement, true);
    }

    private void SelectThis(RectTransform element, bool continuouslyUpdateClosestElement = false)
    {
        // Velocity is zeroed even when a snap is already running, so inertia stops; the new target
        // is then ignored until that snap ends.
        _scrollRect.velocity = Vector2.zero;

        if (_routine != null)
        {
            return;
        }

        _routine = StartCoroutine(SnapToElement(element, continuouslyUpdateClosestElement));
    }

    /// <summary>
    /// Returns the child with the largest x scale. On equal scales the later child wins because of
    /// &gt;=, and empty content gives null.
    /// </summary>
    private RectTransform GetClosestElement()
    {
        RectTransform closestRect = null;
        Vector3 closestScale = Vector3.zero;

        foreach (RectTransform rect in _scrollRect.content)
        {
            if (rect.localScale.x >= closestScale.x)
            {
                closestScale = rect.localScale;
                closestRect = rect;
            }
        }

        return closestRect;
    }

    private IEnumerator SnapToElement(RectTransform element, bool continuouslyUpdateClosestElement = false)
    {
        float scrollWidth = _scrollRect.viewport.rect.width;
        float pos = _scrollRect.content.anchoredPosition.x;
        // Direction is fixed once from this ratio. With a viewport 1000 wide, the element at 300
        // and the content at 0, the ratio is 0.3, so the content moves right every frame; above
        // 0.5 it moves left.
        float percentage = Mathf.Abs(element.anchoredPosition.x + pos) / scrollWidth;

        // A snap that ended without yielding would clear _routine before StartCoroutine's handle is
        // stored, leaving it set for good and every later tap ignored.
        yield return null;

        while (Vector3.Distance(element.localScale, Vector3.one) >= 0.015f)
        {
            if (continuouslyUpdateClosestElement)
            {
                // Retargets each frame to the currently largest item, so the snap settles on
                // whatever reaches the centre.
                element = GetClosestElement();
            }

            // Speed is _carouselSpeedCurve at the remaining scale gap times _snapSpeed, applied
            // per second through Time.deltaTime.
            float speed = _carouselSpeedCurve.Evaluate(Vector3.Distance(element.localScale, Vector3.one));
            speed *= _snapSpeed;

            if (percentage <= 0.5f)
            {
                _scrollRect.content.anchoredPosition += new Vector2(Time.deltaTime * speed, 0);
            }
            else
            {
                _scrollRect.content.anchoredPosition -= new Vector2(Time.deltaTime * speed, 0);
            }
            yield return null;
        }

        _routine = null;
        // Recording the landed item is what makes the next click on it a confirmation in
        // OnPieceSelected.
        _selectedRect = element;
    }


    private IEnumerator SpinCarousel()
    {
        float timer = 0;
        while (timer <= _carouselSpinTime)
        {
            // Moves the content left each frame by the curve value times _carouselSpinSpeed, with
            // the curve sampled from 0 to 1 across _carouselSpinTime.
            _scrollRect.content.anchoredPosition -= new Vector2(_carouselSpinCurve.Evaluate(timer / _carouselSpinTime) * _carouselSpinSpeed, 0);

            timer += Time.deltaTime;
            yield return null;
        }

        // One wrap-and-snap pass after the spin; only then do the buttons that Populate disabled
        // become clickable.
        OnScroll(Vector2.zero);

        foreach (Button button in _artefactButtons)
        {
            button.interactable = true;
        }
    }

    private void OnCardManagerStateChanged()
    {
        ResetView();
    }

    private void OnStackChanged()
    {
        ResetView();
    }

    private void OnResetGame()
    {
        ClearEventHandlers();

        // Stack and card-state events are followed only in competitive games; otherwise the
        // handlers stay removed.
        if (GameManager.instance.competitive)
        {
            GameManager.instance.stackManager.onStackChanged += OnStackChanged;
            GameManager.instance.cardManager.onStateChanged += OnCardManagerStateChanged;
            ResetView();
        }
    }

    private void ClearEventHandlers()
    {
        GameManager.instance.stackManager.onStackChanged -= OnStackChanged;
        GameManager.instance.cardManager.onStateChanged -= OnCardManagerStateChanged;
    }

    private void ResetView()
    {
        CardManager cardManager = GameManager.instance.cardManager;

        StackEntry stackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry();

        // Every snap, spin or fade from a previous selection is dropped here, so the handles below
        // are cleared to match.
        StopAllCoroutines();

        _endSequence = null;
        _routine = null;
        _selectedRect = null;

        // Shows only when the top stack entry is a card entry and the card manager waits for a
        // piece; otherwise the object hides itself.
        if (stackEntry != null && stackEntry.IsCardStackEntry() && cardManager.IsWaitingForPieceSelection())
        {
            if (!gameObject.activeSelf)
            {
                // Activating runs OnEnable, which calls ResetView again and does the setup.
                gameObject.SetActive(true);
                return;
            }
            _cardStackEntry = stackEntry.cardStackEntry;

            // Rich-text colour tag from the player's colour, e.g. pure red gives <#FF0000>,
            // wrapped around the region name.
            string playerName = "<#" + ColorUtility.ToHtmlStringRGB(_cardStackEntry.player.color) + ">" + _cardStackEntry.player.region.GetName() + "!</color> ";

            // The title key ends with the card action's enum name, and the current player's region
            // is passed as playername.
            _header.text = playerName + Localizer.Value("battles.selectpiece.title." + _cardStackEntry.action.ToString(),
                        new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "playername", GameManager.instance.playerManager.currentPlayer.region.GetName() }
                        });
            FadeAllRenderers(0f);

            // Items start invisible and the viewport hidden. For BoobyTrap the carousel is built
            // only when OnShowCarouselButtonPressed runs, which skips the intro delay.
            _scrollRect.viewport.gameObject.SetActive(false);
            if (_cardStackEntry.action != CardDefinition.CardAction.BoobyTrap)
            {
                StartCarouselEntrance(true);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void Populate(CardStackEntry cardStackEntry)
    {
        _horizontalLayoutGroup.enabled = true;
        _contentSizeFitter.enabled = true;
        _scrollRect.normalizedPosition = Vector2.zero;

        foreach (RectTransform rect in _scrollRect.content)
        {
            if (rect.gameObject != _header.gameObject)
            {
                Destroy(rect.gameObject);
            }
        }

        List<PieceManager.Piece> pieces = CardDefinition.GetPiecesForSelection(cardStackEntry);

        _scrollingArtefacts.Clear();
        _artefactButtons.Clear();

        foreach (PieceManager.Piece piece in pieces)
        {
            // First throws unless pieceAssetss holds an entry for every piece returned for
            // selection.
            PieceManager.PieceAssets pieceAssets = GameManager.instance.pieceManager.pieceAssetss.First(pa => pa.type == piece);

            GameObject item = Instantiate(_artefactPrefab);
            item.transform.SetParent(_scrollRect.content);
            item.transform.localScale = Vector3.one;
            item.GetComponent<UIArtefactSelectButton>().Setup(pieceAssets, OnPieceSelected);

            if (item.GetRectTransform() != null)
            {
                _scrollingArtefacts.Add(item.GetRectTransform());
            }

            _artefactButtons.Add(item.GetComponent<Button>());
        }

        // Buttons stay disabled until SpinCarousel finishes.
        foreach (Button button in _artefactButtons)
        {
            button.interactable = false;
        }

        // Forces the layout now so the positions read below are the laid-out ones.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content.GetRectTransform());

        // Reading items 0 and 1 needs at least two pieces; items at 100 and 300 give an offset of
        // 200.
        _artefactOffset = _scrollingArtefacts[1].anchoredPosition.x - _scrollingArtefacts[0].anchoredPosition.x;
        _artefactMargin = _artefactOffset * _scrollingArtefacts.Count / 2;
    }

    private void OnPieceSelected(RectTransform rect, PieceManager.Piece piece)
    {
        // A click on the item a finished snap landed on confirms the choice. Any other click snaps
        // to that item first, so picking takes two clicks unless a snap already ended on it.
        if (_selectedRect == rect)
        {
            foreach (Button button in _artefactButtons)
            {
                button.interactable = false;
            }

            // Stops any running snap or spin so nothing moves while the choice fades out.
            StopAllCoroutines();

            // The action picks the confirm sound: BoobyTrap and CelestialChallenge have their own,
            // and other actions have none.
            CardDefinition.CardAction action = GameManager.instance.stackManager.AttemptGetTopStackEntry().cardStackEntry.action;

            if (action == CardDefinition.CardAction.BoobyTrap)
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactSelectForBoobyTrap");
            }
            else if (action == CardDefinition.CardAction.CelestialChallenge)
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactSelectForCelestialChallenge");
            }

            if (_endSequence == null)
            {
                _endSequence = StartCoroutine(FadeOutOfCarouselCoroutine(piece));
            }
        }
        else
        {
            SelectThis(rect);
        }
    }

    private void StartCarouselEntrance(bool delay)
    {

        _scrollRect.viewport.gameObject.SetActive(true);
        // Items are built invisible here and faded in by the intro.
        Populate(_cardStackEntry);
        FadeAllRenderers(0);
        StartCoroutine(StartIntroCoroutine(delay));
    }


    private IEnumerator StartIntroCoroutine(bool delay)
    {
        // The delay is 1.1 seconds passed through uiManager.T.
        if (delay)
        { yield return new WaitForSeconds(GameManager.instance.uiManager.T(1.1f)); }

        // First wrap pass sets the shown name and may start a snap before the card area fades.
        OnScroll(Vector2.zero);      
        float timer = 0;

        while (timer <= 1)
        {
            // Fades the card area from 1 to 0 over about one second.
            _uiCardArea.FadeCardCaveForPieceSelection(1- timer, true);
            timer += Time.deltaTime;
            yield return null;
        }
        // The spin runs alongside the item fade-in that follows, which also takes about one
        // second.
        StartCoroutine(SpinCarousel());
        _uiCardArea.FadeCardCaveForPieceSelection(0, true);
        timer = 0;
        while (timer <= 1)
        {
            
            FadeAllRenderers(timer);
            timer += Time.deltaTime;
            yield return null;
        }
        // The last loop step can end just short of 1, so the end value is set exactly.
        FadeAllRenderers(1);
     


    }
    private IEnumerator FadeOutOfCarouselCoroutine(PieceManager.Piece piece)
    {
        float timer = 0;
        while (timer <= 1)
        {
            FadeAllRenderers(1 - timer);
            // The doubled step fades the items out in about half a second.
            timer += Time.deltaTime * 2;
            yield return null;
        }
        timer = 0;
        while (timer <= 1)
        {
            _uiCardArea.FadeCardCaveForPieceSelection(timer, false);
            timer += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForEndOfFrame();

        // The carousel hides before the pick is reported to the card manager.
        gameObject.SetActive(false);

        GameManager.instance.cardManager.PiecePicked(piece);
    }

    private void FadeAllRenderers(float alphaValue)
    {
        // Text is gathered from the whole object, so the header and the name fade along with the
        // items.
        TextMeshProUGUI[] TMPGUIs = gameObject.GetComponentsInChildren<TextMeshProUGUI>();

        foreach (RectTransform rect in _scrollRect.content)
        {
            // Every content child is expected to carry an SVGRenderer; a child without one would
            // throw here. Items under a hidden viewport are faded too.
            rect.GetComponentInChildren<SVGImporter.SVGRenderer>(true).SetAlpha(alphaValue);
        }

        foreach (TextMeshProUGUI TMPGUI in TMPGUIs)
        {
            TMPGUI.SetAlpha(alphaValue);
        }

    }


}
