/*
 * Plays a guardian's brink-of-greatness effect, which changes one beast's popularity by
 * _popChange. The guardian flashes and turns awed, a flare flies from the guardian to the beast,
 * and a beam appears over it. For a nonzero change, stars for a gain or anti-stars for a loss
 * spawn at the flare's target and reach the beast one at a time, each moving the score display by
 * one step. The beam then hides, the spawned objects are cleaned up, a reaction dialogue plays and
 * the shared card-effect end runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ApplyBrinkOfGreatnessShowableEvent : BaseShowableEvent
{
    public readonly CompetitivePlayer _player;
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;
    public readonly int _popChange;

    public ApplyBrinkOfGreatnessShowableEvent(CompetitivePlayer player, UIBeast uiBeast, Beast beast, int popChange) {
        _player = player;
        _uiBeast = uiBeast;
        _beast = beast;
        _popChange = popChange;
    }

    public override IEnumerator Play( 
        UIManager uiManager, 
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager, 
        CompetitivePlayer currentPlayer, 
        float guardianCutInDuration)
    {
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        float guardianFlashDuration = uiManager.T(0.5f);
        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);
        guardian.SetAttacking(guardianFlashDuration);
        // Waits only half the flash, so the awed reaction starts while the guardian is still
        // flashing.
        yield return new Delay(guardianFlashDuration * 0.5f);

        SetGuardianReaction(uiManager, _player.region, GuardianReaction.Awed);
        
        float flareFlyDuration = uiManager.T(1f);
        UIBrinkOfGreatnessFlare flare = Object.Instantiate(uiManager.uiWorld.competitive.brinkOfGreatnessFlarePrefab, uiManager.uiWorld.transform);
        // The flight height is the camera's default world height plus a fixed 340 (320 + 20).
        flare.Fly(uiManager, guardian, _uiBeast, uiManager.cameraManager.worldDefaultHeight + 320 + 20, flareFlyDuration);
        
        sfxManager.PlayDefinitionWithName("BrinkOfGreatnessWoosh");
        yield return new Delay(flareFlyDuration);
        
        // An extra pause after the flare lands, before the beam appears.
        yield return new Delay(uiManager.T(0.7f));
        
        float beamShowDuration = uiManager.T(2);
        UIBrinkOfGreatnessBeam beam = Object.Instantiate(uiManager.uiWorld.competitive.brinkOfGreatnessBeamPrefab, uiManager.uiWorld.transform);
        beam.AnimateShow(uiManager, _uiBeast, beamShowDuration);
        
        sfxManager.PlayDefinitionWithName("BrinkOfGreatnessPop");
        sfxManager.PlayDefinitionWithName("BrinkOfGreatnessChoir");
        yield return new Delay(beamShowDuration);

        if (_popChange != 0)
        {
            // Sign gives +1 or -1 for each arriving star. For example, a _popChange of -3 creates
            // 3 anti-stars and three -1 updates; a _popChange of 2 creates 2 stars and two +1
            // updates.
            int scoreChangeSign = (int)Mathf.Sign(_popChange);
            
            int numStars = _popChange > 0 ? _popChange : 0;
            int numAntiStars = _popChange < 0 ? -_popChange : 0;
            uiManager.uiWorld.stars.CreateStars(flare.target, numStars, numAntiStars, 0);
        
            int starI = 0;
            uiManager.uiWorld.stars.TravelToBeastStaggered(_uiBeast, uiManager.T(2), uiManager.T(0.3f), star => {
                // Once the beast's displayed pop is zero, later stars still play their sound but
                // no longer change the score display.
                if (_uiBeast.displayPop != 0)
                {
                    uiManager.UpdateScoreDisplayAndBeast(scoreChangeSign, _beast.element, _uiBeast, false, false, false);
                }
                // starI is captured by the callback and counts arrivals, so the volume ramp
                // advances per star across numStars + numAntiStars.
                PlayScoreIncreaseWithVolumeRamp(sfxManager, starI, numStars + numAntiStars);
                starI++;
            });
            // Waits for the travel time plus one stagger per star; for 4 stars this is T(2) plus
            // four T(0.3).
            yield return new Delay(uiManager.T(2) + (numStars + numAntiStars) * uiManager.T(0.3f));
        }
        
        // The choir started alongside the beam keeps playing through the star sequence and is
        // stopped only here.
        sfxManager.StopSoundEffect("BrinkOfGreatnessChoir");
        
        float beamHideDuration = uiManager.T(2f);
        beam.AnimateHide(beamHideDuration);
        yield return new Delay(beamHideDuration);

        // Stars are cleared only after the beam has fully hidden.
        uiManager.uiWorld.stars.ClearStars(true);
        Object.Destroy(beam.gameObject);
        Object.Destroy(flare.gameObject);
        
        IEnumerator showPostEffectDialogueCoroutine = ShowPostEffectDialogue(uiManager, dialogueManager);
        while (showPostEffectDialogueCoroutine.MoveNext()) {
            yield return showPostEffectDialogueCoroutine.Current;
        }
        
        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }

    /// <summary>
    /// Picks the generic "Delight" sequence for a gain or "Anger" for a loss, keyed by the beast's
    /// element; a zero change shows no dialogue.
    /// </summary>
    private IEnumerator ShowPostEffectDialogue(UIManager uiManager, DialogueManager dialogueManager)
    {
        if (_popChange != 0)
        {
            string genericDialogueType = _popChange > 0 ? "Delight" : "Anger";
            DialogueSequence dialogueSequence = dialogueManager.GetGenericDialogueSequence(genericDialogueType, _beast.element);
            IEnumerator showDialogueCoroutine = ShowDialogue(uiManager, dialogueSequence);
            while (showDialogueCoroutine.MoveNext()) {
                yield return showDialogueCoroutine.Current;
            }
        }
    }

}
