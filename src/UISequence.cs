/*
 * Drives a UI sequence coroutine by hand: each Pump call advances the enumerator until a yielded
 * instruction asks it to wait. The pending wait lives in fields (a delay and its start time, a
 * tween, a resource request or a continue predicate), and Pump returns early while any of them
 * still holds. Pump never clears a resource request itself; CheckRequirements does, so it must run
 * before Pump for that wait to end.
 */
using System;
using System.Collections;
using UnityEngine;

public class UISequence {
    private UIManager.SequenceType _sequenceType;
    private IEnumerator _sequenceCoroutine;
    /// <summary>
    /// Time the current delay began. It is null whenever no delay is pending, and that is what lets
    /// Pump pass the delay check.
    /// </summary>
    private float? _coroutineDelayStartTime;
    private Delay _currentDelay;
    private ManualTween _waitingForTween;
    private Func<bool> _waitingForContinue;
    private ResourceRequest _waitingForReq;

    public UISequence(IEnumerator sequenceCoroutine, UIManager.SequenceType sequenceType) {
        _sequenceType = sequenceType;
        _sequenceCoroutine = sequenceCoroutine;
    }

    public UIManager.SequenceType sequenceType {
        get {
            return _sequenceType;
        }
    }

    public void CheckRequirements() {
        if (_waitingForReq != null && _waitingForReq.isDone) {
            _waitingForReq = null;
        }
    }

    public void Skip() {
        if (_currentDelay != null && _coroutineDelayStartTime != null) {
            // Rescales the time already spent so the same fraction of the delay stays elapsed.
            // Example: a duration of 2 shortened to s = 1 gives ratio 0.5, so one second elapsed
            // becomes half a second, which is still halfway through.
            var s = GameManager.instance.uiManager.ConvertNonskippingToSkippingT(_currentDelay.normalDelay);
            var ratio = s / _currentDelay.normalDelay.duration;
            _coroutineDelayStartTime = (_coroutineDelayStartTime.Value - Time.time) * ratio + Time.time;
            _currentDelay.normalDelay.duration = s;
        }
    }

    public void Pump() {
        while (_sequenceCoroutine != null) {
            if (GameManager.instance.pauseFlow) {
                return;
            }
            // A delay holds until its start time plus its duration is strictly behind Time.time. A
            // zero duration still holds for the rest of the frame in which it was set.
            if (_coroutineDelayStartTime != null && _coroutineDelayStartTime.Value + _currentDelay.GetDuration() >= Time.time) {
                return;
            }
            if (_waitingForTween != null && _waitingForTween.running) {
                return;
            }
            if (_waitingForReq != null) {
                return;
            }
            // Waits while the predicate returns true and goes on once it returns false. The
            // predicate is then cleared, so later steps do not test it again.
            if (_waitingForContinue != null) {
                if (_waitingForContinue()) {
                    return;
                }
                _waitingForContinue = null;
            }
            try {
                // The delay from the previous step is cleared before the new yield is read. An
                // exception, including a failed cast of Current to YieldInstruction, is logged,
                // and the loop then tries the next step.
                if (_sequenceCoroutine.MoveNext()) {
                    _coroutineDelayStartTime = null;
                    _currentDelay = null;
                    var yielded = (YieldInstruction)_sequenceCoroutine.Current;
                    // A null yield pauses until the next Pump.
                    if (yielded == null) {
                        _coroutineDelayStartTime = null;
                        _currentDelay = null;
                        return;
                    }
                    if (typeof(WaitForAsyncReq).IsInstanceOfType(yielded)) {
                        _waitingForReq = (yielded as WaitForAsyncReq).req;
                        return;
                    }
                    if (typeof(WaitForTween).IsInstanceOfType(yielded)) {
                        _waitingForTween = (yielded as WaitForTween).tween;
                        _waitingForTween.onTweenEnd += TweenEnded;
                        return;
                    }
                    if (typeof(WaitForContinue).IsInstanceOfType(yielded)) {
                        _waitingForContinue = (yielded as WaitForContinue).isWaiting;
                        return;
                    }
                    if (typeof(Delay).IsInstanceOfType(yielded)) {
                        _coroutineDelayStartTime = Time.time;
                        _currentDelay = yielded as Delay;
                    } else {
                        Logging.LogError("YieldInstruction ", yielded.GetType(), " not implemented");
                        return;
                    }
                } else {
                    // The enumerator is exhausted: both sequence camera targets are released, and
                    // the null enumerator ends the loop and makes IsFinished true.
                    GameManager.instance.uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.WorldCardSequence, 0.7f);
                    GameManager.instance.uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.ArtefactSequence, 0.7f);
                    _sequenceCoroutine = null;
                }
            } catch (Exception e) {
                Logging.LogException(e);
            }
        }
    }

    public bool IsFinished() {
        return _sequenceCoroutine == null;
    }

    private void TweenEnded() {
        _waitingForTween.onTweenEnd -= TweenEnded;
        _waitingForTween = null;
    }
}
