/*
 * Checks the game's timers: an AutoTimer hosted on a component ends once after its duration and
 * does not end while its host is inactive, and a once-only end handler that restarts its timer or
 * tween and subscribes again is called at the next end.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimerTests
{
    class Host : MonoBehaviour { }

    [Fact]
    public void AutoTimerEndsAfterItsDurationAndStopsWithItsParent()
    {
        Engine.Reset();
        var host = new GameObject("host").AddComponent<Host>();
        int ends = 0;
        var timer = new AutoTimer(host, 0.5f);
        timer.onTimerEnd += () => ends++;
        // 0.4 of 0.5 seconds leaves it running; another 0.2 makes 0.6 and ends it once.
        Engine.Run(0.4f);
        Assert.True(timer.running);
        Engine.Run(0.2f);
        Assert.False(timer.running);
        Assert.Equal(1, ends);

        var stopped = new AutoTimer(host, 0.5f);
        host.gameObject.SetActive(false);
        Engine.Run(1f);
        // With its host inactive, the timer has not ended a second later.
        Assert.True(stopped.running);
    }

    [Fact]
    public void AOnceHandlerThatStartsItsTimerOrTweenAgainAndSubscribesAgainRunsAtTheNextEnd()
    {
        Engine.Reset();
        int timerEnds = 0, tweenEnds = 0;
        var timer = new ManualTimer();
        BaseTimer.OnTimerEnd timerAgain = null;
        timerAgain = () => { if (++timerEnds == 1) { timer.Start(1f, 1f); timer.onTimerEndOnce += timerAgain; } };
        timer.Start(1f, 0f);
        timer.onTimerEndOnce += timerAgain;
        timer.Update(1f);
        timer.Update(2f);
        Assert.Equal(2, timerEnds);

        var tween = new ManualTween();
        BaseTween.OnTweenEnd tweenAgain = null;
        tweenAgain = () => { if (++tweenEnds == 1) { tween.Start(1f, 0f, 1f, 1f); tween.onTweenEndOnce += tweenAgain; } };
        tween.Start(1f, 0f, 1f, 0f);
        tween.onTweenEndOnce += tweenAgain;
        tween.Update(1f);
        tween.Update(2f);
        Assert.Equal(2, tweenEnds);
    }
}
