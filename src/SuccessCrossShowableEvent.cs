/*
 * Plays a cross, where two existing beasts give stars to form a new one. It shows the
 * constellation, pans down, and sends the stars to the two source beasts in their pop shares.
 * Where a source loses its curse, those stars are redrawn. The stars then migrate to the new
 * beast, and the source pops are subtracted when the result is cursed. After a region ambience, a
 * zoomed view shows the new beast with crossed text and the bestiary badge, unless skipping.
 * Tutorial hooks may pause the sequence at two points.
 */
using System.Collections;
using System.Linq;

public class SuccessCrossShowableEvent : BaseSuccessAddBeastShowableEvent
{
    private Beast _beast;
    private UIBeast _uiBeast;
    private Beast _fromCross1;
    private Beast _fromCross2;
    private UIBeast _fromCrossUIBeast1;
    private UIBeast _fromCrossUIBeast2;
    private int _popFromBeast1;
    private int _popFromBeast2;
    private bool _cursed;

    public SuccessCrossShowableEvent(Beast beast, UIBeast uiBeast, Beast fromCross1, Beast fromCross2, UIBeast fromCrossUIBeast1, UIBeast fromCrossUIBeast2, int popFromBeast1, int popFromBeast2, bool cursed) : base(beast.definition)
    {
        _beast = beast;
        _uiBeast = uiBeast;
        _fromCross1 = fromCross1;
        _fromCross2 = fromCross2;
        _fromCrossUIBeast1 = fromCrossUIBeast1;
        _fromCrossUIBeast2 = fromCrossUIBeast2;
        _popFromBeast1 = popFromBeast1;
        _popFromBeast2 = popFromBeast2;
        _cursed = cursed;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        sfxManager.PlayDefinitionWithName("PlaceCross");

        // The pop goes in the first slot normally and the third slot when cursed: pop 5 cursed
        // gives (0, 0, 5), uncursed gives (5, 0, 0).
        uiManager.ShowConstellation(_cursed ? 0 : _beast.pop, 0, _cursed ? _beast.pop : 0);

        IEnumerator panDown =
            ShowableEventManager.PanDownFromConstellation(uiManager, save: true, exiting: false);
        while (panDown.MoveNext())
        {
            yield return panDown.Current;
        }

        // These checks log which of the source beast or its UI beast is null, with the definition
        // uid when the beast exists; they do not stop the sequence.
        if (_fromCrossUIBeast1 == null)
        {
            if (_fromCross1 == null)
            {
                Logging.LogError("fromCross1 beast null ");
            }
            else
            {
                Logging.LogError("fromCross1 uibeast null ", _fromCross1.definition.uid);
            }
        }
        if (_fromCrossUIBeast2 == null)
        {
            if (_fromCross2 == null)
            {
                Logging.LogError("fromCross2 beast null ");
            }
            else
            {
                Logging.LogError("fromCross2 uibeast null ", _fromCross2.definition.uid);
            }
        }

        uiManager.uiWorld.scanSelectSprite.GuideStarsDown(uiManager.T(2f), _fromCrossUIBeast1.transform.position);

        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Curious);
        // The stars split between the sources, _popFromBeast1 to the first and _popFromBeast2 to
        // the second, and this coroutine yields TravelToBeasts' return value directly.
        yield return uiManager.uiWorld.stars.TravelToBeasts(_fromCrossUIBeast1, _popFromBeast1, _fromCrossUIBeast2, _popFromBeast2, uiManager.T(2f));

        bool cursed1 = _fromCross1.identity.cursed;
        bool cursed2 = _fromCross2.identity.cursed;
        if (cursed1 || cursed2)
        {
            if (!_cursed)
            {
                // Redraw stars because beasts lost their curse. Clear these stars
                uiManager.uiWorld.stars.ClearStars(true);

                // Each source's stars go in the first slot if it is uncursed and the third if
                // cursed: cursed1 with a pop of 3 creates (0, 0, 3) at the first beast.
                uiManager.uiWorld.stars.CreateStars(_fromCrossUIBeast1.transform.position, cursed1 ? 0 : _popFromBeast1, 0, cursed1 ? _popFromBeast1 : 0);
                uiManager.uiWorld.stars.CreateStars(_fromCrossUIBeast2.transform.position, cursed2 ? 0 : _popFromBeast2, 0, cursed2 ? _popFromBeast2 : 0);
            }
        }

        // A returned WaitForContinue is yielded to pause until the player continues; null means no
        // pause.
        WaitForContinue pausedForTut = GameManager.instance.cooperativeTutorialManager.MaybeShowFireflyFeedbackForCross(_beast);
        if (pausedForTut != null)
        {
            yield return pausedForTut;
        }

        GameManager.instance.sfxManager.PlayDefinitionWithName("StarsVisitBeastForCross", volume: 1f);
        yield return new Delay(uiManager.T(.1f));
        if (!_skipping)
        {
            _fromCrossUIBeast1.PlayStarsEnterParticles(null, variety: Star.Variety.Normal);
        }
        if (!_skipping)
        {
            _fromCrossUIBeast2.PlayStarsEnterParticles(null, variety: Star.Variety.Normal);
        }

        uiManager.uiWorld.scanSelectSprite.DoneSelecting();

        var beastDestinations = ShowableEventManager.MakeMigrateCrossDestinations(uiManager, _beast, _uiBeast);

        // The largest destination duration makes the later delay wait for the slowest star.
        var duration = beastDestinations.Max(d => d.duration);
        uiManager.uiWorld.stars.TravelToBeastsStaggered(beastDestinations, hideOnTarget: true);

        if (_cursed)
        {
            // When the result is cursed, both source beasts lose their contributed pop over T(1)
            // through negative updates.
            uiManager.UpdateScoreDisplayAndBeastAndDecoration(-_popFromBeast1, _fromCross1.element, _fromCrossUIBeast1, uiManager.T(1f), false,false,false);
            uiManager.UpdateScoreDisplayAndBeastAndDecoration(-_popFromBeast2, _fromCross2.element, _fromCrossUIBeast2, uiManager.T(1f), false,false,false);
        }

        yield return new Delay(duration);

        sfxManager.ResetPitchOffset("DecorationGrow");
        
        uiManager.uiWorld.stars.ClearStars(true);

        // The ambience plays only when pop is not 1; an element other than Air, Land or Sea throws
        // ArgumentOutOfRangeException here.
        if (_beast.pop != 1)
        {
            switch (_beast.element)
            {
                case BeastModel.Element.Air:
                    GameManager.instance.sfxManager.PlayDefinitionWithName("ZoomSkyAmbience");
                    break;
                case BeastModel.Element.Land:
                    GameManager.instance.sfxManager.PlayDefinitionWithName("ZoomLandAmbience");
                    break;
                case BeastModel.Element.Sea:
                    GameManager.instance.sfxManager.PlayDefinitionWithName("ZoomSeaAmbience");
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        yield return new Delay(uiManager.T(0.3f));

        // Zoom to beast and display overlay, plus show 'added to bestiary' if this is the first beast of its definition
        if (!_skipping)
        {
            // Everything but the new beast is hidden for this using block; its disposal comes
            // after the camera has cut back to the main screen.
            using (uiManager.uiWorld.HideAllButForBlock(_uiBeast))
            {
                uiManager.worldCamera.CutToBeast(_uiBeast, withOffset: true);

                // A failing beast sound is logged instead of ending the zoomed view.
                try
                {
                    GameManager.instance.sfxManager.PlaySoundForBeast(_beast);
                }
                catch (System.Exception e)
                {
                    Logging.LogException(e);
                }

                // The localized text gets the two source beast names under the keys frombeast1 and
                // frombeast2.
                string haveFormedText = Localizer.Value("game.havecrossed",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"frombeast1", _fromCross1.name},
                        {"frombeast2", _fromCross2.name},
                    });
                _uiBeast.ShowNewCrossedMigratedBeastZoomedUI(_beast.name, haveFormedText);
                _uiBeast.PlayAnimationThenIdle("intro");
                MaybeShowAddedToBestiaryBadge(uiManager, sfxManager, _maybeSeenNewBeastEvent);
                yield return new Delay(uiManager.T(3f));

                uiManager.uiWorld.bestiaryStamp.SetActive(false);
                uiManager.worldCamera.CutToMainScreen();
                _uiBeast.HideZoomedUI();
            }
        }
        else
        {
            // When skipping, the badge step is replaced by this call on the same
            // _maybeSeenNewBeastEvent.
            MaybeRemoveSeenNewBeastShowableEvent(_maybeSeenNewBeastEvent);
        }

        // The second tutorial hook runs in both the skipping and the zoomed branch.
        WaitForContinue pausedForTut2 = GameManager.instance.cooperativeTutorialManager.DoneCross(_beast);
        if (pausedForTut2 != null)
        {
            yield return pausedForTut2;
        }
    }
}
