using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimerTests
{
    /// <summary>
    /// An empty component, only there to own the timers.
    /// </summary>
    class Host : MonoBehaviour { }

    [Fact]
    public void AutoTimerEndsAfterItsDurationAndStopsWithItsParent()
    {
        Engine.Reset();
        var host = new GameObject("host").AddComponent<Host>();
        int ends = 0;
        var timer = new AutoTimer(host, 0.5f);
        timer.onTimerEnd += () => ends++;
        Engine.Run(0.4f);
        Assert.True(timer.running);
        // 0.4 + 0.2 = 0.6, which straddles the 0.5 s duration.
        Engine.Run(0.2f);
        Assert.False(timer.running);
        Assert.Equal(1, ends);

        var stopped = new AutoTimer(host, 0.5f);
        // An inactive host halts the timer, so well past its duration it still reads running.
        host.gameObject.SetActive(false);
        Engine.Run(1f);
        Assert.True(stopped.running);
    }
}
