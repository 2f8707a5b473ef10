/*
 * Runs the bestiary screen, which switches between a grid of unlocked beast buttons and a detail
 * view of one beast. Show builds the grid for the normal set, and SetState scales the outgoing
 * view out, then swaps views in a callback. PopulateList rebuilds the grid over several frames in
 * a coroutine, ordering beasts by element and kind. On TV platforms each grid button is also
 * linked into up, down, left and right navigation with the back and swap buttons. The stored
 * fields remember which set is on screen and which button had focus, so returning from the detail
 * view can restore them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UINavigation;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class UIBestiaryManager : MonoBehaviour
{
    public const int NUMBER_OF_BEASTS_IN_ROW = 6;
    
    public enum State {
        BeastList,
        BeastDetail
    }

    /// <summary>
    /// Current view; SetState changes it as soon as a transition starts, not when the scale-out
    /// animation ends.
    /// </summary>
    public State state;
    
    public delegate void OnSetState(State state);
    public event OnSetState onSetState;

    [SerializeField] public Canvas _canvas;
    public Canvas canvas => _canvas;
    public GameObject list;
    public Transform listContainer;
    public GameObject detailGO;
    public UIBestiaryDetail detail;
    public GameObject bestiaryListItem;
    /// <summary>
    /// Buttons in grid order, rebuilt by _PopulateList; the TV navigation indexes into it as row *
    /// NUMBER_OF_BEASTS_IN_ROW + column.
    /// </summary>
    private List<UIBestiaryButton> listItems = new List<UIBestiaryButton>();
    public SVGImporter.SVGImage fabBG;
    public TMPro.TextMeshProUGUI backButtonText;
    public SVGImporter.SVGImage backButtonImage;
    public SVGImporter.SVGAsset mainMenuSVG;
    public SVGImporter.SVGAsset backSVG;
    public TMPro.TextMeshProUGUI elementalsText;

    public GameObject elementalsButtonGO;
    public SVGImporter.SVGImage elementalsButtonImage;
    public SVGImporter.SVGAsset elementalsSVG;
    public SVGImporter.SVGAsset beastsSVG;
    public bool showingFab = false;
    public BeastDefinitionPersisted currentBeast;

    //for AFTV
    private BeastUISelectableElement selectedBeastOnExitList = null;
    private bool fabOnExitList = false;
    public UISelectableElement backButton;
    public UISelectableElement swapToFabButton;
    public UISelectableElement m_AncestryOneButton;
    public UISelectableElement m_AncestryTwoButton;
    /// <summary>
    /// Grid buttons last linked below the back and swap buttons, kept so the links can be restored
    /// when returning from the detail view.
    /// </summary>
    private BeastUISelectableElement navDownForBackButton = null;
    private BeastUISelectableElement navDownForSwapButton = null;

    public Camera _camera;
    public bool flipping = false;

    private Coroutine populating;
    private Coroutine destroying;
    private MonoBehaviour destroyingContext;

    /// <summary>
    /// Which set, fabulous or not, the grid was last built for; compared with showingFab to decide
    /// between replaying the grid and rebuilding it.
    /// </summary>
    private bool currentListFab;

    /// <summary>
    /// Resets the screen to the non-fabulous list view and rebuilds the grid from scratch. On
    /// screens wider than 16:9, for example 2400x1080 (about 2.22), the grid cells shrink to
    /// 72x120. The elementals button appears only if some beast is unlocked, fabulous and not
    /// NotFound.
    /// </summary>
    public void Show() {
        _camera.enabled = true;
        _canvas = transform.GetComponentInAncestors<Canvas>().rootCanvas;
        //special tablet stuff
        if (((float)Screen.width / (float)Screen.height) > (16f/9f)) {
            //too wide
            listContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(72, 120);
        }

        fabBG.SetAlpha(showingFab ? 1 : 0);
        showingFab = false;
        PopulateList(showingFab);
        detail.gameObject.SetActive(false);
        list.SetActive(true);
        state = State.BeastList;
        elementalsText.text = Localizer.Value("bestiary.elementals");
        elementalsButtonImage.vectorGraphics = elementalsSVG;
        elementalsButtonGO.SetActive(GameManager.instance.persistenceManager.allBeasts.Any(b=>b.unlocked && b.isFabulous && b.state != PersistenceManager.BeastState.NotFound));
        fabBG.SetAlpha(0);
        if (GameManager.instance.bluetooth.connected) {
            backButtonText.text = Localizer.Value("bestiary.exit");
            backButtonImage.vectorGraphics = mainMenuSVG;
        }
        else {
            backButtonText.text = Localizer.Value("bestiary.exit.notconnected");
            backButtonImage.vectorGraphics = mainMenuSVG;
        }
    }

    public void Hide() {
        _camera.enabled = false;
    }

    

    /// <summary>
    /// Ignores a request that would not change anything: list to list, or detail to the beast
    /// already shown. The view change itself runs in onDoBefore, after the outgoing view's
    /// scale-out ends, so the old view animates away before the new one appears.
    /// </summary>
    public void SetState(State newState, BeastDefinitionPersisted beast, Action onDone = null) {
        if (state == State.BeastList && newState == State.BeastList) {
            return;
        }
        if (state == State.BeastDetail && newState == State.BeastDetail && beast == currentBeast) {
            return;
        }
        currentBeast = beast;

        Action onDoBefore = null;
        if (newState == State.BeastList) {
            backButtonText.text = Localizer.Value("bestiary.exit");
            backButtonImage.vectorGraphics = mainMenuSVG;
            onDoBefore = () =>
            {
                // The state is checked again when the callback runs, because another SetState may
                // have changed it during the one-second scale-out.
                if (state == State.BeastList) {
                    detail.gameObject.SetActive(false);
                    list.SetActive(true);

                    //if didn't switch from fab/element, pop list again
                    if (currentListFab == showingFab) {
                        ScaleInList(onDone);
                        if (AmazonFireTV.Platform.AnyTV && navDownForBackButton != null && navDownForSwapButton != null) {
                            backButton.m_NavDown = navDownForBackButton;
                            swapToFabButton.m_NavDown = navDownForSwapButton;
                        }
                    } else {
                        // The set changed while the detail view was open, so the grid is rebuilt
                        // instead of scaled back in.
                        PopulateList(showingFab);
                    }
                    elementalsButtonGO.SetActive(GameManager.instance.persistenceManager.allBeasts.Any(b=>b.unlocked && b.isFabulous && b.state != PersistenceManager.BeastState.NotFound));
                }
            };

            //for aftv save button focus that was active on BeastList before focus moved to deatail window
            if (Application.platform == RuntimePlatform.tvOS) {
                // Focus goes back to the grid button that had it when the list was left, but only
                // if the grid still shows the same set.
                if (selectedBeastOnExitList != null && fabOnExitList == showingFab) {
                    selectedBeastOnExitList.WasSelectedAsFirstNavigationElement();
                }
                selectedBeastOnExitList = null;
            }
        }
        else if (newState == State.BeastDetail)
        {
            backButtonText.text = Localizer.Value("bestiary.back");
            backButtonImage.vectorGraphics = backSVG;
            onDoBefore = () =>
            {
                list.SetActive(false);
                detailGO.SetActive(true);
                // onDone runs only after the detail view is active, so ShowBeast's call to
                // detail.SetBeast happens on a visible view.
                onDone?.Invoke();

                SetButtonsNavigationInDetailWindow();
            };

        }
        if (state == State.BeastList) {
            //for AFTV save button focus which is active on BeastList
            if (Application.platform == RuntimePlatform.tvOS) {
                selectedBeastOnExitList = UINavigationManager.Instance.CurrenlySelectedElement as BeastUISelectableElement;
                fabOnExitList = showingFab;
            }
            // Scale-out runs for whichever view is leaving; onDoBefore stays null for any other
            // target state, so nothing is swapped in that case.
            ScaleOutList(onDoBefore);
        }
        else if (state == State.BeastDetail)
        {
            detail.ScaleOut(1, onDoBefore);
        }
        state = newState;
        // A listener that throws is only logged, so it cannot stop the state change that has
        // already been applied.
        try {
            onSetState?.Invoke(newState);
        }
        catch (Exception e) {
            Logging.LogException(e);
        }
    }

    private AutoTimer scaleOutTimer = new AutoTimer();
    private AutoTimer scaleInTimer = new AutoTimer();

    /// <summary>
    /// Starts a one-second scale-out on every grid button and calls onDone once when the timer
    /// ends.
    /// </summary>
    public void ScaleOutList(Action onDone) {
        foreach (var item in listItems) {
            item.ScaleOut(1);
        }
        scaleOutTimer.Start(this, 1);
        scaleOutTimer.onTimerEndOnce += () =>
        {
            onDone?.Invoke();
        };
    }
    public void ScaleInList(Action onDone) {
        foreach (var item in listItems) {
            item.ScaleIn(1);
        }
        // Calls Cancel on the scale-out timer before the scale-in timer starts.
        scaleOutTimer.Cancel();
        scaleInTimer.Start(this, 1);
        scaleInTimer.onTimerEndOnce += () =>
        {
            onDone?.Invoke();
        };
    }

    /// <summary>
    /// From the detail view, Back returns to the list. From the list, it marks newly seen beasts as
    /// seen, hides the screen and goes to the main menu if connected (or faking a connection in the
    /// editor), otherwise to the pre-connect screen.
    /// </summary>
    public void OnClickBack() {
        switch (state)
        {
            case State.BeastDetail:
                SetState(State.BeastList, currentBeast);
            break;
            case State.BeastList:
                SetAllNewlySeenToSeen();
                Hide();
                if (GameManager.instance.bluetooth.connected || (Application.isEditor && GameManager.instance.editorOnlyPretendWeHaveABTConnection)) {
                    GameManager.instance.SetState(GameManager.State.MainMenu);
                } else {
                    GameManager.instance.SetState(GameManager.State.PreConnect);
                }
            break;
        }
    }

    /// <summary>
    /// Moves every NewlyFound beast to Found and then saves once.
    /// </summary>
    void SetAllNewlySeenToSeen() {
        foreach (var bp in GameManager.instance.persistenceManager.allBeasts.Where(bdp=>bdp.state == PersistenceManager.BeastState.NewlyFound)) {
            bp.state = PersistenceManager.BeastState.Found;
        }
        GameManager.instance.persistenceManager.Save();
    }

    /// order matters
    /// 0 nat
    /// 1 migrate
    /// 2 cross
    int OrderBeast(BeastDefinitionPersisted bdp) {
        if (bdp.beastDefinition.isFromCross) {
            return 2 + bdp.beastDefinition.requiredAddonPieces.Count * 10;
        }
        if (bdp.beastDefinition.isFromMigrate) {
            return 1 + bdp.beastDefinition.requiredAddonPieces.Count * 10;
        }
        if (bdp.beastDefinition.native) {
            return bdp.beastDefinition.requiredAddonPieces.Count * 10;
        }
        return -1;
    }

    /// <summary>
    /// Stops any grid build and starts clearing the grid on the given host's coroutine runner. Only
    /// one clear runs at a time. The host is stored so that PopulateList can stop the clear through
    /// the same MonoBehaviour.
    /// </summary>
    public void BackgroundDestroy(MonoBehaviour context) {
        if (populating != null) {
            Logging.LogInfo("stop populating");
            StopCoroutine(populating);
            populating = null;
        }
        if (destroying == null) {
            destroyingContext = context;
            destroying = context.StartCoroutine(_BackgroundDestroy());
        }
        flipping = false;
    }

    /// <summary>
    /// Destroys the grid children from last to first, waiting one frame before and one after each,
    /// so a grid of 30 buttons takes 60 frames.
    /// </summary>
    IEnumerator _BackgroundDestroy() {
        for (int i = listContainer.childCount - 1; i >= 0; i--)
        {
            yield return null;
            var existingBeast = listContainer.GetChild(i);
            if (existingBeast != null && existingBeast != listContainer) { //transforms from pools return null when destroyed
                Destroy(existingBeast.gameObject);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Stops any clear or earlier build in progress before starting a new build, so only one
    /// coroutine writes to listContainer at a time.
    /// </summary>
    public void PopulateList(bool isFab) {
        currentListFab = isFab;
        if (destroying != null) {
            destroyingContext.StopCoroutine(destroying);
            destroying = null;
        }
        if (populating != null) {
            StopCoroutine(populating);
            populating = null;
        }
        populating = StartCoroutine(_PopulateList(isFab));
    }

    IEnumerator _PopulateList(bool isFab) {
        foreach (Transform t in listContainer) {
            if (t != null) { //transforms from pools return null when destroyed
                Destroy(t.gameObject);
            }
        }

        // Only unlocked beasts of the requested set are shown; beasts whose element is not Air,
        // Land or Sea are left out of the grid.
        var unsortedBeasts = GameManager.instance.persistenceManager.allBeasts.Where(b=>b.unlocked && b.isFabulous == isFab).ToArray();
        var air = unsortedBeasts.Where(bdp=>bdp.beastDefinition.element == BeastModel.Element.Air).OrderBy(OrderBeast).ToList();
        var land = unsortedBeasts.Where(bdp=>bdp.beastDefinition.element == BeastModel.Element.Land).OrderBy(OrderBeast).ToList();
        var sea = unsortedBeasts.Where(bdp=>bdp.beastDefinition.element == BeastModel.Element.Sea).OrderBy(OrderBeast).ToList();
        var beasts = new List<BeastDefinitionPersisted>(unsortedBeasts.Count());
        // Interleaves the sorted lists, taking up to two from each element per round. For example,
        // air 3, land 1 and sea 2 give the order A A L S S A.
        while (air.Any() || land.Any() || sea.Any())
        {
            if (air.Any()) {
                beasts.Add(air.PopFirst());
            }
            if (air.Any()) {
                beasts.Add(air.PopFirst());
            }

            if (land.Any()) {
                beasts.Add(land.PopFirst());
            }
            if (land.Any()) {
                beasts.Add(land.PopFirst());
            }
            
            if (sea.Any()) {
                beasts.Add(sea.PopFirst());
            }
            if (sea.Any()) {
                beasts.Add(sea.PopFirst());
            }
        }

        listItems = new List<UIBestiaryButton>(beasts.Count);
        int beastButtonID = 0;
        foreach (var beast in beasts) {
            // Waits NUMBER_OF_BEASTS_IN_ROW frames (six) before adding each button, so the buttons
            // appear one after another.
            for (int i = 0; i < NUMBER_OF_BEASTS_IN_ROW; i++) {
                yield return null;
            }
            GameObject GO = Instantiate(bestiaryListItem, listContainer);
            var item = GO.GetComponentInChildren<UIBestiaryButton>();
            listItems.Add(item);
            item.Init(this, beast);
            item.selectedIndicator.gameObject.SetActive(false);

            if (AmazonFireTV.Platform.AnyTV) {
                var BUISelectableElement = GO.AddComponent<UINavigation.BeastUISelectableElement>();
                BUISelectableElement.m_ActiveElementVisualEffect = item.selectedIndicator;
                BUISelectableElement.m_WorkWithLongSwipe = false;
                BUISelectableElement.m_UIBestiaryButton = item;
                BUISelectableElement.SetBeastId(beastButtonID);
                BUISelectableElement.navigateToUsingNavDirectionsOnly = true;

                // Grid position from build order; for example, ID 7 gives row 1, column 1, so up
                // is listItems[1] and left is listItems[6].
                int positionInRow = beastButtonID % NUMBER_OF_BEASTS_IN_ROW;
                int rowNo = beastButtonID / NUMBER_OF_BEASTS_IN_ROW;
                //connect backButton and swap button to first element of list
                if (beastButtonID == 0) {
                    // The first button takes focus unless the back or swap button already has it.
                    if (UINavigationManager.Instance.CurrenlySelectedElement != backButton && UINavigationManager.Instance.CurrenlySelectedElement != swapToFabButton) {
                        BUISelectableElement.WasSelectedAsFirstNavigationElement();
                    }
                    backButton.m_NavDown = navDownForBackButton = BUISelectableElement;
                }
                // The sixth button, the last of the first row, sits below the swap button.
                if (beastButtonID == NUMBER_OF_BEASTS_IN_ROW - 1 && state == State.BeastList) {
                    swapToFabButton.m_NavDown = navDownForSwapButton = BUISelectableElement;
                }

                //set up navigation
                if (rowNo > 0) {
                    BUISelectableElement.m_NavUp = listItems[(rowNo - 1) * NUMBER_OF_BEASTS_IN_ROW + positionInRow].GetComponent<UINavigation.BeastUISelectableElement>();
                    BUISelectableElement.m_NavUp.m_NavDown = BUISelectableElement;
                } else { //first row
                    // First-row columns 0 to 2 lead up to the back button and columns 3 to 5 lead
                    // up to the swap button.
                    if (positionInRow < NUMBER_OF_BEASTS_IN_ROW / 2) {
                        BUISelectableElement.m_NavUp = backButton;
                    } else {
                        BUISelectableElement.m_NavUp = swapToFabButton;
                    }
                }

                if (positionInRow > 0) {
                    BUISelectableElement.m_NavLeft = listItems[rowNo * NUMBER_OF_BEASTS_IN_ROW + positionInRow - 1].GetComponent<UINavigation.BeastUISelectableElement>();
                    BUISelectableElement.m_NavLeft.m_NavRight = BUISelectableElement;
                }
                beastButtonID++;
                // Overwritten for each button, so after the build it holds the zero-based row of
                // the last button.
                BeastUISelectableElement.TotalNumerOfRowsInListOfBeasts = rowNo;
            }
        }
        populating = null;
    }

    /// <summary>
    /// Opens the detail view for a beast and sends an analytics event. SetState has already set
    /// state to BeastDetail by the time the name is built, so the event name always ends in
    /// "BeastDetail". The beast parameter prefixes fabulous beasts with "Fabulous ". unlockedBeasts
    /// counts every beast that is not NotFound.
    /// </summary>
    public void ShowBeast(BeastDefinitionPersisted beast) {
        SetState(State.BeastDetail, beast, () =>
        {
            detail.SetBeast(beast, this);
        });

        var eventName = "BestiaryViewBeast" + state;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("beast", (beast.isFabulous ? "Fabulous " : string.Empty) + beast.uid);
            parameters.Add("unlockedBeasts", GameManager.instance.persistenceManager.allBeasts.Count(b => b.state != PersistenceManager.BeastState.NotFound));
            parameters.Add("wasNotSeen", beast.state == PersistenceManager.BeastState.NewlyFound);
        Analytics.CustomEvent(eventName, parameters);
    }

    /// <summary>
    /// On TV platforms, chains left navigation from the first ancestry button through the second
    /// one, when it is active, to the back button.
    /// </summary>
    public void SetButtonsNavigationInDetailWindow() {
        if (AmazonFireTV.Platform.AnyTV) {
            if (m_AncestryOneButton.gameObject.activeInHierarchy) {
                if (m_AncestryTwoButton.gameObject.activeInHierarchy) {
                    m_AncestryOneButton.m_NavLeft = m_AncestryTwoButton;
                    m_AncestryTwoButton.m_NavLeft = backButton;
                } else {
                    m_AncestryOneButton.m_NavLeft = backButton;
                }
            } //else not needed, it's already set
        }
    }

    /// <summary>
    /// Does nothing while the component is inactive; otherwise clears flipping and rebuilds the
    /// grid for the current set.
    /// </summary>
    private void Flip() {
        if (!this.isActiveAndEnabled) {
            return;
        }
        flipping = false;
        PopulateList(showingFab);
    }
}
