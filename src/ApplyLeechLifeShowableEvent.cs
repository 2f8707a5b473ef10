/*
 * Plays a leech moving _leechedScore points from a losing beast to a winning one. The leech flies
 * to the loser and gorges, while one star per point leaves the loser toward its mouth and the
 * loser's score drops by one per star. It then flies to the winner and disgorges the same count of
 * stars. These travel staggered to the winner, each raising its score by one, or lowering it when
 * _damageWinnerBeast is set. Finally the leech flies off screen and is destroyed before the shared
 * card-effect end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyLeechLifeShowableEvent : BaseShowableEvent
{
    private const float STAR_DURATION = 0.5f;
    /// <summary>
    /// STAR_SPACING is both the time gap between stars (through T) and the depth offset used in
    /// MatchDepth.
    /// </summary>
    private const float STAR_SPACING = 0.1f;
    
    private readonly CompetitivePlayer _player;
    private readonly Beast _loserBeast;
    private readonly UIBeast _uiLoserBeast;
    private readonly UIBeast _uiWinnerBeast;
    private readonly BeastModel.Element _loserRegion;
    private readonly BeastModel.Element _winnerRegion;
    private readonly int _leechedScore;
    private readonly bool _damageWinnerBeast;

    public ApplyLeechLifeShowableEvent(CompetitivePlayer player, Beast loserBeast, UIBeast uiBeastToLose, UIBeast uiBeastToGain, 
        BeastModel.Element loserRegion, BeastModel.Element winnerRegion, int leechedScore, bool damageWinnerBeast) {
        _player = player;
        _loserBeast = loserBeast;
        _uiLoserBeast = uiBeastToLose;
        _uiWinnerBeast = uiBeastToGain;
        _loserRegion = loserRegion;
        _winnerRegion = winnerRegion;
        _leechedScore = leechedScore;
        _damageWinnerBeast = damageWinnerBeast;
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

        UIWorldGuardian uiGuardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);

        // worldPositionStays is false, so the prefab keeps its local transform relative to the
        // overlay parent.
        UILeech uiLeech = Object.Instantiate(uiManager.uiWorld.competitive.leechPrefab, 
            uiManager.uiWorld.competitive.overlayParent.transform, false);
        uiLeech.Init(uiManager, sfxManager, uiGuardian, _uiLoserBeast, _uiWinnerBeast, _leechedScore);

        float flyToLoserBeastDuration = uiManager.T(1f);
        uiLeech.FlyToLoserBeast(flyToLoserBeastDuration);
        yield return new Delay(flyToLoserBeastDuration);
        
        Stars stars = uiManager.uiWorld.stars;
        uiLeech.Gorge();
        
        for (int i = 0; i < _leechedScore; i++)
        {
            // One star per leeched point; a cursed loser beast produces cursed-variety stars.
            Star star = stars.CreateStar(_uiLoserBeast.transform.position, 
                _loserBeast.identity.cursed ? Star.Variety.Cursed : Star.Variety.Normal);
            // Places the stars at the leech's depth, offset by STAR_SPACING along Vector3.back.
            stars.MatchDepth(uiLeech.transform.position + Vector3.back * STAR_SPACING);
            star.SetDestination(uiLeech.mouthPosition);
            star.SetTangents(Star.TangentHintState.Null, Star.TangentHintState.Null);
            star.ComplicateCurve();
            star.StartMoving(uiManager.T(0.5f));
            // Stars are only deactivated when they reach the mouth; the ClearStars call after the
            // loop removes the whole set.
            star.onPathEnd += () => { star.gameObject.SetActive(false); };
            // The loser's score drops as each star leaves, not when it arrives.
            uiManager.UpdateScoreDisplayAndBeast(-1, _loserRegion, _uiLoserBeast, false, false, false);
            PlayScoreDecreaseWithVolumeRamp(sfxManager, i, _leechedScore);
            yield return new Delay(uiManager.T(STAR_SPACING));
        }
        
        // The loop already waited one spacing after the last star, so it is subtracted here. The
        // total wait after the last launch is T(0.5), that star's travel time.
        yield return new Delay(uiManager.T(0.5f) - uiManager.T(STAR_SPACING));
        
        stars.ClearStars(true);
        
        float flyWinnerBeastDuration = uiManager.T(1f);
        uiLeech.FlyToWinnerBeast(flyWinnerBeastDuration);
        yield return new Delay(flyWinnerBeastDuration);
        
        uiLeech.Disgorge();
        // The count goes in the first slot for a normal loser and in the last slot for a cursed
        // one; for example, 3 points from a cursed beast gives (0, 0, 3).
        stars.CreateStars(uiLeech.transform.position, _loserBeast.identity.cursed ? 0 : _leechedScore, 0, _loserBeast.identity.cursed ? _leechedScore : 0);
        stars.MatchDepth(uiLeech.transform.position + Vector3.back * STAR_SPACING);
        
        // Captured by the callback to advance the volume ramp per arriving star.
        int winnerStarsCompleted = 0;
        stars.TravelToPositionStaggered(_uiWinnerBeast.transform.position, 
            uiManager.T(0.5f), uiManager.T(STAR_SPACING),
            star => {
                // _damageWinnerBeast flips each arrival from +1 to -1 on the winner, and the
                // matching decrease sound is used.
                uiManager.UpdateScoreDisplayAndBeast(_damageWinnerBeast ? -1 : 1, _winnerRegion, _uiWinnerBeast, false, false, false);
                if (_damageWinnerBeast)
                {
                    PlayScoreDecreaseWithVolumeRamp(sfxManager, winnerStarsCompleted, _leechedScore);
                }
                else
                {
                    PlayScoreIncreaseWithVolumeRamp(sfxManager, winnerStarsCompleted, _leechedScore);
                }
                winnerStarsCompleted++;
            });
        
        // Waits for the travel time plus one spacing per star; for 4 points this is T(0.5) plus
        // four T(STAR_SPACING).
        yield return new Delay(uiManager.T(0.5f) + _leechedScore * uiManager.T(STAR_SPACING));
        
        stars.ClearStars(true);
        
        float flyOffScreenDuration = uiManager.T(1f);
        uiLeech.FlyOffScreen(flyOffScreenDuration);
        yield return new Delay(flyOffScreenDuration);
        
        Object.Destroy(uiLeech.gameObject);
        
        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }

}
