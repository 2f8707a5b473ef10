using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using WaitForSeconds = UnityEngine.WaitForSeconds;
using YieldInstruction = UnityEngine.YieldInstruction;

public class UIVictoryTransition : MonoBehaviour
{
    public Animator starburst;
    public Animator clippy;
    public int clippyGesture;

    public UIScoreCircle scoreCircle;

    private bool pausing = false;

    public Transform[] starStartPoints;
    public Transform starEndPoint;
    public float starDuration = 4f;

    public TMP_Text titleText;


    // returns a YieldInstruction that will be forwarded by the calling score UI coroutine
    // and effectively pauses the coroutine at that level, even though it's the result of a call within a call
    public YieldInstruction Show(int currentScore, int boost)
    {
        gameObject.SetActive(true);

        starburst.Play("appear");
        clippy.SetTrigger("appear");
        clippy.SetInteger("gesture", clippyGesture);

        // Random.Range(1, 6) with ints gives 1 to 5, so the keys are game.victory.title1 to
        // title5.
        titleText.text = Localizer.Value("game.victory.title" + Random.Range(1, 6));

        scoreCircle.SetScore(currentScore, false);

        GameManager.instance.sfxManager.PlayDefinitionWithName("Victory");

        pausing = true;
        StartCoroutine(_AddPoints(currentScore, boost));

        return new WaitForContinue(()=>
        {
            return pausing;
        });
    }

    private IEnumerator _AddPoints(int currentScore, int boost)
    {
        yield return new WaitForSeconds(GameManager.instance.uiManager.T(1f));

        // Spreads the stars over at most 3s, with no more than 0.05s between launches. Example:
        // boost 100 gives min(0.05, 0.03) = 0.03s. A boost of 0 divides by zero to infinity, the
        // loop does not run, and the final wait becomes 0.05.
        float delay = Mathf.Min(GameManager.instance.uiManager.T(0.05f), GameManager.instance.uiManager.T(3f)/boost);
        float accumDelay = delay;

        Logging.LogInfo(delay);

        // Add star stars to the score display then increment the score float
        int score = currentScore;
        for(int i = 1; i <= boost; i++)
        {                   
            Star star = GameManager.instance.uiManager.uiWorld.stars.CreateStar(starStartPoints.PickRandom().position);

            star.SetScale(new Vector3(100, 100, 1));

            star.SetDestination(starEndPoint.position);
            star.SetTangents(Star.TangentHintState.BoostFab, Star.TangentHintState.BoostFab, false, false);
            star.SetTimeToTarget(1);

            star.StartMoving(GameManager.instance.uiManager.T(starDuration));

            // Volume rises from just above 0.5 on the first star to 1.0 on the last.
            float volumeRamp = Mathf.Lerp(0.5f, 1f, (float)i / (float)boost);

            star.onPathEnd += ()=>
            {
                star.gameObject.SetActive(false);

                // score is captured by every closure, so each star that arrives adds exactly one,
                // whatever order they land in.
                score += 1;
                scoreCircle.SetScore(score, true);

                GameManager.instance.sfxManager.PlayDefinitionWithName("ScoreIncrease", volumeRamp);
            };


            // when delay is less than a single frame, this loop will run so fast
            // because of the lack of framerate pauses, and we need those framerate pauses
            // to properly animate UI things.  STARGLITCH.JPG
            if(accumDelay < Time.deltaTime)
            {
                accumDelay += delay;
            }
            else
            {
                accumDelay = delay;
                yield return new WaitForSeconds(delay);
            }
        }

        // Waits out the last gap plus a full flight time, so every star has landed before pausing
        // is cleared.
        yield return new WaitForSeconds(delay);

        yield return new WaitForSeconds(GameManager.instance.uiManager.T(starDuration));

        yield return new WaitForSeconds(GameManager.instance.uiManager.T(1f));

        pausing = false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
