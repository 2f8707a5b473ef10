/*
 * Plays a beast being added. It shows a constellation of the beast's pop stars, pans down from it,
 * then sends the stars to the beast in a stagger, adding one point per arrival. It then clears the
 * stars and runs the base CompletePlacement. OnStarArrival is the virtual hook each arrival calls,
 * so subclasses can change per-star behaviour. _guardianReaction is public and assigned in the
 * constructor, so a subclass constructor can replace the Curious default.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SuccessAddBeastShowableEvent : BaseSuccessAddBeastShowableEvent
{
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;
    public GuardianReaction _guardianReaction;

    public SuccessAddBeastShowableEvent(UIBeast uiBeast, Beast beast) : base(beast.definition)
    {
        _uiBeast = uiBeast;
        _beast = beast;
        _guardianReaction = GuardianReaction.Curious;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        uiManager.ShowConstellation(_beast.pop, 0, 0);
        
        // Wait for zoom out
        IEnumerator panDownFromConstellation =
            ShowableEventManager.PanDownFromConstellation(uiManager, save: false, exiting: false);
        while (panDownFromConstellation.MoveNext())
            yield return panDownFromConstellation.Current;

        // Start stars travelling to the beast the card summoned
        int pop = 0;
        bool firstStar = true;
        // Read once before travel so both volume ramps use a fixed total.
        int nStars = uiManager.uiWorld.stars.stars.Count;
        SetGuardianReaction(uiManager, _beast.element, _guardianReaction);
        uiManager.uiWorld.stars.TravelToBeastStaggered(_uiBeast, uiManager.T(2f), uiManager.T(0.3f),
            star =>
            {
                // Only the first arrival shows the beast and, unless skipping, resets its
                // displayed pop to 0 so the count climbs from zero as stars land.
                if (firstStar)
                {
                    _uiBeast.Show();
                    if (!_skipping)
                    {
                        _uiBeast.SetPop(0);
                        _uiBeast.FlashScoreBg(uiManager.T(0.2f));
                    }

                    firstStar = false;
                }

                if (!_skipping)
                {
                    _uiBeast.PlayStarsEnterParticles(element: null, variety: Star.Variety.Normal);
                }

                // pop counts arrivals, so pop - 1 is the zero-based index for the ramps: the third
                // star passes 2 out of nStars.
                pop++;
                OnStarArrival(uiManager);
                if (!_skipping)
                {
                    _uiBeast.FlashScoreBg(uiManager.T(0.2f));
                }

                // Enable first and tangent fabs if they should appear due to this first beast joining
                foreach (UIBeast uiBeast in uiManager.uiWorld.beasts)
                {
                    uiBeast.SetFabStatus(true);
                }

                PlayDecorationGrowWithVolumeRamp(sfxManager, pop - 1, nStars);
                PlayScoreIncreaseWithVolumeRamp(sfxManager, pop - 1, nStars);
            });

        // Waits for the T(2) travel plus 0.3 per star of stagger; with pop 5 that is T(3.5).
        yield return new Delay(uiManager.T(2f + _beast.pop * 0.3f));
        
        uiManager.uiWorld.stars.ClearStars(true);
        IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _uiBeast, _beast);
        while (completePlacementCoroutine.MoveNext())
        {
            yield return completePlacementCoroutine.Current;
        }
    }

    protected virtual void OnStarArrival(UIManager uiManager)
    {
        // Adds 1 to the score, beast and decoration over T(0.3). The cooperative omnibeast
        // override passes the last flag as true instead of false.
        uiManager.UpdateScoreDisplayAndBeastAndDecoration(1, _beast.element, _uiBeast, uiManager.T(0.3f), true, false, false);
    }
}
