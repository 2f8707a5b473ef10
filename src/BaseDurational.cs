/*
 * Shared state for timed runs: a running flag, a start time and a Duration, with retiming and
 * cancellation that subclasses extend through OnEnd.
 */
using UnityEngine;

public abstract class BaseDurational {
  public bool running;
  public float startTime;
  public Duration duration;
  public float length => duration.duration;

  public void ChangeDuration(float newDuration, float? time = null) {
    if (time == null) {
      time = Time.time;
    }

    float ratio = newDuration / length;

    // Rescales elapsed time around now so the completed fraction holds: start 10, now 12, length 4
    // changed to 8 gives ratio 2 and start 8, still half done.
    startTime = (startTime - time.Value) * ratio + time.Value;
    duration.duration = newDuration;
  }

  public void Cancel(bool callEvents = false) {
    bool wasRunning = running;
    running = false;

    if (callEvents && wasRunning) {
      OnEnd();
    }
  }

  protected abstract void OnEnd();

  public struct Duration {
    public float duration;
    public bool scaled;

    public Duration(float duration, bool scaled) {
      this.duration = duration;
      this.scaled = scaled;
    }

    public static implicit operator Duration(float t) {
      return new Duration(t, scaled: true);
    }
  }
}
