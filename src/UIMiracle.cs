/*
 * Drives the on-screen display of one Miracle. Init binds the miracle and picks one of two screen
 * slots, Show configures the widgets for the miracle's behaviour, and UpdateState routes each
 * state change into aurora triggers and behaviour-specific timers, sun button, moon or black-hole
 * displays. Hide, FadeInAndSlideDown and MoveSunUp start ManualTweens that Update advances every
 * frame, while Remove plays the disappear animation and then destroys the object. animatorState
 * deduplicates aurora state triggers and playingSfx pairs each start of the HoldSun sound with one
 * stop. Init must run before Show, UpdateState and the moon and hold-button methods, since they
 * all read miracle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMiracle : MonoBehaviour
{
    /// <summary>
    /// Receives the appear, disappear, stargain, starloss and per-state triggers.
    /// </summary>
    public Animator aurora;
    /// <summary>
    /// Seconds the disappear tween in Remove runs before the object is destroyed; it also fades the
    /// stored text over that time.
    /// </summary>
    public float disappearTime = 3f;

    public Transform starTarget;

    public GameObject content;
    public TextMeshPro bottomText;

    /// <summary>
    /// Changed only by IncrementDisplayedStored and DecrementDisplayedStored, which write it to the
    /// stored text; Show writes miracle.stored there instead.
    /// </summary>
    public int displayedStored;
    public TextMeshPro stored;

    public SVGImage iconFrame;

    public Button holdButton;

    public GameObject sunUnpressed;
    public GameObject sunButton;
    public GameObject sunPressed;
    public GameObject sunBeforeActive;
    public GameObject sunPassedPressed;
    public GameObject sunPassedUnpressed;
    public GameObject sunFailingPressed;
    public GameObject sunFailingUnpressed;
    /// <summary>
    /// Set by ButtonDown and ButtonUp and cleared by Show for hold-button miracles;
    /// UpdateHoldButton uses it to pick pressed or unpressed sun art.
    /// </summary>
    public bool holdButtonDown = false;

    /// <summary>
    /// Not serialized, so it is null until Init assigns it.
    /// </summary>
    [NonSerialized]
    public Miracle miracle;
    public SVGAsset active;
    public SVGAsset failed;
    public SVGAsset success;
    public SVGAsset flash;
    public SVGAsset beforeLive;
    public Color pointsNotActiveColor;
    public Color pointsActiveColor;

    public UnityEngine.UI.Image free;

    public List<UIWeightCount> uiWeightCounts;

    public GameObject timing;
    public UnityEngine.UI.Image timingCircle;
    public TextMeshProUGUI timingText;
    public SVGImage timingGlyph;
    public Sprite timingCircleSprite;
    public Color timingCircleColorBeforeLive;
    public Color timingCircleColorLive;
    public Color timingCircleColorPassed;

    public GameObject moonPrefab;
    public Transform moonFrame;
    public GameObject moons;

    /// <summary>
    /// The moon created by CreateMoon, or null after DestroyMoon; the press, release and update
    /// handlers use it without a null check.
    /// </summary>
    private UIMoon moon;

    public SVGAsset fullMoonSprite;
    public SVGAsset fullMoonSpritePressed;
    public SVGAsset fullMoonSpritePassed;
    public List<SVGAsset> notFullMoonSprite;
    public List<SVGAsset> notFullMoonSpriteFailed;
    /// <summary>
    /// Index into notFullMoonSprite chosen by CreateMoon and reused by SetMoonPressedFailed to pick
    /// the matching entry of notFullMoonSpriteFailed; a full moon leaves it unchanged.
    /// </summary>
    public int notFullIndex;
    
    private CanvasGroup _contentCanvasGroup;
    /// <summary>
    /// Looks up the CanvasGroup on content the first time it is read and caches it.
    /// </summary>
    public CanvasGroup contentCanvasGroup
    {
        get
        {
            if (_contentCanvasGroup == null)
            {
                _contentCanvasGroup = content.GetComponent<CanvasGroup>();
            }

            return _contentCanvasGroup;
        }
    }
    
    /// <summary>
    /// 1 or 2 after Init; other instances' Init calls read it to avoid taking the same slot.
    /// </summary>
    public int slot;
    public BlackHoleDistraction blackHoleDistraction;
    /// <summary>
    /// Last state for which SetIconState ran its trigger switch; null forces the next call through,
    /// and Show and Appear reset it.
    /// </summary>
    public Miracle.State? animatorState = null;

    /// <summary>
    /// Evaluated by UpdateMoon at the moon's position to give its alpha and the frame's z rotation
    /// in degrees.
    /// </summary>
    public AnimationCurve moonAlpha;
    public AnimationCurve moonRot;
    
    /// <summary>
    /// Local y positions of holdButton: down while BeforeLive, up as the end point of MoveSunUp.
    /// </summary>
    public float sunYPosUp;
    public float sunYPosDown;
    public ManualTween sunUpTween;
    /// <summary>
    /// Started only by Remove; Update fades the stored text with it and its end destroys this
    /// object.
    /// </summary>
    private ManualTween disappearTween = new ManualTween();
    public ManualTween slideDown;
    public ManualTween fadeOut;
    /// <summary>
    /// Vertical distance content slides in from and out to.
    /// </summary>
    public float startOffset;
    
    /// <summary>
    /// Built anew on each read; holds every sun art object except sunButton, so UpdateHoldButton
    /// can switch them all off before enabling one, while sunButton is toggled separately.
    /// </summary>
    private GameObject[] suns => new GameObject[]{sunUnpressed, sunPressed, sunBeforeActive, sunPassedPressed, sunPassedUnpressed, sunFailingPressed, sunFailingUnpressed};
    /// <summary>
    /// True between StartSunHoldSfx and StopSunHoldSfx, so the HoldSun sound is played once and
    /// stopped only if started.
    /// </summary>
    private bool playingSfx;

    public void Init(Miracle miracle)
    {
        this.miracle = miracle;
        bottomText.text = string.Empty;
        stored.text = string.Empty;

        if (transform == null)
        {
            Logging.LogError("transform == null");
        }

        // Slot 1 is checked first: if another current miracle's UI holds slot 1 this one takes
        // slot 2; if another holds slot 2 it takes slot 1; with neither held the slot is a coin
        // flip.
        if (GameManager.instance.miracleManager.currentMiracles.Any(m => m.ui != null && m.ui != this && m.ui.slot == 1))
        {
            transform.SetParent(GameManager.instance.uiManager.uiWorld.miracleSlot2.transform);
            slot = 2;
        }
        else if (GameManager.instance.miracleManager.currentMiracles.Any(m => m.ui != null && m.ui != this && m.ui.slot == 2))
        {
            transform.SetParent(GameManager.instance.uiManager.uiWorld.miracleSlot1.transform);
            slot = 1;
        }
        else if (UnityEngine.Random.value > 0.5f)
        {
            transform.SetParent(GameManager.instance.uiManager.uiWorld.miracleSlot1.transform);
            slot = 1;
        }
        else
        {
            transform.SetParent(GameManager.instance.uiManager.uiWorld.miracleSlot2.transform);
            slot = 2;
        }

        // Reset after reparenting so the UI sits at the slot's origin at unit scale, with a rect
        // size equal to its anchors' rect.
        transform.localPosition = new Vector3(0, 0, 0);
        transform.localScale = Vector3.one;
        transform.GetRectTransform().sizeDelta = new Vector2(0,0);
    }

    public void Show()
    {
        // Clearing animatorState lets the BeforeLive call below pass the guard without firing the
        // beforelive trigger, and leaves animatorState at BeforeLive so UpdateState at the end
        // fires a trigger only for a different state.
        animatorState = null;
        SetIconState(miracle.category, Miracle.State.BeforeLive);
        
        // Hidden here; UpdateHoldButton, reached through UpdateState for hold-button miracles,
        // shows it again.
        holdButton.gameObject.SetActive(false);
        
        bottomText.text = string.Empty;
        
        // In competitive games the stored count is hidden entirely.
        if (!GameManager.instance.competitive)
        {
            stored.gameObject.SetActive(true);
            stored.text = miracle.stored.ToString();
        }
        else
        {
            stored.gameObject.SetActive(false);    
        }

        if (miracle.behaviour == MiracleBehaviour.HoldButton)
        {
            holdButtonDown = false;
        }

        if (miracle.behaviour == MiracleBehaviour.AccelerometerMovement)
        {
            blackHoleDistraction.Init();
            blackHoleDistraction.gameObject.SetActive(true);
            // Removing earlier listeners before adding keeps repeated Show calls from registering
            // several Fail callbacks.
            blackHoleDistraction.m_OnMovementZero.RemoveAllListeners();
            blackHoleDistraction.m_OnMovementZero.AddListener(() =>
            {
                miracle.Fail();
            });
        }
        
        if (miracle.behaviour == MiracleBehaviour.FullTiming)
        {
            timing.SetActive(true);
            // The full-timing ring starts at the whole duration, coloured for the current state.
            UpdateTimeRemaining(miracle.duration, miracle.state);
        }
        else if (miracle.behaviour == MiracleBehaviour.PlacementTiming)
        {
            timing.SetActive(true);
            // Placement timing shows the glyph until the miracle goes live.
            ShowTimingGlyph();
        }
        else
        {
            timing.SetActive(false);
        }
        
        if (free != null)
        {    
            if (miracle.behaviour == MiracleBehaviour.Free)
            {
                free.gameObject.SetActive (true);
            }
            else
            {
                free.gameObject.SetActive(false);
            }
        }


        if (miracle.behaviour == MiracleBehaviour.HitMoons)
        {
            moons.SetActive(true);
            if (moon != null)
            {
                // Clears a moon left from an earlier showing so CreateMoon starts with an empty
                // frame.
                DestroyMoon();
            }
        }
        else
        {
            moons.SetActive(false);
        }

        // A leftover HoldSun sound is logged and stopped so the hold flag starts cleared.
        if (playingSfx)
        {
            Logging.LogError("still playing sun hold SFX?!");
            StopSunHoldSfx();
        }
        
        // Applies the miracle's current state to the widgets configured above.
        UpdateState(miracle.state);
    }

    /// <summary>
    /// With immediate set, jumps straight to the hidden end state; otherwise fades and slides
    /// content out over the same duration and deactivates it when the fade ends.
    /// </summary>
    public void Hide(bool immediate = false)
    {
        if (playingSfx)
        {
            StopSunHoldSfx();
        }
        // Haste ticking is stopped on every hide, immediate or not.
        miracle.StopHasteTick();

        if (immediate)
        {
            content.gameObject.SetActive(false);
            // Same values the fade and slide tweens finish with, so both paths leave content
            // hidden at -startOffset with zero alpha.
            content.transform.localPosition = new Vector3(0, -startOffset, 0);
            contentCanvasGroup.alpha = 0;
            bottomText.alpha = 0;
            return;
        }
        
        // One duration is shared by the fade and the slide so both end together.
        var d = GameManager.instance.uiManager.T(1.0f);
        fadeOut.Start(d, 1, 0);
        fadeOut.onTweenEndOnce += () =>
        {
            content.gameObject.SetActive(false);
        };

        slideDown.Start(d, 0, -startOffset);
    }

    /// <summary>
    /// Each call fires the stargain trigger and adds one to the shown count.
    /// </summary>
    public void IncrementDisplayedStored()
    {
        aurora.SetTrigger("stargain");
        displayedStored++;
        stored.text = displayedStored.ToString();
    }
    
    public void DecrementDisplayedStored()
    {
        aurora.SetTrigger("starloss");
        displayedStored--;
        stored.text = displayedStored.ToString();
    }

    /// <summary>
    /// Hides the stored count; only Show makes it visible again.
    /// </summary>
    public void ClearScoreText()
    {
        stored.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps the icon frame to the flash graphic and dims the stored count; SetIconUnflash goes
    /// back through SetIconState.
    /// </summary>
    public void SetIconFlash()
    {
        iconFrame.vectorGraphics = flash;
        stored.color = pointsNotActiveColor;
    }

    public void SetIconUnflash()
    {
        SetIconState(miracle.category, miracle.state);
    }

    /// <summary>
    /// Fires an aurora trigger only when the state differs from animatorState. The beforelive
    /// trigger is skipped when animatorState was null, so the first BeforeLive after Show or Appear
    /// only records the state. A state outside the four handled values throws.
    /// </summary>
    public void SetIconState(MiracleManager.MiracleCategory category, Miracle.State state)
    {
        if (animatorState != state || animatorState == null)
        {
            switch (state)
            {
                case Miracle.State.BeforeLive:
                    if (animatorState != null)
                    {
                        aurora.SetTrigger("beforelive");
                    }
                    break;
                case Miracle.State.Live:
                    aurora.SetTrigger("live");
                    break;
                case Miracle.State.Passed:
                    aurora.SetTrigger("passed");
                    break;
                case Miracle.State.Failed:
                    aurora.SetTrigger("failed");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            animatorState = state;
        }
    }

    /// <summary>
    /// Updates the aurora trigger, then the widgets of the miracle's behaviour; behaviours not
    /// listed throw.
    /// </summary>
    public void UpdateState(Miracle.State newState)
    {
        SetIconState(miracle.category, newState);

        switch (miracle.behaviour)
        {
            case MiracleBehaviour.FullTiming:
                switch (newState)
                {
                    case Miracle.State.BeforeLive:
                        UpdateTimeRemaining(miracle.duration, newState);
                        break;
                    case Miracle.State.Live:
                        UpdateTimeRemaining(miracle.duration, newState);
                        break;
                    case Miracle.State.Passed:
                        // passedTimeRemaining holds elapsed seconds since the turn began;
                        // remaining is duration minus that, floored at 0. Duration 10 with 3.4
                        // seconds elapsed shows 6.6, rounded up to 7.
                        float passedTimeRemaining = Time.time - GameManager.instance.turnStartTime;
                        UpdateTimeRemaining(Mathf.Max(miracle.duration - passedTimeRemaining, 0), Miracle.State.Passed);
                        break;
                    case Miracle.State.Failed:
                        break;
                }
                break;
            
            case MiracleBehaviour.PlacementTiming:
                switch (newState)
                {
                    case Miracle.State.BeforeLive:
                        ShowTimingGlyph();
                        bottomText.text = Localizer.Value("game.miracle.beforelive");
                        break;
                    case Miracle.State.Live:
                        UpdateTimeRemaining(miracle.duration, newState);
                        bottomText.text = string.Empty;
                        break;
                    case Miracle.State.Passed:
                        // Same calculation as full timing, but measured from presentedTime.
                        float passedTimeRemaining = Time.time - GameManager.instance.presentedTime;
                        UpdateTimeRemaining(Mathf.Max(miracle.duration - passedTimeRemaining, 0), Miracle.State.Passed);
                        break;
                    case Miracle.State.Failed:
                        break;
                }
                break;

            case MiracleBehaviour.HoldButton:
                // The hold-button display depends on both state and hold state, so it is rebuilt
                // on every state change.
                UpdateHoldButton();
                break;
            
            case MiracleBehaviour.PlacedCleanly:
                break;
            
            case MiracleBehaviour.Free:
                bottomText.text = Localizer.Value("game.miracle.free");
                break;
            
            case MiracleBehaviour.NewlyPlaced:
                break;
            
            case MiracleBehaviour.HitMoons:
                bottomText.text = Localizer.Value("game.miracle.hitmoons");
                switch (newState)
                {
                    case Miracle.State.BeforeLive:
                    case Miracle.State.Live:
                    case Miracle.State.Failed:
                        break;
                    case Miracle.State.Passed:
                        // A passed moon miracle removes its moon.
                        DestroyMoon();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
            
            case MiracleBehaviour.AccelerometerMovement:
                bottomText.text = Localizer.Value("game.miracle.blackhole");
                switch (newState)
                {
                    // The black-hole distraction is hidden once the miracle is passed or failed.
                    case Miracle.State.Passed:
                    case Miracle.State.Failed:
                        blackHoleDistraction.Hide();
                        break;
                    default:
                        break;
                }
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void UpdateWeight(float normalizedWeight, bool over, int passedCount)
    {
        // Clamped to between 0 and 2 before sizing; passedCount picks the entry and must be below
        // the list's count.
        normalizedWeight = Mathf.Clamp(normalizedWeight, 0, 2);
        uiWeightCounts[passedCount].SetSize(normalizedWeight, over);
    }

    /// <summary>
    /// Inclusive bound: passedCount 2 passes entries 0, 1 and 2.
    /// </summary>
    public void PassCount(int passedCount)
    {
        for (int i = 0; i <= passedCount; i++)
        {
            uiWeightCounts[i].Pass();
        }
    }

    /// <summary>
    /// Colours the timing ring by state, leaving Failed with its previous colour, then fills the
    /// ring in proportion to time left and shows the seconds rounded up in place of the glyph.
    /// </summary>
    public void UpdateTimeRemaining(float timeRemaining, Miracle.State state)
    {
        switch (state)
        {
            case Miracle.State.BeforeLive:
                timingCircle.color = timingCircleColorBeforeLive;
                break;
            case Miracle.State.Live:
                timingCircle.color = timingCircleColorLive;
                break;
            case Miracle.State.Passed:
                timingCircle.color = timingCircleColorPassed;
                break;
            case Miracle.State.Failed:
                break;
            default:
                break;
        }
        
        // Full time gives a fill of 0.487, the same value ShowTimingGlyph uses; 5 of 10 seconds
        // gives 0.2435.
        timingCircle.fillAmount = 0.487f * (timeRemaining / miracle.duration);
        timingGlyph.gameObject.SetActive(false);
        timingText.gameObject.SetActive(true);
        // Ceiling means 4.2 seconds shows 5 and only exactly 0 shows 0.
        timingText.text = Mathf.Ceil(timeRemaining).ToString();
    }

    /// <summary>
    /// Instantiates a moon under moonFrame, picks the full sprite or a random not-full one, and
    /// wires pointer down and up on its EventTrigger to OnMoonPress and OnMoonRelease.
    /// </summary>
    public void CreateMoon(bool fullMoon)
    {
        Logging.LogInfo("creating moon");
        // An existing child only logs an error; a second moon is still created and moon then
        // refers to the new one.
        if (moonFrame.childCount != 0)
        {
            Logging.LogError("creating moon, but moon already exists");
        }

        var moonInstance = Instantiate(moonPrefab);
        // Passing false keeps the prefab's local position, rotation and scale relative to
        // moonFrame.
        moonInstance.transform.SetParent(moonFrame, false);
        moon = moonInstance.GetComponent<UIMoon>();

        if (fullMoon)
        {
            moon.svgImage.vectorGraphics = fullMoonSprite;
        }
        else
        {
            // The failed list is indexed with the same index later, so it must have at least as
            // many entries; a shorter list is only logged here.
            if (notFullMoonSprite.Count > notFullMoonSpriteFailed.Count)
            {
                Logging.LogError("more unpassed moon sprites than passed, should be paired");
            }
            // The integer overload excludes the upper bound, giving 0 to Count - 1.
            notFullIndex = UnityEngine.Random.Range(0, notFullMoonSprite.Count);
            moon.svgImage.vectorGraphics = notFullMoonSprite[notFullIndex];
        }
        
        EventTrigger trigger = moonInstance.GetComponent<EventTrigger>();
        
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry ();
        pointerDownEntry.eventID = EventTriggerType.PointerDown;
        pointerDownEntry.callback.AddListener((eventData) => { OnMoonPress(); });
        trigger.triggers.Add(pointerDownEntry);
        
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry ();
        pointerUpEntry.eventID = EventTriggerType.PointerUp;
        pointerUpEntry.callback.AddListener((eventData) => { OnMoonRelease(); });
        trigger.triggers.Add(pointerUpEntry);
        moonInstance.AddComponent<ActivateEventTriggerOnSiriRemoteButton>();
    }

    /// <summary>
    /// The frame rotates about z by the curve angle, then the moon's world rotation is reset so the
    /// image stays upright while its position follows the frame.
    /// </summary>
    public void UpdateMoon(float position)
    {
        moon.SetAlpha(moonAlpha.Evaluate(position));
        moonFrame.rotation = Quaternion.Euler(0, 0, moonRot.Evaluate(position));
        moon.transform.rotation = Quaternion.identity;
    }

    public void DestroyMoon()
    {
        if (moon != null)
        {
            Destroy(moon.gameObject);
            moon = null;
        }
    }

    public void OnMoonPress()
    {
        Logging.LogInfo("moon pressed");
        miracle.OnPressMoon();
    }

    /// <summary>
    /// Shows the success art on release only if SetMoonPressedPassed has already marked the moon as
    /// succeeded.
    /// </summary>
    public void OnMoonRelease()
    {
        if (moon.succeeded)
        {
            moon.success.SetActive(true);
            moon.svgImage.enabled = false;
        }
    }

    /// <summary>
    /// Marks success, swaps to the success art and plays the TapMoon sound.
    /// </summary>
    public void SetMoonPressedPassed()
    {
        moon.succeeded = true;
        moon.success.SetActive(true);
        moon.svgImage.enabled = false;
        GameManager.instance.sfxManager.PlayDefinitionWithName("TapMoon");
    }

    /// <summary>
    /// Shows the failed counterpart of the not-full sprite CreateMoon picked.
    /// </summary>
    public void SetMoonPressedFailed()
    {
        moon.svgImage.vectorGraphics = notFullMoonSpriteFailed[notFullIndex];
    }

    /// <summary>
    /// Clears animatorState so the next SetIconState call runs its switch.
    /// </summary>
    public void Appear()
    {
        animatorState = null;
        aurora.SetTrigger("appear");
    }

    /// <summary>
    /// The running check makes repeat calls skip the disappear trigger and the extra destroy
    /// callback; haste ticking is stopped on every call.
    /// </summary>
    public void Remove()
    {
        if (!disappearTween.running)
        {
            aurora.SetTrigger("disappear");
            disappearTween.Start(disappearTime, 1, 0);
            disappearTween.onTweenEndOnce += () =>
            {
                // The callback runs disappearTime seconds after the start, destroying the whole UI
                // object.
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            };
        }
        miracle.StopHasteTick();
    }

    /// <summary>
    /// ButtonDown and ButtonUp record the press and redraw the sun at once.
    /// </summary>
    public void ButtonDown()
    {
        holdButtonDown = true;
        UpdateHoldButton();
    }

    public void ButtonUp()
    {
        holdButtonDown = false;
        UpdateHoldButton();
    }

    /// <summary>
    /// Shows the hold instruction and button, then switches off every sun in suns and enables the
    /// one matching state, hold state and press, starting or stopping the HoldSun sound to match.
    /// sunButton is switched on in some branches but never off here.
    /// </summary>
    public void UpdateHoldButton()
    {
        bottomText.text = Localizer.Value("game.miracle.holdsun");
        holdButton.gameObject.SetActive(true);
        
        switch (miracle.state)
        {
            case Miracle.State.BeforeLive:
                // Before the miracle is live the button sits at the down position.
                holdButton.transform.localPosition = new Vector3(0, sunYPosDown, 0);
                foreach (var sun in suns)
                {
                    sun.SetActive(false);
                }
                sunBeforeActive.gameObject.SetActive(true);
                sunButton.SetActive(true);
                break;
            case Miracle.State.Live:
            case Miracle.State.Passed:
            case Miracle.State.Failed:
                holdButton.gameObject.SetActive(true);
                switch (miracle.holdState)
                {
                    case Miracle.HoldState.NotPlaced:
                        // A press counts as holding only while a game piece is presented;
                        // otherwise the unpressed art shows and the sound stops.
                        if (holdButtonDown && GameManager.instance.state == GameManager.State.GamePiecePresented)
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }
                            sunPressed.gameObject.SetActive(true);
                            StartSunHoldSfx();
                        }
                        else
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }

                            sunUnpressed.gameObject.SetActive(true);
                            sunButton.SetActive(true);
                            StopSunHoldSfx();
                        }
                        break;
                    case Miracle.HoldState.Failing:
                        // Failing stops the sound whether or not the button is pressed.
                        if (holdButtonDown)
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }
                            sunFailingPressed.gameObject.SetActive(true);
                            StopSunHoldSfx();
                        }
                        else
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }
                            sunFailingUnpressed.gameObject.SetActive(true);
                            sunButton.SetActive(true);
                            StopSunHoldSfx();
                        }
                        break;
                    case Miracle.HoldState.Passing:
                        // Passing keeps the sound running while pressed.
                        if (holdButtonDown)
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }
                            sunPassedPressed.gameObject.SetActive(true);
                            StartSunHoldSfx();
                        }
                        else
                        {
                            foreach (var sun in suns)
                            {
                                sun.SetActive(false);
                            }
                            sunPassedUnpressed.gameObject.SetActive(true);
                            StopSunHoldSfx();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
        }
    }

    /// <summary>
    /// OnEnable and OnDisable pair the onCancelUI subscription; the null checks let the component
    /// enable before the GameManager and its UI manager exist.
    /// </summary>
    void OnEnable()
    {
        if (GameManager.instance != null && GameManager.instance.uiManager != null)
        {
            GameManager.instance.uiManager.onCancelUI += OnCancelUI;
        }
    }

    void OnDisable()
    {
        if (GameManager.instance != null && GameManager.instance.uiManager != null)
        {
            GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
        }
    }

    /// <summary>
    /// Advances the running tweens and applies their values: button height, content height, content
    /// and text alpha, and stored-text alpha.
    /// </summary>
    void Update()
    {
        if (sunUpTween.running)
        {
            holdButton.transform.localPosition = new Vector3(0, sunUpTween.Update(Time.time), 0);
        }
        if (slideDown.running)
        {
            content.transform.localPosition = new Vector3(0, slideDown.Update(Time.time), 0);    
        }

        if (fadeOut.running)
        {
            var c = fadeOut.Update(Time.time);
            contentCanvasGroup.alpha = c;
            bottomText.alpha = c;
        }

        if (disappearTween.running)
        {
            stored.SetAlpha(disappearTween.Update());
        }
    }

    /// <summary>
    /// Hides sunButton while the hold button slides from its current height to sunYPosUp, then
    /// shows sunButton again when the tween ends.
    /// </summary>
    internal void MoveSunUp()
    {
        if (holdButton != null)
        {
            sunButton.SetActive(false);
            sunUpTween.Start(GameManager.instance.uiManager.T(0.3f), holdButton.transform.localPosition.y, sunYPosUp);
            sunUpTween.onTweenEndOnce += ShowSunButton;
        }
        else
        {
            Logging.LogError("hold button is null!");
        }
    }

    /// <summary>
    /// Reuses the slide and fade tweens in reverse of Hide; the start values are set at once so
    /// content does not appear in its final place before the first Update.
    /// </summary>
    internal void FadeInAndSlideDown(float duration)
    {
        content.gameObject.SetActive(true);
        slideDown.Start(duration, startOffset, 0);
        content.transform.localPosition = new Vector3(0, startOffset, 0);

        fadeOut.Start(duration, 0, 1);
        contentCanvasGroup.alpha = 0;
        bottomText.alpha = 0;
    }

    /// <summary>
    /// Passes the three UI tweens to the UI manager's ChangeDuration when the UI raises onCancelUI.
    /// </summary>
    void OnCancelUI()
    {
        GameManager.instance.uiManager.ChangeDuration(sunUpTween);
        GameManager.instance.uiManager.ChangeDuration(slideDown);
        GameManager.instance.uiManager.ChangeDuration(fadeOut);    
    }

    /// <summary>
    /// Shows the glyph instead of the number with the ring full and in the before-live colour.
    /// </summary>
    void ShowTimingGlyph()
    {
        timingText.gameObject.SetActive(false);
        timingGlyph.gameObject.SetActive(true);

        timingCircle.overrideSprite = timingCircleSprite;
        timingCircle.color = timingCircleColorBeforeLive;
        timingCircle.fillAmount = 0.487f;
    }

    /// <summary>
    /// The flag stops a second press from starting another HoldSun sound while one plays.
    /// </summary>
    void StartSunHoldSfx()
    {
        if (!playingSfx)
        {
            playingSfx = true;
            GameManager.instance.sfxManager.PlayDefinitionWithName("HoldSun");
        }
    }

    /// <summary>
    /// Stops the sound only if StartSunHoldSfx started it, so repeated stops are harmless.
    /// </summary>
    void StopSunHoldSfx()
    {
        if (playingSfx)
        {
            playingSfx = false;
            GameManager.instance.sfxManager.StopSoundEffect("HoldSun");
        }
    }
    /// <summary>
    /// Called when the MoveSunUp tween ends.
    /// </summary>
    void ShowSunButton()
    {
        sunButton.SetActive(true);
    }
}
