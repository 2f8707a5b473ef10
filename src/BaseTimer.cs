/*
 * One-shot timer: Start records the start time and duration, and Update compares elapsed time
 * against length and fires the end events once it is reached.
 */
using UnityEngine;

[System.Serializable]
public class BaseTimer : BaseDurational {
  public BaseTimer() { }
  public delegate void OnTimerEnd();
  public event OnTimerEnd onTimerEnd;
  public event OnTimerEnd onTimerEndOnce;

  /// <summary>
  /// Uses Time.time, so elapsed time is measured in game time that follows Time.timeScale.
  /// </summary>
  public bool Update() {
    return Update(Time.time);
  }

  public bool Update(float time) {

    time -= startTime;

    // Elapsed is time minus startTime; for example, with start 5 and length 2, Update(7) ends the
    // timer and returns true, while Update(6.9) returns false.
    if (time >= length) {
      running = false;
      OnEnd();
      return true;
    }

    return false;

  }

  public void ClearTimerEndEvents() {
    onTimerEnd = null;
    onTimerEndOnce = null;
  }

  protected void Start(float duration, float? startTime) {
    running = true;
    // A plain float duration is always stored as scaled.
    this.duration = new Duration(duration, true);
    this.startTime = startTime == null ? Time.time : startTime.Value;
  }

  protected void Start(Duration duration, float? startTime) {
    running = true;
    this.duration = duration;
    this.startTime = startTime == null ? Time.time : startTime.Value;
  }

  protected override void OnEnd() {
    // Copied and dropped first so a handler can subscribe again for the next end without being
    // cleared; onTimerEnd handlers persist.
    OnTimerEnd onEndOnceTemp = onTimerEndOnce;
    onTimerEndOnce = null;

    if (onTimerEnd != null) {
      onTimerEnd();
    }

    if (onEndOnceTemp != null) {
      onEndOnceTemp();
    }
  }
}
