/*
 * Plays a hex detonating on one beast and damaging a list of target beasts. The countdown builds
 * up with screenshake and detonates with a fullscreen flash. It fades out while each target loses
 * stars capped by its displayed pop. The wait is as long as the slowest star fade. Guardians react
 * at each stage, and the flash and countdown are reset before the dialogue and the end of the card
 * effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static BeastModel;
using UnityEngine;

[System.Serializable]
public class DetonateTheHexShowableEvent : BaseShowableEvent
{
    public readonly CompetitivePlayer _player;
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;
    /// <summary>
    /// The three lists are read in parallel by index: entry i of _targetBeasts, _targetUIBeasts and
    /// _appliedDamages describe the same target. The loop runs over _targetBeasts.Count, so the
    /// other two lists need at least that many entries.
    /// </summary>
    public readonly List<UIBeast> _targetUIBeasts;
    public readonly List<Beast> _targetBeasts;
    public readonly List<int> _appliedDamages;

    public DetonateTheHexShowableEvent(CompetitivePlayer player, UIBeast uiBeast, Beast beast,
        List<UIBeast> targetUIBeasts, List<Beast> targetBeasts, List<int> appliedDamages)
    {
        _player = player;
        _uiBeast = uiBeast;
        _beast = beast;
        _targetUIBeasts = targetUIBeasts;
        _targetBeasts = targetBeasts;
        _appliedDamages = appliedDamages;
    }

    public override IEnumerator Play(UIManager uiManager,
                                     SfxManager sfxManager,
                                     CompetitiveSoundtrackManager competitiveSoundtrackManager,
                                     DialogueManager dialogueManager,
                                     CompetitivePlayer currentPlayer,
                                     float guardianCutInDuration)
    {
        IEnumerator startEffectSteps = StartCardEffectCoroutine(uiManager);
        while (startEffectSteps.MoveNext())
        {
            yield return startEffectSteps.Current;
        }
        // The beast's element guardian is Curious during the build-up; after it, the player's
        // region becomes Pleased and the element becomes Awed.
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Curious);

        _uiBeast.theHexCountdown.SetTicking(false);
        float buildUpDuration = uiManager.T(3);
        _uiBeast.theHexCountdown.BuildUpDetonation(sfxManager, uiManager.uiWorld.competitive.screenshake, buildUpDuration);
        yield return new Delay(buildUpDuration);
        SetGuardianReaction(uiManager, _player.region, GuardianReaction.Pleased);
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);

        UIFullscreenFlash fullscreenFlash = uiManager.uiWorld.competitive.fullscreenFlash;
        float detonateDuration = uiManager.T(3f);
        _uiBeast.theHexCountdown.Detonate(sfxManager, fullscreenFlash, detonateDuration);
        yield return new Delay(detonateDuration);

        float fadeOutDuration = uiManager.T(0.3f);
        _uiBeast.theHexCountdown.FadeOut(fadeOutDuration);
        // The duration starts as the fade-out time and grows to the longest star fade, so the
        // single wait covers everything that runs in parallel.
        float duration = fadeOutDuration;
        for (int i = 0; i < _targetBeasts.Count; i++)
        {
            Beast beast = _targetBeasts[i];
            UIBeast uiBeast = _targetUIBeasts[i];
            int appliedDamage = _appliedDamages[i];
            // A target cannot lose more stars than it displays: with displayPop 3 and
            // appliedDamage 5, only 3 stars are removed.
            int numStarsToDestroy = Mathf.Min(uiBeast.displayPop, appliedDamage);
            // The score is lowered by the full count in one update, before the individual star
            // fades start.
            uiManager.UpdateScoreDisplayAndBeast(-numStarsToDestroy, beast.element, uiBeast, false, false, false);
            for (int j = 0; j < numStarsToDestroy; j++)
            {
                float time = uiManager.FadeOutStar(uiBeast, false);
                duration = Mathf.Max(duration, time);
            }
        }

        yield return new Delay(duration);
        yield return new Delay(uiManager.T(0.3f));
        
        // The flash and countdown are reset only after every fade has been waited out.
        fullscreenFlash.Reset();
        _uiBeast.theHexCountdown.Reset();

        IEnumerator dialogueSteps = ShowPostEffectDialogue(uiManager, dialogueManager);
        while (dialogueSteps.MoveNext())
        {
            yield return dialogueSteps.Current;
        }
        IEnumerator endEffectSteps = EndCardEffectCoroutine(uiManager);
        while (endEffectSteps.MoveNext())
        {
            yield return endEffectSteps.Current;
        }
    }

    /// <summary>
    /// Unlike the apply event, this uses the card dialogue sequence keyed "Detonate" rather than
    /// the success sequence.
    /// </summary>
    IEnumerator ShowPostEffectDialogue(UIManager uiManager, DialogueManager dialogueManager)
    {
        List<Element> additionalElements = new List<Element> { _player.region, _beast.element };
        var dialogue = dialogueManager.GetCardDialogueSequence(CardDefinition.CardAction.TheHex, "Detonate", additionalElements);
        return ShowDialogue(uiManager, dialogue);
    }
}
