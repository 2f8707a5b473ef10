/*
 * Plays an omnibeast boost. It focuses the camera on one beast: a lerp in competitive mode, or
 * otherwise hiding the score display and other beasts and cutting to it. It glows the omnibeast
 * marker around a carousel run by OmnibeastCycler, then sends _increase stars to the beast, each
 * adding 1 to the score when it arrives. It then restores the view the same way it was entered.
 * The competitive flag set at construction picks both the zoom-in and the zoom-out branch, so they
 * stay paired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CycleAndBoostOmnibeastShowableEvent : BaseShowableEvent
{
    private BeastDefinition _previousRandomBeastDefinition;
    private List<BeastModel.Element> _regions;
    private Beast _beast;
    private UIBeast _uiBeast;
    private int _increase;
    private bool _competitive;

    public CycleAndBoostOmnibeastShowableEvent(Beast beast, UIBeast uiBeast, int increase, bool competitive)
    {
        _beast = beast;
        _uiBeast = uiBeast;
        _increase = increase;
        _competitive = competitive;
        // Holds only the beast's own element; PickNextBeast passes it as the region filter.
        _regions = new List<BeastModel.Element>
        {
            beast.definition.element
        };
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        // Zoom in
        if (_competitive)
        {
            uiManager.worldCamera.LerpToBeast(_uiBeast, uiManager.T(0.7f), withOffset: false);
            yield return new Delay(uiManager.T(0.7f));
        }
        else
        {
            GameManager.instance.uiManager.uiWorld.scoreDisplay.Hide();
            uiManager.uiWorld.HideAllBut(_uiBeast);
            uiManager.worldCamera.CutToBeast(_uiBeast, withOffset: false);
        }

        // Start omnibeast marker glow
        _uiBeast.GetOmnibeastMarker().StartGlow(uiManager.T(.5f));
        yield return new Delay(uiManager.T(1f));

        // Play carousel
        OmnibeastCycler omnibeastCycler = new OmnibeastCycler(uiManager, sfxManager, _beast, _uiBeast);
        IEnumerator cycleOmnibeastCoroutine = omnibeastCycler.Cycle();
        while (cycleOmnibeastCoroutine.MoveNext())
        {
            yield return cycleOmnibeastCoroutine.Current;
        }

        // Stop marker glow
        yield return new Delay(uiManager.T(.5f));
        _uiBeast.GetOmnibeastMarker().EndGlow(uiManager.T(.5f));
        
        yield return new Delay(uiManager.T(1f));
        
        // Stars travel to the beast, then disappear
        float starDuration = 5f;
        float starHalfDuration = starDuration * 0.5f;
        // Arrivals are spread over the second half of starDuration. With _increase 4, starInterval
        // is 2.5 / 4 = 0.625, so star i moves for about 2.5 + 0.625 * i seconds, jittered by up to
        // ±0.208. An _increase of zero skips the loop and adds no score.
        float starInterval = starHalfDuration / _increase;
        for (int i = 0; i < _increase; i++)
        {
            Vector3 start = _uiBeast.transform.position +
                            Quaternion.Euler(y: 0, x: 0, z: 360f / _increase) * Vector3.up * 600f;
            Star star = uiManager.uiWorld.stars.CreateStar(start, Star.Variety.Normal);
            star.SetDestination(_uiBeast.transform.position);
            star.SetTangents(Star.TangentHintState.BoostFab, Star.TangentHintState.BoostFab);
            star.SetTimeToTarget(1f);
            star.StartMoving(duration: starHalfDuration + starInterval * i +
                                              Random.Range(-starInterval / 3f, starInterval / 3f));
            // The volume rises from 0.5 for the first star toward 1. With _increase 4, the last
            // star plays at Lerp(0.5, 1, 0.75) = 0.875. It is declared inside the loop, so each
            // handler captures its own value.
            float volumeRamp = Mathf.Lerp(0.5f, 1f, (float)i / _increase);
            // Runs when this star reaches the beast: it hides the star, plays the score sound at
            // its ramped volume, and adds 1 to the score display and the beast in one call.
            star.onPathEnd += () =>
            {
                star.gameObject.SetActive(false);
                sfxManager.PlayDefinitionWithName("ScoreIncrease", volumeRamp);

                // Bump score and beast entering particles at the same time
                uiManager.UpdateScoreDisplayAndBeast(1, _beast.element, _uiBeast);
                _uiBeast.PlayStarsEnterParticles(element: null, variety: Star.Variety.Normal);
            };
        }

        // A fixed 6 seconds, not scaled by T. The longest StartMoving duration is 2.5 + 0.625 * (n
        // - 1) + jitter, which stays under 5 seconds.
        yield return new Delay(starDuration + 1f);

        // Clears any stars still present before the camera returns.
        uiManager.uiWorld.stars.ClearStars(true);
        
        // Zoom out again
        if (_competitive)
        {
            uiManager.worldCamera.LerpToMainScreen(uiManager.T(0.7f));
            yield return new Delay(uiManager.T(0.7f));
        }
        else
        {
            uiManager.uiWorld.ShowAll();
            GameManager.instance.uiManager.uiWorld.scoreDisplay.Show();
            uiManager.worldCamera.CutToMainScreen();
        }
    }

    /// <summary>
    /// Picks a random definition for the beast's region and retries once if it equals the previous
    /// pick. A second match is kept, so repeats are made rarer rather than ruled out.
    /// </summary>
    private BeastDefinition PickNextBeast()
    {
        var nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        if (nextBeast == _previousRandomBeastDefinition)
        {
            nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        }

        _previousRandomBeastDefinition = nextBeast;
        return nextBeast;
    }
}
