/*
 * Specializes the cascade for jealousy. It waits on cooperative tutorial steps at the start,
 * before the shockwaves and at the end, where beasts left at pop 1 are also shown zoomed in unless
 * skipping. Each hit changes the beast's score 0.2 seconds later. Depending on how many miracles
 * are current, the beast's star then fades out, flies to the single miracle, or flies to a nearby
 * point from which a star goes to every miracle. The miracle count also lengthens the overall wait
 * so that travelling stars can finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ApplyJealousyShowableEvent : ApplyCascadeShowableEvent {
    public ApplyJealousyShowableEvent(List<Beast> affectedBeasts, List<UIBeast> affectedUIBeasts, List<int> popChanges, List<UIBeast> sourceUIBeasts) :
            base(affectedBeasts, affectedUIBeasts, popChanges, sourceUIBeasts) { }

    /// <summary>
    /// A null result from the tutorial manager means there is nothing to wait for.
    /// </summary>
    protected override IEnumerator OnStart() {
        var waitForTutorial = GameManager.instance.cooperativeTutorialManager.ShowJealousy();
        if (waitForTutorial != null) {
            yield return waitForTutorial;
        }
    }

    /// <summary>
    /// The extra half second follows only a tutorial that was actually shown.
    /// </summary>
    protected override IEnumerator OnHighlighted(UIManager uiManager) {
        var waitForTutorial = GameManager.instance.cooperativeTutorialManager.ShowJealousyBeforeShockwave();
        if (waitForTutorial != null) {
            yield return waitForTutorial;
            yield return new Delay(uiManager.T(0.5f));
        }
    }

    protected override IEnumerator OnEnd(UIManager uiManager, SfxManager sfxManager, IEnumerable<Beast> affectedBeasts, IEnumerable<UIBeast> affectedUIBeasts) {
        yield return new Delay(uiManager.T(0.5f));

        var waitForTutorial = GameManager.instance.cooperativeTutorialManager.MaybeStartExtinction();
        if (waitForTutorial != null) {
            yield return waitForTutorial;
            yield return new Delay(uiManager.T(0.5f));
        }

        // The endangered close-ups are left out entirely when skipping, but the final tutorial
        // check still runs.
        if (!_skipping) {
            var showEndangeredCoroutine = ShowEndangered(uiManager, sfxManager, affectedBeasts, affectedUIBeasts);
            while (showEndangeredCoroutine.MoveNext()) {
                yield return showEndangeredCoroutine.Current;
            }
        }

        waitForTutorial = GameManager.instance.cooperativeTutorialManager.StartYouCanBoostThem();
        if (waitForTutorial != null) {
            yield return waitForTutorial;
        }
    }

    /// <summary>
    /// These times line up with the star delays in OnCascadeHit, which are 2 or 3 seconds plus 0.3
    /// per index. With 4 beasts, one miracle gives 2 + 1.2 + 0.3 = 3.5, two or more give 4.5, and
    /// none falls back to the base distance-based wait.
    /// </summary>
    protected override float GetWaitTime(float cascadeDistanceDelay, int affectedBeastCount) {
        int currentMiraclesCount = GameManager.instance.miracleManager.currentMiracles.Count;
        float waitTime = 0f;
        if (currentMiraclesCount == 0) {
            waitTime = 2f + cascadeDistanceDelay;
        } else if (currentMiraclesCount == 1) {
            waitTime = 2f + (affectedBeastCount * 0.3f) + 0.3f;
        } else {
            waitTime = 3f + (affectedBeastCount * 0.3f) + 0.3f;
        }

        return waitTime;
    }

    protected override void OnCascadeHit(
            UIManager uiManager,
            SfxManager sfxManager,
            Beast beast,
            UIBeast uiBeast,
            int popChange,
            int beastIndex,
            float cascadeDistanceDelay,
            float volumeRamp) {
        MiracleManager miracleManager = GameManager.instance.miracleManager;

        uiBeast.HighlightForJealousyDecrease();

        int currentMiraclesCount = miracleManager.currentMiracles.Count;
        // Star departures are staggered by 0.3 seconds per beast index, plus or minus 0.1 seconds
        // of jitter. The extra 0.3 in GetWaitTime covers the jitter and the last index.
        float waitDistanceWeight = uiManager.T((beastIndex * 0.3f) + Random.Range(-0.1f, 0.1f));
        if (currentMiraclesCount == 0) {
            uiManager.FadeOutStar(uiBeast, false);
        } else if (currentMiraclesCount == 1) {
            // The distance delay has already elapsed when this hit runs, so it is subtracted to
            // keep the star's timing measured from the start of the cascade.
            float delay = uiManager.T(2f) + waitDistanceWeight;
            SendStarToMiracle(uiManager, sfxManager, beast, uiBeast, popChange, miracleManager.currentMiracles[0], delay - cascadeDistanceDelay, volumeRamp);
        } else {
            float delay = uiManager.T(3f) + waitDistanceWeight;
            SendStarToMiracles(uiManager, sfxManager, beast, uiBeast, popChange, miracleManager.currentMiracles, delay - cascadeDistanceDelay, volumeRamp);
        }

        // The beast's own score, animation and wilt sound follow 0.2 seconds after the hit,
        // independently of where its star goes.
        var timer = new AutoTimer(uiBeast, uiManager.T(0.2f));
        timer.onTimerEndOnce += () => {
            uiManager.UpdateScoreDisplayAndBeastAndDecoration(popChange, beast.element, uiBeast, uiManager.T(1f));
            uiBeast.PlayAnimationThenIdle("jealous");
            sfxManager.PlayDefinitionWithName("DecorationWilt", volumeRamp);
        };
    }

    /// <summary>
    /// When the star arrives it is hidden, the element's score display moves by the negation of
    /// popChange to offset the beast's change, and the miracle's displayed stored count goes up.
    /// </summary>
    private void SendStarToMiracle(UIManager uiManager, SfxManager sfxManager, Beast beast, UIBeast uiBeast, int popChange, Miracle miracle, float time, float volumeRamp) {
        var star = CreateStar(uiManager, beast, uiBeast, miracle.ui.starTarget.position, time);
        star.onPathEnd += () => {
            star.gameObject.SetActive(false);
            uiManager.UpdateScoreDisplay(-popChange, beast.element);
            sfxManager.PlayDefinitionWithName("ScoreIncrease", volumeRamp);
            miracle.ui.IncrementDisplayedStored();
        };
    }

    /// <summary>
    /// The star first spends half the time flying to a random offset near the beast. On arrival it
    /// is hidden and a fresh star is sent to each miracle over the other half, so each miracle gets
    /// its own score update. The particle burst runs once per miracle, 100 particles per system
    /// each time.
    /// </summary>
    private void SendStarToMiracles(UIManager uiManager, SfxManager sfxManager, Beast beast, UIBeast uiBeast, int popChange, List<Miracle> currentMiracles, float time, float volumeRamp) {
        var destination = uiBeast.transform.position + new Vector3(
            UnityEngine.Random.Range(uiManager.uiWorld.stars.fadeOutOffsetXMin, uiManager.uiWorld.stars.fadeOutOffsetXMax),
            UnityEngine.Random.Range(uiManager.uiWorld.stars.fadeOutOffsetYMin, uiManager.uiWorld.stars.fadeOutOffsetYMax),
            0f);
        var star = CreateStar(uiManager, beast, uiBeast, destination, time / 2f);
        star.onPathEnd += () => {
            star.gameObject.SetActive(false);
            foreach (Miracle miracle in currentMiracles) {
                foreach (ParticleSystem ps in star.particless) {
                    ps.Emit(100);
                }
                SendStarToMiracle(uiManager, sfxManager, beast, uiBeast, popChange, miracle, time / 2f, volumeRamp);
            }
        };
    }

    private Star CreateStar(UIManager uiManager, Beast beast, UIBeast uiBeast, Vector3 destination, float time) {
        // Cursed beasts send cursed stars.
        var variety = beast.identity.cursed ? Star.Variety.Cursed : Star.Variety.Normal;
        var star = uiManager.uiWorld.stars.CreateStar(uiBeast.transform.position, variety);
        star.SetDestination(destination);
        star.SetTangents(Star.TangentHintState.Beast, Star.TangentHintState.Miracle);
        star.SetTimeToTarget(1.0f);
        star.ComplicateCurve();
        star.StartMoving(time);
        return star;
    }

    /// <summary>
    /// Beasts and UI beasts are filtered separately, by pop 1 and by displayed pop 1, and then
    /// paired by index. The two filters must therefore pick corresponding beasts in the same order.
    /// </summary>
    private IEnumerator ShowEndangered(
            UIManager uiManager,
            SfxManager sfxManager,
            IEnumerable<Beast> affectedBeasts,
            IEnumerable<UIBeast> affectedUIBeasts) {
        var endangeredBeasts = affectedBeasts.Where(b => b.pop == 1).ToList();
        var endangeredUIBeasts = affectedUIBeasts.Where(u => u.displayPop == 1).ToList();

        for (int i = 0; i < endangeredBeasts.Count; i++) {
            Beast beast = endangeredBeasts[i];
            UIBeast uiBeast = endangeredUIBeasts[i];
            uiBeast.PlayAnimation("endangeredidle");
            uiManager.worldCamera.CutToBeast(uiBeast, true);
            sfxManager.PlayDefinitionWithName("ZoomTransitionNegative", 1f);

            // The hiding lasts only for the using block, so it ends after the 3 second hold, once
            // the zoomed UI is hidden and before the camera cuts back.
            using (uiManager.uiWorld.HideAllButForBlock(new[] { uiBeast })) {
                uiBeast.ShowEndangeredZoomedUI(beast.name, Localizer.Value("game.endangeredmessage"));
                sfxManager.PlayDefinitionWithName("Endangerment", 1f);
                yield return new Delay(uiManager.T(3f));
                uiBeast.HideZoomedUI();
            }

            uiManager.worldCamera.CutToMainScreen();
        }
    }
}
