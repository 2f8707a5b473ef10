/*
 * Root of every showable event. Each subclass implements Play as a coroutine that receives the UI,
 * sound, music and dialogue managers. Shared helpers hide the scan-select sprite during card
 * effects and restore it after, play dialogue steps, set guardian reactions only in competitive
 * games, and play sounds whose volume ramps with position. CompletePlacement runs the new-beast
 * reveal with an optional bestiary stamp. _skipping, set by Skip and cleared by CancelSkip, is
 * read at points along the way, so it only changes steps that have not yet checked it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public abstract class BaseShowableEvent
{
    public const float DEFAULT_GUARDIAN_CUT_IN_DURATION = 3.0f;
    /// <summary>
    /// The field is public and read in the middle of coroutines, so a Skip during playback affects
    /// only later checks.
    /// </summary>
    public bool _skipping;

    public abstract IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration);

    public void Skip()
    {
        _skipping = true;
    }

    public void CancelSkip()
    {
        _skipping = false;
    }

    /// <summary>
    /// As iterators, these bodies run on the first MoveNext rather than at the call. They then
    /// finish without yielding, so the drain loops in Play exit immediately.
    /// </summary>
    protected IEnumerator StartCardEffectCoroutine(UIManager uiManager)
    {
        HideScanSelectSprite(uiManager);
        yield break;
    }

    protected IEnumerator EndCardEffectCoroutine(UIManager uiManager)
    {
        ShowScanSelectSprite(uiManager);
        yield break;
    }

    /// <summary>
    /// Each step shows for 4 time-scaled seconds; pictogram steps show their step type between
    /// dots instead of localized text.
    /// </summary>
    protected IEnumerator ShowDialogue(UIManager uiManager, DialogueSequence dialogueSequence)    {
        // Each step holds for a scaled 4 seconds and then hides the speech before the next step
        // starts.
        foreach (var step in dialogueSequence.steps) {
            if (step.stepType == DialogueStep.StepType.Text) {
                uiManager.ShowGuardianSpeech(step.speaker, Localizer.Value(step.maybeLocalizationKey));
                yield return new Delay(uiManager.T(4));
                uiManager.HideGuardianSpeech();
            }
            else {
                uiManager.ShowGuardianSpeech(step.speaker, "." + step.stepType.ToString() + ".");
                yield return new Delay(uiManager.T(4));
                uiManager.HideGuardianSpeech();
            }
        }
    }

    /// <summary>
    /// In a non-competitive game this does nothing.
    /// </summary>
    protected void SetGuardianReaction(UIManager uiManager, BeastModel.Element region, GuardianReaction reaction) {
        if (GameManager.instance.competitive) {
            uiManager.uiWorld.competitive.SetGuardianReaction(region, reaction);
        }
    }

    protected void PlayDecorationGrowWithVolumeRamp(SfxManager sfxManager, int index, int total)
    {
        PlaySoundEffectWithVolumeRamp(sfxManager, "DecorationGrow", index, total);
    }

    protected void PlayScoreIncreaseWithVolumeRamp(SfxManager sfxManager, int index, int total)
    {
        PlaySoundEffectWithVolumeRamp(sfxManager, "ScoreIncrease", index, total);
    }

    protected void PlayScoreDecreaseWithVolumeRamp(SfxManager sfxManager, int index, int total)
    {
        PlaySoundEffectWithVolumeRamp(sfxManager, "ScoreDecrease", index, total);
    }

    /// <summary>
    /// The volume runs from 0.5 to 1 across the sequence. For total 5, index 0 gives 0.5, index 2
    /// gives t = 2 / 4 = 0.5 and so 0.75, and index 4 gives 1. Mathf.Lerp clamps t, so indexes past
    /// total - 1 stay at 1.
    /// </summary>
    private void PlaySoundEffectWithVolumeRamp(SfxManager sfxManager, string definitionName, int index, int total)
    {
        sfxManager.PlayDefinitionWithName(definitionName, UnityEngine.Mathf.Lerp(0.5f, 1, index / (total - 1.0f)));
    }

    private void HideScanSelectSprite(UIManager uiManager)
    {
        uiManager.uiWorld.scanSelectSprite.hidden = true;
    }

    private void ShowScanSelectSprite(UIManager uiManager)
    {
        // The sprite is snapped to a beast before it is shown, so it does not appear at a stale
        // position.
        uiManager.uiWorld.scanSelectSprite.SnapToBeast();
        uiManager.uiWorld.scanSelectSprite.hidden = false;
    }

    /// <summary>
    /// Runs the reveal for a newly placed beast. It notifies music, plays an element ambience
    /// unless pop is 1, optionally pauses 0.3, and then either plays the full zoom or, when
    /// skipping, only flags the seen-new-beast event. Both paths may end by yielding a tutorial
    /// pause.
    /// </summary>
    protected IEnumerator CompletePlacement(UIManager uiManager, SfxManager sfxManager, UIBeast uiBeast, Beast beast, bool delayBeforeZoom, ShowableEventManager.ShowableEvent maybeSeenNewBeastEvent)
    {
        MusicManager.instance.OnPlacedCompleted();

        if (beast.pop != 1)
        {
            switch (beast.element)
            {
                case BeastModel.Element.Air:
                    sfxManager.PlayDefinitionWithName("ZoomSkyAmbience", 1);
                    break;
                case BeastModel.Element.Land:
                    sfxManager.PlayDefinitionWithName("ZoomLandAmbience", 1);
                    break;
                case BeastModel.Element.Sea:
                    sfxManager.PlayDefinitionWithName("ZoomSeaAmbience", 1);
                    break;
                default:
                    // Any element other than Air, Land or Sea throws here. Because this is an
                    // iterator, the throw happens on the first MoveNext.
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (delayBeforeZoom)
        {
            yield return new Delay(uiManager.T(0.3f));
        }

        if (_skipping == false){
            using (uiManager.uiWorld.HideAllButForBlock(uiBeast))
            {
                uiManager.worldCamera.CutToBeast(uiBeast, true);

                // The element's dative-article name is substituted into the "has joined" text, and
                // the same string feeds both the cut-in and the zoomed UI.
                var hasJoinedText = Localizer.Value("game.hasjoined", new Dictionary<string, string>() { { "elementnamewitharticle", Localizer.Value("game.element." + beast.element.ToString() + ".withDativeArticle")}});
                var cutInCoroutine = OnCutIn(hasJoinedText, uiManager);
                while (cutInCoroutine.MoveNext())
                {
                    yield return cutInCoroutine.Current;
                }

                uiBeast.PlayAnimationThenIdle("intro");
                uiBeast.ShowNewBeastZoomedUI(beast.name, hasJoinedText);

                // A failure in the beast's sound is logged and swallowed so the reveal carries on
                // to the stamp and the hold.
                try
                {
                    sfxManager.PlaySoundForBeast(beast);
                }
                catch (Exception e)
                {
                    Logging.LogException(e);
                }

                MaybeShowAddedToBestiaryBadge(uiManager, sfxManager, maybeSeenNewBeastEvent);

                // The stamp is deactivated after the 3-second hold whether or not it was shown.
                yield return new Delay(uiManager.T(3));

                uiManager.uiWorld.bestiaryStamp.SetActive(false);
                uiManager.worldCamera.CutToMainScreen();
                uiBeast.HideZoomedUI();
            }
        }
        else
        {
            // When skipping, the queued event is still flagged ignore, just as on the full path,
            // but no stamp or sound plays.
            MaybeRemoveSeenNewBeastShowableEvent(maybeSeenNewBeastEvent);
        }

        
        // HACK for cooperative tutorial
        WaitForContinue pausedForTut = GameManager.instance.cooperativeTutorialManager.EndOfAddedBeast();
        // A null result means no tutorial pause; otherwise the WaitForContinue is yielded so the
        // runner waits on it.
        if (pausedForTut != null)
        {
            yield return pausedForTut;
        }
    }

    /// <summary>
    /// By default the cut-in waits a single frame.
    /// </summary>
    protected virtual IEnumerator OnCutIn(string hasJoinedText, UIManager uiManager)
    {
        yield return null;
    }

    protected void MaybeShowAddedToBestiaryBadge(UIManager uiManager, SfxManager sfxManager, ShowableEventManager.ShowableEvent maybeSeenNewBeastEvent)
    {
        if (MaybeRemoveSeenNewBeastShowableEvent(maybeSeenNewBeastEvent))
        {
            uiManager.uiWorld.bestiaryStamp.SetActive(true);
            sfxManager.PlayDefinitionWithName("AddedToBestiary", 1);
            Logging.LogInfo("ShowAddedToBestiary " + UnityEngine.Time.frameCount);
        }
    }

    /// <summary>
    /// Sets ignore on the event and reports true when one was passed; a null event leaves
    /// everything untouched and returns false.
    /// </summary>
    protected bool MaybeRemoveSeenNewBeastShowableEvent(ShowableEventManager.ShowableEvent maybeSeenNewBeastEvent)
    {
        if (maybeSeenNewBeastEvent != null)
        {
            maybeSeenNewBeastEvent.ignore = true;
            return true;
        }

        return false;
    }
}
