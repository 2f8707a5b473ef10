/*
 * Plays the animation for a card or stack entry passing from one player to another. The card cave
 * is first shown for the losing player, then a temporary cave animator fades it to neutral, and
 * the cave is then reassigned to the benefitting player and faded toward them before the card
 * effect is closed. Play is a coroutine whose waits are scaled through uiManager.T. The animator
 * it creates lives only for the length of the sequence.
 */
using System.Collections;
using static BeastModel;
using UnityEngine;

public class ApplyThankYouKindlyShowableEvent : BaseShowableEvent
{
    private readonly StackEntry _stackEntry;
    private readonly CompetitivePlayer _losingPlayer;
    private readonly CompetitivePlayer _benefittingPlayer;

    public ApplyThankYouKindlyShowableEvent(StackEntry stackEntry, CompetitivePlayer losingPlayer, CompetitivePlayer benefittingPlayer)
    {
        _stackEntry = stackEntry;
        _losingPlayer = losingPlayer;
        _benefittingPlayer = benefittingPlayer;
    }
    
    public override IEnumerator Play(UIManager uiManager,
                                     SfxManager sfxManager,
                                     CompetitiveSoundtrackManager competitiveSoundtrackManager,
                                     DialogueManager dialogueManager,
                                     CompetitivePlayer currentPlayer,
                                     float guardianCutInDuration)
    {
        // The cave starts on the losing player; the same call later switches it to the benefitting
        // player, passing 0 instead of 1.
        uiManager.uiWorld.competitive.uiCardArea.SetCardCave(_losingPlayer, 1);
        GameManager.instance.uiManager.uiWorld.competitive.uiArtefactScrollSelect.Hide();
        GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.ShowCardStack();
        // Only a card entry gets its title overridden; other entry kinds leave the title as it is
        // here.
        if (_stackEntry.IsCardStackEntry())
        {
            uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForCard(_stackEntry.cardStackEntry.card, _losingPlayer, true);
        }

        
        // The nested coroutine is stepped by hand and each Current is yielded, so its waits run
        // inside this sequence rather than as a separate coroutine.
        IEnumerator startEffectSteps = StartCardEffectCoroutine(uiManager);
        while (startEffectSteps.MoveNext())
        {
            yield return startEffectSteps.Current;
        }

       yield return new Delay(uiManager.T(2f));

        var caveAnimator = Object.Instantiate<UIThankYouKindlyCaveAnimator>(uiManager.uiWorld.competitive.thankYouKindlyCaveAnimatorPrefab);
        caveAnimator.StartCardCaveFadeToNeutral(sfxManager, _stackEntry, uiManager.T(1f));

        yield return new Delay(uiManager.T(2f));
        uiManager.uiWorld.competitive.uiCardArea.SetCardCave(_benefittingPlayer, 0);
        if (_stackEntry.IsCardStackEntry()){
            uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForCard(_stackEntry.cardStackEntry.card, _benefittingPlayer, false);
        }
        caveAnimator.StartCardCaveFadeToPlayer(sfxManager, _stackEntry, uiManager.T(0.75f));
        yield return new Delay(uiManager.T(0.25f));
        // The following T(0.7) wait lets the camera leave the cave sequence before the end-effect
        // steps run.
        uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CardCaveSequence, 0.7f);
        yield return new Delay(uiManager.T(0.7f));
        IEnumerator endEffectSteps = EndCardEffectCoroutine(uiManager);
        while (endEffectSteps.MoveNext())
        {
            yield return endEffectSteps.Current;
        }
        // The animator is destroyed only after the end-effect steps finish, so it outlives both
        // fades.
        Object.Destroy(caveAnimator.gameObject);
    }
}
