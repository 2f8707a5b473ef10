/*
 * Draws one beast in the world UI and keeps the drawing in step with the game: its layered image,
 * population number, score badge, markers, particles, bones after extinction, the zoomed name card
 * and the tap-to-select glow. Init must run first. It binds a Beast, resets every visual,
 * optionally subscribes to the beast's events, and leaves the object inactive until Show is
 * called. SetPop writes displayPop, which drives both the idle animation choice and SetScoreBg.
 * SetScoreBg also reads scoreBgState, _hidden, _layout and every other UIBeast's displayPop.
 * Update polls the shared scan-select sprite each frame and advances the god-ray, flash and
 * air-attack tweens. The event handlers turn beast events into showable events queued on the UI
 * manager, and OnDestroy removes them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Most public fields are child objects or assets, and the methods use them without null checks, so
/// each one must be assigned for the methods that touch it.
/// </summary>
public class UIBeast : MonoBehaviour
{
    public enum Facing
    {
        Left,
        Right
    }

    public TextMeshProUGUI text;
    public BeastImageStack imageStack;

    /// <summary>
    /// Derived from the image stack's mirroring: a flipped stack faces Left, an unflipped one faces
    /// Right.
    /// </summary>
    public Facing facing
    {
        get
        {
            return this.imageStack.flipped ? Facing.Left : Facing.Right;
        }
    }

    public GameObject scoreGO;

    public SVGImage scoreBg;
    public GameObject endangeredBg;
    /// <summary>
    /// Last badge state chosen by SetScoreBg, or forced to Endangered by SetVisualEndangerment.
    /// ShouldShowAsElemental and ShouldShowAsEndangered read it so that an ignore flag can keep a
    /// state already shown without entering a new one.
    /// </summary>
    public ScoreBgState scoreBgState;

    public SVGImage shadow;
        
    public float shadowHeightLand;

    public GameObject touchedLayoutPrefab;
    public GameObject extinctLayoutPrefab;
    public GameObject endangeredLayoutPrefab;
    public GameObject newBeastLayoutPrefab;
    public GameObject newCrossedMigratedBeastLayoutPrefab;

    public UIAlbericksFuryMarker _albericksFuryMarkerPrefab;
    public UIOmnibeastMarker _omnibeastMarkerPrefab;
    public UICursedMarker _cursedMarkerPrefab;

    public ParticleSystem[] starsEnteringParticless;
    public ParticleSystemRenderer[] starsEnteringParticlesAltColourRenderers;

    public List<ParticleSystem> scanSelectParticles;
    public List<ParticleSystem> scanSelectParticlesSelected;
    public List<ParticleSystem> scanSelectParticlesBurst;

    /// <summary>
    /// The population currently shown, which can differ from beast.pop until SetPop is called. It
    /// picks the idle animation, the badge state and the most-fab comparison across all UI beasts,
    /// and it is the base of the fireball decrement.
    /// </summary>
    public int displayPop;

    public SVGImage ring;

    public GameObject blueGlow;
    public SVGImage beastSelectedGlow;

    public SVGAsset ringNormal;
    public SVGAsset ringActive;

    public SVGAsset jealousBg;

    public SVGAsset landBg;
    public SVGAsset seaBg;
    public SVGAsset airBg;

    public SVGAsset landFlashBg;
    public SVGAsset seaFlashBg;
    public SVGAsset airFlashBg;

    public SVGAsset mostFabLandBg;
    public SVGAsset mostFabSeaBg;
    public SVGAsset mostFabAirBg;

    public SVGAsset mostFabLandFlashBg;
    public SVGAsset mostFabSeaFlashBg;
    public SVGAsset mostFabAirFlashBg;

    public SVGAsset elemLandBg;
    public SVGAsset elemSeaBg;
    public SVGAsset elemAirBg;
        
    public SVGAsset elemLandFlashBg;
    public SVGAsset elemSeaFlashBg;
    public SVGAsset elemAirFlashBg;

    public ManualTimer flashTimer;

    public SVGRenderer godRay;
    public ParticleSystem godRayParticles;
    public ManualTween godRayTween;

    public GameObject bonesTentacles;
    public GameObject bonesAir;
    public GameObject bonesLand;
    public GameObject bonesSea;
    public GameObject bonesLandShellPieces;
    public GameObject bonesSeaShellPieces;
    public GameObject bonesAirShellPieces;
    public GameObject bonesLandGhostPieces;
    public GameObject bonesSeaGhostPieces;

    /// <summary>
    /// Every bone variant. Init, HideExceptParticles and Resurrect switch them all off. OnEnable
    /// calls GetComponent&lt;Animator&gt;() on each one, so each needs an Animator.
    /// </summary>
    public List<GameObject> allBones;

    public TMP_FontAsset unfavoredFont;
    public TMP_FontAsset favoredFont;

    public Animator shockwave;

    public GameObject tappableGlow;
    public PulseScale tappableGlowPulseScale;
    public ParticleSystem tappleGlowParticleSystem;

    public GameObject selectableTappableGlow;

    public GameObject selectableRing;

    public GameObject selectedTappableGlow;

    public Transform airAttack;
    public ParticleSystem airAttackParticles;
    public ManualTween airAttackTween;

    public ParticleSystem smokeParticles;

    public ParticleSystem[] lavaballHitParticles;

    public UITheHexCountdown theHexCountdown;
    public UIImmuneCocoon immuneCocoon;

    public enum ScoreBgState
    {
        Endangered,
        Elemental,
        IsMostFab,
        Normal,
        Extinct
    }

    /// <summary>
    /// Rect returned by GetCollisionRect for callers that test overlaps against this beast.
    /// </summary>
    public RectTransform _collisionRect;

    private Beast _beast;

    /// <summary>
    /// Set by ShowName and cleared only by HideName; it keeps HideName from running its teardown
    /// twice and makes Update watch for touches ending.
    /// </summary>
    private bool _showingName;

    /// <summary>
    /// Portal that Hide switched off; the next Show switches it back on and forgets it.
    /// </summary>
    private UIBeastPortal _tempPortal;

    /// <summary>
    /// The single zoomed layout currently open, or null. While it is set, SetScoreBg leaves scoreGO
    /// off so the badge does not cover the card.
    /// </summary>
    private UIZoomedLayout _layout;

    /// <summary>
    /// Created on demand by the Get…Marker methods; null means that marker is not present, and
    /// ShowAnnotations and HideAnnotations skip null markers.
    /// </summary>
    public UIAlbericksFuryMarker _albericksFuryMarker;
    public UIOmnibeastMarker _omnibeastMarker;
    public UICursedMarker _cursedMarker;

    /// <summary>
    /// Set by HideExceptParticles and cleared only by Resurrect; while true, SetScoreBg updates the
    /// badge but never reactivates scoreGO.
    /// </summary>
    private bool _hidden;

    /// <summary>
    /// Non-null only while SetTappableRoutine runs, so SetTappable does not start a second one.
    /// </summary>
    private Coroutine _tappableCoroutine;
    /// <summary>
    /// True only after the tap glow has finished growing in; in competitive play OnPointerDown
    /// ignores clicks until then.
    /// </summary>
    private bool _tappable;

    /// <summary>
    /// Drives the tap glow's 0.3 s grow-in; SetTappable and ClearPickedAndTappable cancel it.
    /// </summary>
    public ManualTween _tapMarkerScaleTween;

    public Beast beast
    {
        get
        {
            return this._beast;
        }
        set
        {
            this._beast = value;
        }
    }

    public bool IsShowingName
    {
        get
        {
            return this._showingName;
        }
    }

    /// <summary>
    /// Resets the view for a freshly bound beast and ends with the object inactive, so callers must
    /// call Show afterwards. Pass attachEvents only once per beast, because each call adds the
    /// handlers again and OnDestroy removes each one only once.
    /// </summary>
    public void Init(Beast beast, bool attachEvents, MonoBehaviour coroutineContext)
    {
        this.beast = beast;

        // Facing is a coin toss. It has to be decided before the markers below are created,
        // because GetOmnibeastMarker and GetCursedMarker mirror themselves from this flag at
        // creation time.
        imageStack.flipped = Random.value > 0.5f;
        imageStack.cursed = beast.identity.cursed;
        // The callback runs once the parts are in place, then chooses the idle animation from
        // displayPop and resyncs the layers' timing.
        imageStack.SetParts(
            beast.definition,
            beast.pop,
            beast.definition.isLegendary,
            null,
            true,
            () =>
            {
                PlayContextualIdle();
                imageStack.SyncTime();
            },
            coroutineContext);

        // OnDestroy unsubscribes these same five handlers whenever beast is set.
        if (attachEvents)
        {
            beast.onExtinction += this.OnExtinction;
            beast.onIncreaseDueToElement += this.OnIncreaseDueToElement;
            beast.onDecreaseDueToElement += this.OnDecreaseDueToElement;
            beast.onBecomeFab += this.OnBecomeFab;
            beast.onDamageFromFireball += this.DecrementFromFireball;
        }

        godRay.gameObject.SetActive(false);
        godRayParticles.gameObject.SetActive(false);

        blueGlow.SetActive(false);
        ring.gameObject.SetActive(false);

        theHexCountdown.Reset();

        ResetImmuneCocoon();

        // Only the label is written here; displayPop keeps its value until SetPop runs.
        this.text.text = beast.pop.ToString();

        // Land beasts get a ground shadow at shadowHeightLand, at unit scale and 40% alpha. Air
        // and Sea beasts hide it, and if they came from a FancyPrance migration they get an
        // idle-movement component on the image stack.
        if (beast.element == BeastModel.Element.Land)
        {
            shadow.gameObject.SetActive(true);
            shadow.GetRectTransform().localPosition = new Vector3(
                0f,
                shadowHeightLand,
                0f);
            shadow.GetRectTransform().localScale = new Vector3(1f, 1f, 1f);
            shadow.SetAlpha(0.4f);
        }
        else if (beast.element == BeastModel.Element.Air)
        {
            shadow.gameObject.SetActive(false);

            if (beast.definition.fromMigrate != null && beast.definition.fromMigrate.piece == PieceManager.Piece.FancyPrance)
            {
                this.imageStack.gameObject.AddComponent<UIFancyPranceIdleMovement>();
            }
        }
        else if (beast.element == BeastModel.Element.Sea)
        {
            shadow.gameObject.SetActive(false);

            if (beast.definition.fromMigrate != null && beast.definition.fromMigrate.piece == PieceManager.Piece.FancyPrance)
            {
                this.imageStack.gameObject.AddComponent<UIFancyPranceIdleMovement>();
            }
        }

        // Bones only appear through MakeExtinct, so a new binding starts with all of them off.
        foreach (GameObject b in allBones)
        {
            b.SetActive(false);
        }

        shockwave.gameObject.SetActive(false);

        tappableGlow.SetActive(false);

        ClearAirAttack();

        // Kept inactive until Show; the marker Show calls below act on children of this inactive
        // object.
        this.gameObject.SetActive(false);

        if (beast.identity.omnibeast)
        {
            GetOmnibeastMarker().Show();
        }

        if (beast.identity.cursed)
        {
            GetCursedMarker().Show();
        }
    }

    /// <summary>
    /// Removing it from uiWorld.beasts first means later most-fab checks on other beasts stop
    /// counting this one's displayPop.
    /// </summary>
    public void Remove()
    {
        GameManager.instance.uiManager.uiWorld.beasts.Remove(this);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// In single-player, pressing shows the name card. In competitive play the press counts only
    /// while the card area is waiting for a beast and the tap glow has finished growing in.
    /// </summary>
    public void OnPointerDown()
    {
        if (!GameManager.instance.competitive)
        {
            this.ShowName();
        }
        else
        {
            if (GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.IsWaitingForBeastSelection() &&
                _tappable)
            {
                GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OnBeastClicked(this);
            }
        }
    }

    public void OnPointerUp()
    {
        // HideName returns at once if no name card is showing, so a release without a matching
        // press does nothing.
        this.HideName();
    }

    /// <summary>
    /// Restores any portal that Hide switched off, then reactivates and restarts the contextual
    /// idle.
    /// </summary>
    public void Show()
    {
        if (_tempPortal != null)
        {
            _tempPortal.Show();
            _tempPortal = null;
        }

        this.gameObject.SetActive(true);

        PlayContextualIdle();
    }

    public void Hide()
    {
        // Looks the portal up before the object is deactivated; GetComponentInParent skips
        // inactive objects.
        var portal = this.GetPortal();
        if (portal != null)
        {
            // Remembered so that the next Show can switch this same portal back on; Show then
            // clears the reference.
            _tempPortal = portal;
            _tempPortal.Hide();
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides every visual layer but leaves the star, smoke and lava particle systems running, so
    /// effects already in flight can finish. Scan-select particles are stopped. _hidden keeps later
    /// badge updates from showing the score until Resurrect.
    /// </summary>
    public void HideExceptParticles()
    {
        _hidden = true;

        godRay.gameObject.SetActive(false);
        godRayParticles.gameObject.SetActive(false);

        blueGlow.SetActive(false);
        ring.gameObject.SetActive(false);

        imageStack.gameObject.SetActive(false);
        HideAnnotations();

        immuneCocoon.Hide();

        shadow.gameObject.SetActive(false);

        StopAllScanSelectParticles();

        foreach (GameObject b in allBones)
        {
            b.SetActive(false);
        }
    }

    /// <summary>
    /// Recomputes the badge rather than just showing it, so scoreGO only reappears if SetScoreBg
    /// allows it. Markers are shown only if they already exist; none are created here.
    /// </summary>
    public void ShowAnnotations()
    {
        this.UpdateScoreBg();

        theHexCountdown.ShowIfEnabled();

        if (_albericksFuryMarker != null)
        {
            _albericksFuryMarker.Show();
        }

        if (_omnibeastMarker != null)
        {
            _omnibeastMarker.Show();
        }

        if (_cursedMarker != null)
        {
            _cursedMarker.Show();
        }
    }

    public void HideAnnotations()
    {
        // The endangered badge is a separate object from scoreGO, so both must be switched off.
        scoreGO.SetActive(false);
        endangeredBg.SetActive(false);

        theHexCountdown.Hide();

        if (_albericksFuryMarker != null)
        {
            _albericksFuryMarker.Hide();
        }

        if (_omnibeastMarker != null)
        {
            _omnibeastMarker.Hide();
        }

        if (_cursedMarker != null)
        {
            _cursedMarker.Hide();
        }
    }

    public RectTransform GetCollisionRect()
    {
        return _collisionRect;
    }

    #region Animations

    /// <summary>
    /// Fades the god ray in over 0.2 s; Update copies the tween's value into the ray's alpha each
    /// frame. The ring switches to its active graphic, and the image grows to 1.3 while keeping its
    /// mirroring.
    /// </summary>
    public void HighlightAsCascadeSource()
    {
        godRay.gameObject.SetActive(true);
        godRayParticles.gameObject.SetActive(true);

        godRay.SetAlpha(0f);
        this.godRayTween.Start(0.2f, 0f, 1f);

        ring.gameObject.SetActive(true);
        ring.vectorGraphics = ringActive;

        ChangeImageStackScale(1.3f);

        imageStack.PlayAnimationThenIdle("intro");
    }

    /// <summary>
    /// Fades the ray out over 0.2 s and switches the ray and its particles off through a one-shot
    /// handler when the tween ends. The ring stays active but returns to the normal graphic.
    /// </summary>
    public void ClearHighlightAsCascadeSource()
    {
        this.godRayTween.Start(0.2f, 1f, 0f);
        this.godRayTween.onTweenEndOnce += delegate
        {
            this.godRay.gameObject.SetActive(false);
            this.godRayParticles.gameObject.SetActive(false);
        };
        ring.vectorGraphics = ringNormal;

        ChangeImageStackScale(1f);
    }

    public void EmitCascadeShockwave()
    {
        shockwave.gameObject.SetActive(true);
        // Restarts the "animation" state from time 0 on every layer, so back-to-back calls replay
        // the shockwave from the start.
        shockwave.Play("animation", -1, 0f);
    }

    /// <summary>
    /// Tints the alternate-colour star renderers, then plays every entering star system. Variety
    /// takes precedence: Anti gets dark red and Cursed gets dark green whatever the element. Normal
    /// uses the UI manager's colour for the element, or the neutral colour when element is null.
    /// For example, Normal with Fire sets fireColor. An element outside the four listed leaves each
    /// material's previous colour in place.
    /// </summary>
    public void PlayStarsEnterParticles(BeastModel.ElementEffect? element = null, Star.Variety variety = Star.Variety.Normal)
    {
        foreach (var renderer in starsEnteringParticlesAltColourRenderers)
        {
            Material mat = renderer.material;

            if (variety == Star.Variety.Normal)
            {
                if (element == null)
                {
                    mat.SetColor("_EmisColor", GameManager.instance.uiManager.neutralColor);
                }
                else if (element.Value == BeastModel.ElementEffect.Fire)
                {
                    mat.SetColor("_EmisColor", GameManager.instance.uiManager.fireColor);
                }
                else if (element.Value == BeastModel.ElementEffect.Air)
                {
                    mat.SetColor("_EmisColor", GameManager.instance.uiManager.airColor);
                }
                else if (element.Value == BeastModel.ElementEffect.Land)
                {
                    mat.SetColor("_EmisColor", GameManager.instance.uiManager.landColor);
                }
                else if (element.Value == BeastModel.ElementEffect.Sea)
                {
                    mat.SetColor("_EmisColor", GameManager.instance.uiManager.seaColor);
                }
            }
            else if (variety == Star.Variety.Anti)
            {
                mat.SetColor("_EmisColor", new Color(.6f, .0f, .0f, 1f));
            }
            else if (variety == Star.Variety.Cursed)
            {
                mat.SetColor("_EmisColor", new Color(.0f, .6f, .0f, 1f));
            }

        }

        foreach (ParticleSystem ps in starsEnteringParticless)
        {
            ps.Play();
        }
    }

    /// <summary>
    /// Update starts or stops this group every frame depending on whether the scan-select sprite
    /// points at this beast, so direct calls only hold until the next frame.
    /// </summary>
    public void PlayScanSelectParticles()
    {
        foreach (ParticleSystem ps in scanSelectParticles)
        {
            ps.Play();
        }
    }

    public void StopScanSelectParticles()
    {
        foreach (ParticleSystem ps in scanSelectParticles)
        {
            ps.Stop();
        }
    }

    /// <summary>
    /// The burst group is not touched by Update; it runs until stopped here or by
    /// StopAllScanSelectParticles.
    /// </summary>
    public void PlayScanSelectParticlesBurst()
    {
        foreach (ParticleSystem ps in scanSelectParticlesBurst)
        {
            ps.Play();
        }
    }

    public void StopScanSelectParticlesBurst()
    {
        foreach (ParticleSystem ps in scanSelectParticlesBurst)
        {
            ps.Stop();
        }
    }

    /// <summary>
    /// Like the plain group, Update overrides this every frame based on the sprite's selecting
    /// flag.
    /// </summary>
    public void PlayScanSelectParticlesSelected()
    {
        foreach (ParticleSystem ps in scanSelectParticlesSelected)
        {
            ps.Play();
        }
    }

    public void StopScanSelectParticlesSelected()
    {
        foreach (ParticleSystem ps in scanSelectParticlesSelected)
        {
            ps.Stop();
        }
    }

    public void StopAllScanSelectParticles()
    {
        this.StopScanSelectParticles();
        this.StopScanSelectParticlesBurst();
        this.StopScanSelectParticlesSelected();
    }

    /// <summary>
    /// Activates or deactivates the GameObjects of all three groups rather than stopping playback;
    /// ShowName turns them off and HideName turns them back on.
    /// </summary>
    public void SetAllScanSelectParticlesActive(bool state)
    {
        foreach (ParticleSystem ps in scanSelectParticles)
        {
            ps.gameObject.SetActive(state);
        }

        foreach (ParticleSystem ps in scanSelectParticlesBurst)
        {
            ps.gameObject.SetActive(state);
        }

        foreach (ParticleSystem ps in scanSelectParticlesSelected)
        {
            ps.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Turns to face the mean x of the targets, with flipped meaning facing left. For example,
    /// targets at x 2 and 4 average to 3; with this beast at x 5 the stack flips to face left. An
    /// equal average faces right. A null or empty list leaves the facing unchanged.
    /// </summary>
    public void FaceBeasts(List<UIBeast> jealousyTargetUIBeasts)
    {
        if (jealousyTargetUIBeasts == null || !jealousyTargetUIBeasts.Any())
        {
            return;
        }

        var xPositions = jealousyTargetUIBeasts.Select(u => u.transform.position.x);
        var xAverage = xPositions.Average();

        if (xAverage < this.transform.position.x)
        {
            imageStack.flipped = true;
        }
        else
        {
            imageStack.flipped = false;
        }
    }

    public void HighlightForJealousyDecrease()
    {
        // Only swaps the badge graphic; the next SetScoreBg call replaces it.
        this.scoreBg.vectorGraphics = this.jealousBg;
    }

    #endregion

    #region Extinction

    /// <summary>
    /// Drives the view to extinction. SetPop(0) blanks the label, rebuilds the parts for zero and
    /// hides the badge and ring through SetScoreBg's Extinct branch. The Fury and omnibeast markers
    /// are destroyed, but the cursed marker is kept. The image is then replaced by one bones object
    /// playing its "appear" animation.
    /// </summary>
    public void MakeExtinct()
    {
        this.SetPop(0);

        theHexCountdown.Reset();

        // ResetImmuneCocoon reactivates the image stack, so it must come before the image stack is
        // switched off below, or the beast would stay visible.
        ResetImmuneCocoon();

        if (_albericksFuryMarker != null)
        {
            Destroy(_albericksFuryMarker.gameObject);
        }

        _albericksFuryMarker = null;

        if (_omnibeastMarker != null)
        {
            Destroy(_omnibeastMarker.gameObject);
        }

        _omnibeastMarker = null;

        imageStack.gameObject.SetActive(false);

        shadow.gameObject.SetActive(false);

        // Land bones are the fallback. A special-bones setting wins first; otherwise the element
        // decides, and an unlisted element keeps Land.
        GameObject extinctObject = bonesLand;


        if (beast.definition.specialBones == BeastDefinition.SpecialBones.Tentacles)
        {
            extinctObject = bonesTentacles;
        }
        else if (beast.definition.specialBones == BeastDefinition.SpecialBones.LandShellPieces)
        {
            extinctObject = bonesLandShellPieces;
        }
        else if (beast.definition.specialBones == BeastDefinition.SpecialBones.SeaShellPieces)
        {
            extinctObject = bonesSeaShellPieces;
        }
        else if (beast.definition.specialBones == BeastDefinition.SpecialBones.AirShellPieces)
        {
            extinctObject = bonesAirShellPieces;
        }
        else if (beast.definition.specialBones == BeastDefinition.SpecialBones.LandGhostPieces)
        {
            extinctObject = bonesLandGhostPieces;
        }
        else if (beast.definition.specialBones == BeastDefinition.SpecialBones.SeaGhostPieces)
        {
            extinctObject = bonesSeaGhostPieces;
        }
        else
        {
            switch (beast.definition.element)
            {
                case BeastModel.Element.Air:
                {
                    extinctObject = bonesAir;
                }
                    break;
                case BeastModel.Element.Land:
                {
                    extinctObject = bonesLand;
                }
                    break;
                case BeastModel.Element.Sea:
                {
                    extinctObject = bonesSea;
                }
                    break;
                default:
                    break;
            }
        }
        extinctObject.SetActive(true);
        extinctObject.GetComponent<Animator>().Play("appear");
    }
    
    /// <summary>
    /// Reverses the visual part of MakeExtinct: the image returns, _hidden is cleared, Land beasts
    /// regain their shadow, and all bones are hidden. The label and badge are left for a later
    /// SetPop.
    /// </summary>
    public void Resurrect(int pop)
    {
        imageStack.gameObject.SetActive(true);
        _hidden = false;

        if (beast.element == BeastModel.Element.Land)
        {
            shadow.gameObject.SetActive(true);
        }
    
        foreach (GameObject b in allBones)
        {
            b.SetActive(false);
        }
    }

    #endregion
    
    #region Set Stats

    /// <summary>
    /// Sets displayPop and the label. Zero shows an empty label instead of "0". Unless dontSetStack
    /// is set, it replays the idle and rebuilds the parts for the new count, then recomputes the
    /// badge. For example, SetPop(1) outside competitive play sets displayPop to 1, plays the
    /// endangered idle and makes SetScoreBg show the endangered badge.
    /// </summary>
    public void SetPop(int pop, bool ignoreEndangered = false, bool ignoreBecomeElemental = false, bool dontSetStack = false)
    {
        Logging.LogInfo("SetPop");

        displayPop = pop;

        text.text = pop.ToString();

        if (pop == 0)
        {
            Logging.LogInfo("setting pop to 0");
            text.text = string.Empty;
        }

        if (! dontSetStack)
        {

            // ignoreEndangered forces the plain idle even at a population of 1, matching the badge
            // logic that ignores endangerment.
            if (ignoreEndangered)
            {
                this.PlayDefaultIdle();
            }
            else
            {
                this.PlayContextualIdle();
            }
            // Parts are rebuilt after displayPop is written, so the layered image matches the new
            // count.
            imageStack.SetParts(this.beast.definition, pop);
            imageStack.SyncTime();
        }

        SetScoreBg(ignoreEndangered, ignoreBecomeElemental);
    }

    /// <summary>
    /// Rebuilds the image from another definition at the current displayPop without changing beast.
    /// PlayContextualIdle still checks the bound beast's own definition for the MobyBrick case.
    /// </summary>
    public void SetDefinitionForOmnibeast(BeastDefinition beastDefinition)
    {
        imageStack.SetParts(beastDefinition, this.displayPop, true, null, false, null, null);
        this.PlayContextualIdle();
    }

    #endregion

    #region Markers

    public bool HasAlbericksFuryMarker()
    {
        return _albericksFuryMarker != null;
    }

    public bool HasOmnibeastMarker()
    {
        return _omnibeastMarker != null;
    }

    public bool HasCursedMarker()
    {
        return _cursedMarker != null;
    }

    /// <summary>
    /// Created lazily as a child and never mirrored, unlike the omnibeast and cursed markers. Its
    /// finish event destroys it and clears the field, so the next call creates a fresh one.
    /// </summary>
    public UIAlbericksFuryMarker GetAlbericksFuryMarker()
    {
        if (_albericksFuryMarker == null)
        {
            _albericksFuryMarker = Instantiate(_albericksFuryMarkerPrefab, this.transform, false);
            _albericksFuryMarker.onMarkerFinished += OnAlbericksFuryMarkerFinished;
        }

        return _albericksFuryMarker;
    }

    /// <summary>
    /// Mirrors the new marker by negating its x scale when the stack is flipped. This happens only
    /// at creation; a later FaceBeasts does not re-mirror an existing marker.
    /// </summary>
    public UIOmnibeastMarker GetOmnibeastMarker()
    {
        if (_omnibeastMarker == null)
        {
            _omnibeastMarker = Instantiate(_omnibeastMarkerPrefab, this.transform, false);

            if (this.imageStack.flipped)
            {
                var localScale = _omnibeastMarker.transform.localScale;

                _omnibeastMarker.transform.localScale = localScale.WithX(
                    -localScale.x
                );
            }
        }

        return _omnibeastMarker;
    }

    /// <summary>
    /// Safe to call repeatedly; with no marker it returns without doing anything.
    /// </summary>
    public void RemoveOmnibeastMarker()
    {
        if (_omnibeastMarker == null)
        {
            return;
        }

        Destroy(_omnibeastMarker.gameObject);
        _omnibeastMarker = null;
    }

    public UICursedMarker GetCursedMarker()
    {
        if (_cursedMarker == null)
        {
            _cursedMarker = Instantiate(_cursedMarkerPrefab, this.transform, false);

            if (this.imageStack.flipped)
            {
                var localScale = this._cursedMarker.transform.localScale;

                _cursedMarker.transform.localScale = localScale.WithX(
                    -localScale.x
                );
            }
        }

        return _cursedMarker;
    }

    public void RemoveCursedMarker()
    {
        if (_cursedMarker == null)
        {
            return;
        }

        Destroy(_cursedMarker.gameObject);
        _cursedMarker = null;
    }

    #endregion

    public void PlayAnimation(string stateName)
    {
        imageStack.PlayAnimation(stateName);
    }

    public void PlayAnimationThenIdle(string stateName)
    {
        imageStack.PlayAnimationThenIdle(stateName);
    }

    /// <summary>
    /// Shows the glow in its selected form, with particles and pulsing on, and hides the selectable
    /// variant and ring. SetTappable returns early for as long as the glow stays active.
    /// </summary>
    public void SetPicked()
    {
        tappableGlow.SetActive(true);
        this.tappleGlowParticleSystem.gameObject.SetActive(true);
        this.tappableGlowPulseScale.enabled = true;

        selectableTappableGlow.SetActive(false);
        selectedTappableGlow.SetActive(true);

        selectableRing.SetActive(false);
    }

    /// <summary>
    /// The glow already being active means the beast is tappable, picked, or growing in, so nothing
    /// restarts. Otherwise tapping is disabled until the grow-in coroutine finishes.
    /// </summary>
    public void SetTappable()
    {
        if (this.tappableGlow.activeSelf)
        {
            return;
        }

        this._tapMarkerScaleTween.Cancel(false);
        this._tappable = false;

        if (_tappableCoroutine == null)
        {
            this._tappableCoroutine = StartCoroutine(SetTappableRoutine());
        }
    }

    /// <summary>
    /// Stops any pending grow-in and hides the glow; the selectable and selected sub-glows keep
    /// whatever state they had.
    /// </summary>
    public void ClearPickedAndTappable()
    {
        this._tappable = false;

        if (this._tappableCoroutine != null)
        {
            StopCoroutine(_tappableCoroutine);
            this._tappableCoroutine = null;
        }

        this._tapMarkerScaleTween.Cancel(false);
        this.tappableGlow.SetActive(false);
        this.tappleGlowParticleSystem.gameObject.SetActive(false);
        this.tappableGlowPulseScale.enabled = false;
    }

    /// <summary>
    /// Always ignores endangerment. With the default, it also ignores becoming elemental, so an
    /// Elemental badge is kept but a non-elemental beast will not newly switch to it.
    /// </summary>
    public void SetFabStatus(bool ignoreFabStatus = true)
    {
        this.SetScoreBg(true, ignoreFabStatus);
    }

    /// <summary>
    /// Recomputes the badge with both ignore flags off, so it reflects displayPop fully.
    /// </summary>
    public void UpdateScoreBg()
    {
        this.SetScoreBg(false, false);
    }


    public void FlashScoreBg(float duration)
    {
    }

    /// <summary>
    /// Opens the name card while the finger is down. The flag is set even when the state check
    /// fails, so HideName still runs its teardown on release. The text branch order is: extinct,
    /// then population 1, then fabulous, then ghost, then the default. It reads beast.pop rather
    /// than displayPop. Afterwards the camera cuts to this beast, the scan-select sprite and
    /// particles are hidden, and a state-change hook closes the card.
    /// </summary>
    public void ShowName()
    {
        _showingName = true;

        Logging.LogInfo ("ShowName ", beast.definition.uid);
        if (GameManager.instance.state == GameManager.State.GameBeforePiece &&
            !GameManager.instance.uiManager.tutorialOverlay.visible)
        {
            if (beast.extinct)
            {
                // Random.Range with int bounds excludes the upper bound, so the localisation key
                // ends in 1 to 9.
                this.ShowZoomedUI (this.touchedLayoutPrefab, beast.name, Localizer.Value ("game.zoom.itsadead" + Random.Range (1, 10)));
                this._layout.GetComponentInChildren<PlayAnim> ().a.Play ("sad");
            }
            else if (beast.pop == 1)
            {
                this.ShowZoomedUI (this.touchedLayoutPrefab, beast.name, Localizer.Value ("game.zoom.itsanendangered" + Random.Range (1, 10)));
                this._layout.GetComponentInChildren<PlayAnim> ().a.Play ("anxious");
            }
            else if (beast.isFabulous)
            {
                this.ShowZoomedUI (this.touchedLayoutPrefab, beast.name, Localizer.Value ("game.zoom.itsanelemental" + Random.Range (1, 10)));
                this.imageStack.PlayAnimationThenIdle ("intro");
                    
                GameManager.instance.sfxManager.PlaySoundForBeast (this.beast);
            }
            else if (beast.definition.isAGhost)
            {
                this.ShowZoomedUI(this.touchedLayoutPrefab, beast.name, Localizer.Value("game.zoom.ghostcrab"));
            }
            else
            {
                this.ShowZoomedUI(this.touchedLayoutPrefab, beast.name, Localizer.Value("game.zoom.itsa" + Random.Range(1, 10)));

                // About one touch in twenty on an ordinary beast also plays its intro animation
                // and sound.
                if (Random.value < .05)
                {
                    this.imageStack.PlayAnimationThenIdle("intro");

                    GameManager.instance.sfxManager.PlaySoundForBeast(this.beast);
                }
            }

            GameManager.instance.uiManager.worldCamera.CutToBeast (this, true);
            
            MusicManager.instance.TouchingBeast (beast);
            
            GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = true;
            SetAllScanSelectParticlesActive(false);

            // Any game state change closes the card; HideName removes this hook.
            GameManager.instance.onSetState += this.SetStateHideName;
        }
    }

    /// <summary>
    /// Undoes ShowName in reverse: it unhooks state changes, destroys the card, unhides the other
    /// beasts that HideAllBut hid, restores the scan-select sprite and particles, cuts the camera
    /// back and releases the music.
    /// </summary>
    public void HideName()
    {
        if (!this._showingName)
        {
            return;
        }
        this._showingName = false;

        GameManager.instance.onSetState -= this.SetStateHideName;

        this.HideZoomedUI();

        GameManager.instance.uiManager.uiWorld.ShowAll();

        GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;
        SetAllScanSelectParticlesActive(true);

        GameManager.instance.uiManager.worldCamera.CutToMainScreen();

        MusicManager.instance.ReleasedBeast(beast);
    }

    public void ShowExtinctZoomedUI(string bigText, string smallText)
    {
        ShowZoomedUI(extinctLayoutPrefab, bigText, smallText);
    }

    public void ShowEndangeredZoomedUI(string bigText, string smallText )
    {
        ShowZoomedUI(endangeredLayoutPrefab, bigText, smallText);
    }

    public void ShowNewBeastZoomedUI(string bigText, string smallText )
    {
        ShowZoomedUI(newBeastLayoutPrefab, bigText, smallText);
    }

    public void ShowNewCrossedMigratedBeastZoomedUI(string bigText, string smallText )
    {
        ShowZoomedUI(newCrossedMigratedBeastLayoutPrefab, bigText, smallText);
    }

    /// <summary>
    /// At most one zoomed card exists; any previous one is destroyed. It also hides this beast's
    /// score, the global score display and every other beast.
    /// </summary>
    private void ShowZoomedUI(GameObject prefab, string bigText, string smallText )
    {
        this.scoreGO.SetActive(false);
        GameManager.instance.uiManager.uiWorld.scoreDisplay.Hide();
        GameManager.instance.uiManager.uiWorld.HideAllBut(this);

        if (_layout != null)
        {
            Destroy(_layout.gameObject);
        }

        var ui = Instantiate(prefab);

        // SetParent keeps world position by default, so the local position and scale are written
        // explicitly afterwards. The prefab's x offset is mirrored when the beast faces left; for
        // example, a prefab at x 120 is placed at -120.
        ui.transform.SetParent(this.transform);
        ui.transform.localPosition = new Vector3(
            this.imageStack.flipped ? -prefab.transform.localPosition.x : prefab.transform.localPosition.x,
            prefab.transform.localPosition.y,
            prefab.transform.localPosition.z);
        ui.transform.localScale = prefab.transform.localScale;

        if (this.beast.definition.isTall)
        {
            // Tall beasts shift the card by a world-space offset from the world camera.
            ui.transform.position = ui.transform.position + GameManager.instance.uiManager.worldCamera.tallBeastOffset;
        }

        // The prefab must carry a UIZoomedLayout. The sandwich takes the small line first and the
        // big line second.
        _layout = ui.GetComponent<UIZoomedLayout>();
        _layout.textSandwich.SetText(smallText, bigText);
    }

    /// <summary>
    /// The global score display only returns outside competitive play. With _layout cleared,
    /// UpdateScoreBg can switch scoreGO back on unless _hidden is set.
    /// </summary>
    public void HideZoomedUI()
    {
        if (!GameManager.instance.competitive)
        {
            GameManager.instance.uiManager.uiWorld.scoreDisplay.Show();
        }

        if (_layout != null)
        {
            Destroy(_layout.gameObject);
            _layout = null;
        }
        else
        {
            Logging.LogError("hiding layout, but it's null");
        }

        this.UpdateScoreBg();
    }

    #region Air Attack

    /// <summary>
    /// Also runs from the inspector's context menu. The tween ramps from 0 to 1 over duration;
    /// Update applies it as scale and emission each frame.
    /// </summary>
    [ContextMenu("Show Air Attack")]
    public void ShowAirAttack(float duration = 1f)
    {
        airAttack.gameObject.SetActive(true);
        airAttackTween.Start(duration, 0f, 1f);
    }

    public void ClearAirAttack()
    {
        // Hiding the object is enough; the next ShowAirAttack restarts the tween from 0.
        airAttack.gameObject.SetActive(false);
    }

    #endregion

    public void PuffSmoke()
    {
        smokeParticles.Play();
    }

    /// <summary>
    /// Replaces the beast image with the cocoon; ResetImmuneCocoon shows the image again.
    /// </summary>
    public void ApplyImmuneCocoon()
    {
        imageStack.gameObject.SetActive(false);

        immuneCocoon.Init(GameManager.instance.uiManager);
        immuneCocoon.Show();
    }

    public void ResetImmuneCocoon()
    {
        imageStack.gameObject.SetActive(true);
        immuneCocoon.Reset();
    }

    public UIBeastPortal GetPortal()
    {
        // GetComponentInParent also checks this object itself before walking up the ancestors.
        return this.GetComponentInParent<UIBeastPortal>();
    }

    public UIBeastSlot GetSlot()
    {
        return this.GetComponentInParent<UIBeastSlot>();
    }

    /// <summary>
    /// Passing true shows the endangered badge, font and idle regardless of displayPop or
    /// competitive mode. Passing false does not simply undo that: it recomputes everything from
    /// displayPop.
    /// </summary>
    public void SetVisualEndangerment(bool endangered)
    {
        if (endangered)
        {
            this.scoreBg.gameObject.SetActive(false);
            this.endangeredBg.SetActive(true);
            this.scoreBgState = ScoreBgState.Endangered;

            this.text.font = this.favoredFont;
            
            imageStack.PlayAnimation("endangeredidle");
        }
        else
        {
            UpdateScoreBg();
            PlayContextualIdle();
        }
    }

    /// <summary>
    /// Fades one star per population point lost and plays the lava-hit effect. displayPop is not
    /// changed here.
    /// </summary>
    public void DecrementFromMobyBrick(int pop)
    {
        for (int i = 0; i < pop; i++)
        {
            GameManager.instance.uiManager.FadeOutStar(this, true);
        }

        foreach (ParticleSystem ps in lavaballHitParticles)
        {
            ps.Play();
        }
    }

    /// <summary>
    /// Bones of an extinct beast get a random start time between 0 and 10 s each time the object is
    /// enabled, so bones enabled together do not animate in step.
    /// </summary>
    void OnEnable()
    {
        if ((beast != null) && (beast.extinct))
        {
            foreach (GameObject b in allBones)
            {
                b.GetComponent<Animator>().SetTime(Random.Range(0f, 10f));
            }
        }
    }

    /// <summary>
    /// Polled every frame. The scan-select particles follow the shared sprite. The plain group also
    /// requires the GameBeforePiece state; the selected group does not.
    /// </summary>
    void Update()
    {
        if (GameManager.instance.state == GameManager.State.GameBeforePiece &&
            !GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden && 
            GameManager.instance.uiManager.uiWorld.scanSelectSprite.beast == beast)
        {
            PlayScanSelectParticles();
        }
        else
        {
            StopScanSelectParticles();
        }

        if (!GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden && 
            GameManager.instance.uiManager.uiWorld.scanSelectSprite.selecting &&
            GameManager.instance.uiManager.uiWorld.scanSelectSprite.beast == beast)
        {
            PlayScanSelectParticlesSelected();
        }
        else
        {
            StopScanSelectParticlesSelected();
        }

        // Tweens here are ticked manually, so nothing fades unless this Update runs.
        if (this.godRayTween.running)
        {
            this.godRay.SetAlpha(this.godRayTween.Update());
        }

        if (this.flashTimer.running)
        {
            this.flashTimer.Update();
        }

        // On device, the card closes as soon as no finger is down, which covers releases the
        // pointer-up event misses. The editor and Fire TV are excluded, so there the card closes
        // only through OnPointerUp or a state change.
        if (_showingName) 
        {
            if (Input.touchCount == 0 && !Application.isEditor && !AmazonFireTV.Platform.AmazonFireTV)
            {
                this.HideName();
            }
        }

        if (airAttackTween.running)
        {
            // Emission follows the scale; at scale 0.5 the constant rate is 100.
            var scale = airAttackTween.Update();

            airAttack.SetScale(scale);
            airAttackParticles.SetConstantEmissionRate(scale * 200f);

            // Checked after Update, because the tween can finish during this frame's step.
            if (!airAttackTween.running)
            {
                ClearAirAttack();
            }
        }
    }

    /// <summary>
    /// Removing a handler that was never added is a no-op in C#, so this also runs cleanly for
    /// beasts initialised without attachEvents.
    /// </summary>
    void OnDestroy()
    {
        if (beast != null)
        {
            beast.onExtinction -= this.OnExtinction;
            beast.onIncreaseDueToElement -= this.OnIncreaseDueToElement;
            beast.onDecreaseDueToElement -= this.OnDecreaseDueToElement;
            beast.onBecomeFab -= this.OnBecomeFab;
            beast.onDamageFromFireball -= this.DecrementFromFireball;
        }
    }

    /// <summary>
    /// Waits one second as scaled by the UI manager's T, then shows the glow in its selectable form
    /// at zero size. It grows over 0.3 s to the glow's original z scale, used for both x and y.
    /// Tapping is enabled only at the end.
    /// </summary>
    private IEnumerator SetTappableRoutine()
    {
        yield return new WaitForSeconds(GameManager.instance.uiManager.T(1f));

        Vector3 initialScale = this.tappableGlow.transform.localScale;
        this.tappableGlow.transform.SetXYScale(0f);

        this.tappableGlow.SetActive(true);
        this.tappleGlowParticleSystem.gameObject.SetActive(false);
        this.tappableGlowPulseScale.enabled = true;

        this.selectableTappableGlow.SetActive(true);
        this.selectedTappableGlow.SetActive(false);

        this.selectableRing.SetActive(true);


        this._tapMarkerScaleTween.Start(0.3f, 0f, 1f);

        while (_tapMarkerScaleTween.running)
        {
            this.tappableGlow.transform.SetXYScale(
                Mathf.Lerp(0f, initialScale.z, _tapMarkerScaleTween.Update())
            );

            yield return null;
        }

        // Snaps to the exact final size, since the last tween sample may fall short of it.
        this.tappableGlow.transform.SetXYScale(initialScale.z);

        this._tappable = true;
        this._tappableCoroutine = null;
    }

    /// <summary>
    /// Elemental needs at least 20. With the ignore flag set, it only keeps a state that is already
    /// Elemental. For example, displayPop 25 in the Normal state with ignore set gives false; in
    /// the Elemental state it gives true.
    /// </summary>
    private bool ShouldShowAsElemental(bool ignoreBecomeElemental)
    {
        return this.displayPop >= 20 && !(this.scoreBgState != ScoreBgState.Elemental && ignoreBecomeElemental);
    }

    /// <summary>
    /// Competitive play never shows endangerment. Otherwise it needs displayPop exactly 1, and the
    /// ignore flag works as in the elemental check.
    /// </summary>
    private bool ShouldShowAsEndangered(bool ignoreEndangered)
    {
        if (GameManager.instance.competitive)
        {
            return false;
        }

        return this.displayPop == 1 && !(this.scoreBgState != ScoreBgState.Endangered && ignoreEndangered);
    }

    private bool ShouldShowAsMostFab()
    {
        if (GameManager.instance.competitive)
        {
            return false;
        }

        // Ties count, so pops of 3, 7 and 7 make both sevens most fab. Enumerable.Max throws
        // InvalidOperationException if uiWorld.beasts is empty.
        int maxPop = GameManager.instance.uiManager.uiWorld.beasts.Max(uiB => uiB.displayPop);
        return maxPop == this.displayPop;
    }

    private void ChangeImageStackScale(float val)
    {
        // Keeps the sign of the x scale so that resizing does not undo the mirroring.
        if (this.imageStack.flipped)
        {
            this.imageStack.transform.localScale = new Vector3(-val, val, 1f);
        }
        else
        {
            this.imageStack.transform.localScale = new Vector3(val, val, 1f);
        }
    }

    #region Events

    private void OnBecomeFab()
    {
        // Queues the become-fab display with a clone of the beast and the model's evolution bonus
        // rather than acting immediately.
        GameManager.instance.uiManager.AddShowableEvent(new BecomeFabShowableEvent(this, this.beast.Clone(), GameManager.instance.beastModel.evolutionBonus));
    }

    private void OnExtinction(Beast.ExtinctReason reason, Beast beastClonePriorToExtinction)
    {
        // Fireball extinctions change the view at once; other reasons rely on the queued
        // BeastExtinct event.
        if (reason == Beast.ExtinctReason.Fireball)
        {
            this.MakeExtinct();
        }

        GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent()
        {
            type = LegacyShowableEvent.Type.BeastExtinct,
            uiBeast = this,
            beast = beastClonePriorToExtinction
        });
    }

    /// <summary>
    /// Region falls back to Air when no competitive player is given. The increase is passed as both
    /// amount arguments, and the UI beast is looked up from the event's beast rather than this
    /// object.
    /// </summary>
    private void OnIncreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int increase, BeastModel.ElementEffect element, int position, Beast beast, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue)
    {
        GameManager.instance.uiManager.uiWorld.AddElementIncreaseForShowableEvent(new ElementIncrease(
            maybeCompetitivePlayer != null ? maybeCompetitivePlayer.region : BeastModel.Element.Air,
            beast.Clone(),
            GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast),
            element,
            increase,
            increase,
            position,
            overriddenElement,
            overriddenElementEffectValue
            ));
    }

    /// <summary>
    /// Both amounts are negated for the shared element-change event. For example, an uncapped 5
    /// with a capped 3 becomes -5 and -3.
    /// </summary>
    private void OnDecreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int uncappedDecrease, int cappedDecrease, BeastModel.ElementEffect element, int position, Beast beast, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue)
    {
        GameManager.instance.uiManager.uiWorld.AddElementIncreaseForShowableEvent(new ElementIncrease(
            maybeCompetitivePlayer != null ? maybeCompetitivePlayer.region : BeastModel.Element.Air,
            beast.Clone(),
            GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast),
            element,
            -uncappedDecrease,
            -cappedDecrease,
            position,
            overriddenElement,
            overriddenElementEffectValue
            ));
    }

    /// <summary>
    /// Subscribed in GetAlbericksFuryMarker; clearing the field lets the next
    /// GetAlbericksFuryMarker create a new marker.
    /// </summary>
    private void OnAlbericksFuryMarkerFinished()
    {
        Destroy(_albericksFuryMarker.gameObject);
        _albericksFuryMarker = null;
    }

    /// <summary>
    /// Subtracts the argument from displayPop and uses the difference both as the number of stars
    /// to fade and as the negative score change. For example, displayPop 6 with pop 2 fades four
    /// stars and passes -4. If pop is at least displayPop, no star fades.
    /// </summary>
    private void DecrementFromFireball(int pop)
    {
        int newPop = this.displayPop - pop;
        for (int i = 0; i < newPop; i++)
        {
            GameManager.instance.uiManager.FadeOutStar(this, true);
        }

        foreach (ParticleSystem ps in lavaballHitParticles)
        {
            ps.Play();
        }

        GameManager.instance.uiManager.UpdateScoreDisplayAndBeast(
            -newPop,
            beast.element,
            this,
            false,
            false,
            false
        );
    }

    #endregion

    private void PlayDefaultIdle()
    {
        // Land beasts migrated from MobyBrick use their own flounder idle; every other beast uses
        // "idle".
        if (beast.definition.fromMigrate != null && beast.definition.fromMigrate.piece == PieceManager.Piece.MobyBrick && beast.element == BeastModel.Element.Land)
        {
            imageStack.PlayAnimation("flounder_idle");
        }
        else
        {
            imageStack.PlayAnimation("idle");
        }
    }

    private void PlayContextualIdle()
    {
        // A population of 1 plays the anxious idle (the frantic flounder for the MobyBrick land
        // case); any other value falls back to the default idle.
        if (displayPop == 1)
        {
            if (beast.definition.fromMigrate != null && beast.definition.fromMigrate.piece == PieceManager.Piece.MobyBrick && beast.element == BeastModel.Element.Land)
            {
                this.imageStack.PlayAnimation("flounder_frantic");
            }
            else
            {
                this.imageStack.PlayAnimation("endangeredidle");
            }
        }
        else
        {
            PlayDefaultIdle();
        }
    }

    /// <summary>
    /// Picks the badge state in priority order: zero is Extinct, then Endangered, then Elemental,
    /// then most fab, then Normal. The endangered branch still checks most fab to decide the ring
    /// and glow. Outside competitive play, displayPop 1, when it is the highest of all beasts,
    /// shows the endangered badge with the blue glow and ring. An element outside Air, Land and Sea
    /// keeps the previous badge graphic.
    /// </summary>
    private void SetScoreBg(bool ignoreEndangered, bool ignoreBecomeElemental)
    {
        if (this.displayPop == 0)
        {
            scoreGO.SetActive(false);
            endangeredBg.SetActive(false);
            ring.gameObject.SetActive(false);
            scoreBgState = ScoreBgState.Extinct;
        }
        else if (this.ShouldShowAsEndangered (ignoreEndangered))
        {
            // scoreGO stays off while hidden or while a zoomed card is open, but the badge
            // contents and state are still updated for when it returns.
            if (!_hidden && _layout == null)
            {
                scoreGO.SetActive(true);
            }
            scoreBg.gameObject.SetActive(false);
            this.endangeredBg.SetActive(true);
            scoreBgState = ScoreBgState.Endangered;

            if (this.ShouldShowAsMostFab())
            {
                this.blueGlow.SetActive(true);
                ring.gameObject.SetActive(true);
                ring.vectorGraphics = ringNormal;
            }
            else
            {
                blueGlow.SetActive(false);
                this.ring.gameObject.gameObject.SetActive(false);
            }

            this.text.font = this.favoredFont;
        }
        else
        {
            if (!_hidden && _layout == null)
            {
                scoreGO.SetActive(true);
            }
            scoreBg.gameObject.SetActive(true);
            this.endangeredBg.SetActive(false);

            if (this.ShouldShowAsElemental(ignoreBecomeElemental))
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = elemAirBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = elemLandBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = elemSeaBg;
                    }
                        break;
                    default:
                        break;
                }

                ring.gameObject.SetActive(true);
                ring.vectorGraphics = ringNormal;


                this.text.font = this.favoredFont;
                this.scoreBgState = ScoreBgState.Elemental;

                this.blueGlow.SetActive(true);
            }
            else if (this.ShouldShowAsMostFab())
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = this.mostFabAirBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = this.mostFabLandBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = this.mostFabSeaBg;
                    }
                        break;
                    default:
                        break;
                }

                this.ring.gameObject.SetActive(true);
                ring.vectorGraphics = ringNormal;

                this.text.font = this.favoredFont;
                this.scoreBgState = ScoreBgState.IsMostFab;

                this.blueGlow.SetActive(true);
            }
            else
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = airBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = landBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = seaBg;
                    }
                        break;
                    default:
                        break;
                }

                this.ring.gameObject.SetActive(false);

                this.text.font = this.unfavoredFont;
                this.scoreBgState = ScoreBgState.Normal;

                this.blueGlow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Restores the non-flash graphic for the current state. Endangered and Extinct leave the badge
    /// as it is, and any other state value throws.
    /// </summary>
    private void UnflashScoreBg()
    {
        switch (this.scoreBgState)
        {
            case ScoreBgState.Endangered:
            {

            }
                break;
            case ScoreBgState.Elemental:
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = elemAirBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = elemLandBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = elemSeaBg;
                    }
                        break;
                    default:
                        break;
                }
            }
                break;
            case ScoreBgState.IsMostFab:
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = mostFabAirBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = mostFabLandBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = mostFabSeaBg;
                    }
                        break;
                    default:
                        break;
                }
            }
                break;
            case ScoreBgState.Normal:
            {
                switch (this.beast.element)
                {
                    case BeastModel.Element.Air:
                    {
                        this.scoreBg.vectorGraphics = airBg;
                    }
                        break;
                    case BeastModel.Element.Land:
                    {
                        this.scoreBg.vectorGraphics = landBg;
                    }
                        break;
                    case BeastModel.Element.Sea:
                    {
                        this.scoreBg.vectorGraphics = seaBg;
                    }
                        break;
                    default:
                        break;
                }
            }
                break;
            case ScoreBgState.Extinct:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Adapter matching onSetState's signature; the new state is ignored, and every change closes
    /// the card.
    /// </summary>
    private void SetStateHideName(GameManager.State state)
    {
        this.HideName();
    }
}
