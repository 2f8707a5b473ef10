/*
 * Drives a tutorial overlay that shows text, sometimes with a copied image, in one of four panel
 * layouts, with optional next and previous buttons whose clicks are passed to subscribers through
 * two events. The public Setup overloads call the private Setup. It enables the object and picks
 * the clippy trigger. It then either waits for the iris to tween out and a 0.3 timer to end before
 * building the panels, or builds them at once. Setup also subscribes to collapse-timer and
 * game-end events, so the overlay hides while a collapse timer runs and comes back if the timer is
 * cancelled. Hide removes those subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


// Shows a fullscreen blocking overlay with a forward arrow to continue
public class UITutorialOverlay : MonoBehaviour
{
    /// <summary>
    /// Chooses which panel the private Setup activates: Text and TextAndImage share textAndImageGO,
    /// Bottom uses bottomGO, and Top uses topGO.
    /// </summary>
    public enum Layout
    {
        Text,
        TextAndImage,
        Bottom,
        Top
    }

    /// <summary>
    /// Set to true in Setup and to false only in AnimateOut; Hide leaves it unchanged.
    /// </summary>
    public bool visible = false;
    public GameObject go;

    // "Text + Image" layout...
    public GameObject textAndImageGO;
    public TextMeshProUGUI textAndImage_topLabel;
    public TextMeshProUGUI justText;
    public Transform textAndImage_bottomImageParent;

    // ...or "Bottom" layout
    public Animator forwardButton;
    public Animator prevButton;
    public GameObject bottomGO;
    public TextMeshProUGUI bottom_label;
    public TextMeshProUGUI bottom_label_noImage;
    public Transform bottom_bottomImageParent;

    // ...or "Top" layout
    public GameObject topGO;
    public TextMeshProUGUI top_label;

    // ...or iris appear/disappear
    public UITutorialIris iris;

    public Animator clippy;
    public Vector3 clippyWorldPos;
    public Vector3 clippySkyPos;

    public delegate void OnClicked();
    public event OnClicked onClickedNext;
    public event OnClicked onClickedPrev;

    /// <summary>
    /// True only while the overlay has turned itself off because a collapse timer started, so
    /// OnCancelCollapseTimer reactivates it only in that case; Hide, AnimateOut and game end clear
    /// it.
    /// </summary>
    private bool hidingFromCollapse = false;


    public void Setup(
        Layout layout, 
        string text, 
        GameObject image, 
        OnClicked dismissButton = null, 
        OnClicked forwardButton = null,
        OnClicked prevButton = null)
    {
        // utility wrapper for legacy callers (aka Only Tutorial!)
        clippy.gameObject.SetActive(false);

        // A dismiss or forward handler shows the forward button, and a prev handler shows the
        // previous button; handlers from earlier calls stay subscribed until ClearListeners runs.
        Setup(layout, text, image, forwardButton != null || dismissButton != null, prevButton != null);

        // Adding a null delegate leaves the event unchanged, so handlers that weren't passed need
        // no check.
        onClickedNext += dismissButton;
        onClickedNext += forwardButton;
        onClickedPrev += prevButton;
    }

    // kind of a hack, but basically the Selmevo clippy overlay duplicates the current
    // tutorial's Setup call, then replaces the clippy bits with its own class of behavior
    public void SetupForSelmevoOverlay(
        Layout layout,
        string text,
        OnClicked dismissButton)
    {
        clippy.gameObject.SetActive(true);
        Setup(layout, text, null, dismissButton != null, false);
        // Overrides the trigger that the private Setup just chose, so clippy plays appear here
        // even if it was already idle.
        clippy.ResetTrigger("idle");
        clippy.ResetTrigger("disappear");
        clippy.SetTrigger("appear");
        onClickedNext += dismissButton;
    }

    // Hide immediately
    public void Hide()
    {
        hidingFromCollapse = false;

        this.gameObject.SetActive(false);
        // Removes one subscription of each handler that Setup added.
        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer -= OnStartCollapseTimer;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer -= OnCancelCollapseTimer;
        GameManager.instance.onGameEnd -= OnGameEnd;
    }

    // Trigger animations to hide (maybe works, don't use)
    public void AnimateOut()
    {
        hidingFromCollapse = false;

        // Only active buttons get the disappear trigger; inactive ones are switched off in the
        // branches below anyway.
        if(forwardButton.isActiveAndEnabled)
        {
            forwardButton.SetTrigger("disappear");
        }

        if(prevButton.isActiveAndEnabled)
        {
            prevButton.SetTrigger("disappear");
        }

        // The iris tween-out only starts while this component is active and enabled; otherwise the
        // end state is applied at once, without the clippy disappear trigger.
        if(isActiveAndEnabled)
        {
            iris.TweenOut(()=>
            {
                visible = false;
                clippy.ResetTrigger("idle");
                clippy.ResetTrigger("appear");
                clippy.SetTrigger("disappear");

                forwardButton.gameObject.SetActive(false);
                prevButton.gameObject.SetActive(false);
            });
        }
        else
        {
            visible = false;
            forwardButton.gameObject.SetActive(false);
            prevButton.gameObject.SetActive(false);
        }
    }

    public void OnClickNext()
    {
        // An event with no subscribers is null, and invoking it would throw, hence the check.
        if(onClickedNext != null)
        {
            onClickedNext();
        }
    }

    public void OnClickPrev()
    {
        if(onClickedPrev != null)
        {
            onClickedPrev();
        }
    }

    public void ClearListeners()
    {
        // Drops every handler added by the Setup overloads, not only the most recent ones.
        onClickedNext = null;
        onClickedPrev = null;
    }

    private void OnStartCollapseTimer(WeightManager.CollapseType type) 
    {
        // Only hides while the object is active, so an overlay that was already hidden isn't
        // brought back by a later cancel.
        if(gameObject.activeSelf)
        {
            hidingFromCollapse = true;
            gameObject.SetActive(false);
        }
    }

    private void OnCancelCollapseTimer()
    {
        if(hidingFromCollapse)
        {
            hidingFromCollapse = false;
            gameObject.SetActive(true);
        }
    }

    private void OnGameEnd()
    {
        // Clearing the flag stops a collapse cancel after game end from reactivating the overlay.
        hidingFromCollapse = false;
    }

    void Setup(
        Layout layout, 
        string text, 
        GameObject image,
        bool forwardButtonEnabled = false,
        bool prevButtonEnabled = false)
    {
        visible = true;

        // do before we tween out in case some of our children get disabled first
        this.gameObject.SetActive(true);

        GameManager.instance.CancelSkipUI();

        // Stops any iris tween still running from an earlier call before new tweens start below.
        iris.CancelTweens();
        {
            // If clippy is at least 10% into its disappear state, it goes back through appear;
            // otherwise it goes to idle. The other triggers are reset first so that a stale one
            // can't fire later.
            var st = clippy.GetCurrentAnimatorStateInfo(0);
            if (st.IsName("disappear")
                && st.normalizedTime >= 0.1f)
            {
                clippy.ResetTrigger("idle");
                clippy.ResetTrigger("disappear");
                clippy.SetTrigger("appear");
            }
            else
            {
                clippy.ResetTrigger("disappear");
                clippy.ResetTrigger("appear");
                clippy.SetTrigger("idle");
            }
        }


        // Buttons are only switched off here; enabled ones are switched on in afterTweenOut, after
        // any iris tween-out.
        if (!forwardButtonEnabled)
        {
            forwardButton.gameObject.SetActive(false);
        }

        if(!prevButtonEnabled) 
        {
            prevButton.gameObject.SetActive(false);
        }

        // Builds the new content: it starts the iris tween-in, sets the buttons, then activates
        // one panel for the layout and fills in its label and image.
        System.Action afterTweenOut = () =>
        {
            iris.TweenIn(()=>{

                // HACK despite the animator's default gesture index being 0, "gesture" isn't actually 0 by default and isn't N by default for _any_ N
                int gest = Random.Range(0, 5);
                clippy.SetInteger("gesture", gest);
            });

            forwardButton.gameObject.SetActive(forwardButtonEnabled);
            prevButton.gameObject.SetActive(prevButtonEnabled);
            // Clears any disappear trigger left by AnimateOut so that a button shown again doesn't
            // play it.
            forwardButton.ResetTrigger("disappear");
            prevButton.ResetTrigger("disappear");

            if (layout == Layout.TextAndImage
                && image == null)
            {
                // Only logged; the text panel is still shown, with no image.
                Logging.LogError("showing TextAndImage, but no image given");
            }

            if (layout == Layout.TextAndImage
                || layout == Layout.Text) 
            {
                topGO.SetActive(false);
                bottomGO.SetActive(false);
                textAndImageGO.SetActive(true);

                if (layout == Layout.TextAndImage)
                {
                    textAndImage_topLabel.gameObject.SetActive(true);
                    justText.gameObject.SetActive(false);
                    textAndImage_topLabel.text = text;
                }
                else
                {
                    textAndImage_topLabel.gameObject.SetActive(false);
                    justText.gameObject.SetActive(true);
                    justText.text = text;
                }

                // Destroy from previous tut
                foreach (Transform child in textAndImage_bottomImageParent)
                {
                    Destroy(child.gameObject);
                }

                if (image != null)
                {
                    // The copy, not the caller's object, is reparented. It takes the source's
                    // local position, rotation and scale after SetParent, and is activated even if
                    // the source was inactive.
                    GameObject bottomImage = Instantiate(image);
                    bottomImage.transform.SetParent(textAndImage_bottomImageParent);

                    bottomImage.transform.localPosition = image.transform.localPosition;
                    bottomImage.transform.localRotation = image.transform.localRotation;
                    bottomImage.transform.localScale    = image.transform.localScale;
                    
                    bottomImage.gameObject.SetActive(true);
                }
            }                  
            else if (layout == Layout.Bottom)
            {
                topGO.SetActive(false);
                textAndImageGO.SetActive(false);
                bottomGO.SetActive(true);

                // Destroy from previous tut
                foreach (Transform child in bottom_bottomImageParent)
                {
                    Destroy(child.gameObject);
                }

                // With an image, bottom_label holds the text beside the copy; without one,
                // bottom_label_noImage takes the text instead.
                if (image != null)
                {
                    bottom_label_noImage.gameObject.SetActive(false);
                    bottom_label        .gameObject.SetActive(true);
                    bottom_label.text = text;
                    
                    GameObject bottomImage = Instantiate(image);
                    bottomImage.transform.SetParent(bottom_bottomImageParent);

                    bottomImage.transform.localPosition = image.transform.localPosition;
                    bottomImage.transform.localRotation = image.transform.localRotation;
                    bottomImage.transform.localScale    = image.transform.localScale;
                    
                    bottomImage.gameObject.SetActive(true);
                }
                else
                {
                    bottom_label        .gameObject.SetActive(false);
                    bottom_label_noImage.gameObject.SetActive(true);
                    bottom_label_noImage.text = text;
                }
            }                  
            else if (layout == Layout.Top)
            {
                bottomGO.SetActive(false);
                textAndImageGO.SetActive(false);
                topGO.SetActive(true);

                top_label.gameObject.SetActive(true);
                top_label.text = text;
                
                if (image != null)
                {
                    // The image is ignored for Top; only an error is logged.
                    Logging.LogError("images not supported for layout Top");
                }
            }
        };

        // If the iris is showing, the old content tweens out first and the new content is built
        // when a 0.3 timer ends; otherwise it is built within this call.
        if (iris.Showing)
        {
            iris.TweenOut(()=>
            {
                // because of the way we currently hierarchy things, we can't completely turn a game object off and have both
                // iris artifacts AND clippy tween out at the same time, so we have to delay turning clippy off a bit so the
                // iris graphics that are children also get to tween out
                // I don't trust GetLastTweenTime here, we need to wait for all children tweens to complete
                AutoTimer t = new AutoTimer();
                t.Start(this, 0.3f);
                t.onTimerEndOnce += ()=>afterTweenOut();
            });
        }
        else
        {
            afterTweenOut();
        }

        // Added on every Setup call; Hide removes one of each.
        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer += OnStartCollapseTimer;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer += OnCancelCollapseTimer;
        GameManager.instance.onGameEnd += OnGameEnd;
    }
}
