/*
 * Drives an existing fury marker through two tweened phases, evaluated every frame in Update. The
 * appear phase fades the pips in, scales the marker from 0 to an end scale and moves it from a
 * start to an end point. The move-to-beast phase scales it back to 1 and returns it to where it
 * stood before the appear phase began. Callers start each phase in order and wait on the returned
 * Delay; a UI cancel event adjusts both tweens' durations.
 */
using UnityEngine;

public class UIAlbericksFuryMarkerEntrance : MonoBehaviour {

    public ManualTween _appearTween;
    public ManualTween _moveToBeastTween;
    
    [Header("Internal")]
    
    public UIAlbericksFuryMarker _marker;

    public Vector3 _appearStartPosition;
    public Vector3 _appearEndPosition;
    public float _appearEndScale;

    public Vector3 _moveToBeastEndPosition;

    public void Init(UIAlbericksFuryMarker marker)
    {
        _marker = marker;
    }

    public YieldInstruction PlayAppear(float duration, Vector3 startPosition, Vector3 endPosition, float endScale)
    {
        _appearStartPosition = startPosition;
        _appearEndPosition = endPosition;
        _appearEndScale = endScale;
        // Records the marker's own position before moving it, so PlayAppear must run before
        // PlayMoveToBeast for the second phase to land correctly.
        _moveToBeastEndPosition = _marker.transform.position;

        _marker.SetPipsAlpha(0);
        _marker.SetScale(0);
        _marker.SetPosition(_appearStartPosition);
        _appearTween.Start(duration, 0, 1);
        return new Delay(duration);
    }

    public YieldInstruction PlayMoveToBeast(float duration)
    {
        _moveToBeastTween.Start(duration, 0, 1);
        return new Delay(duration);
    }
    
    private void Start() {
        GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }

    /// <summary>
    /// Each running tween is advanced once per frame, and its 0 to 1 value drives every Lerp.
    /// </summary>
    private void Update() {
        if (_appearTween.running)
        {
            float appearValue = _appearTween.Update();
            _marker.SetPipsAlpha(appearValue);
            _marker.SetScale(Mathf.Lerp(0, _appearEndScale, appearValue));
            _marker.SetPosition(Vector3.Lerp(_appearStartPosition, _appearEndPosition, appearValue));
        }

        if (_moveToBeastTween.running)
        {
            float moveToBeastValue = _moveToBeastTween.Update();
            // Scale goes from the appear end scale back to 1; for an end scale of 5, the midpoint
            // is 3.
            _marker.SetScale(Mathf.Lerp(_appearEndScale, 1, moveToBeastValue));
            _marker.SetPosition(Vector3.Lerp(_appearEndPosition, _moveToBeastEndPosition, moveToBeastValue));
        }
    }

    /// <summary>
    /// Unsubscribes so the UI manager's cancel event no longer calls into this destroyed object.
    /// </summary>
    private void OnDestroy() {
        GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }
    
    /// <summary>
    /// Both tweens are passed to ChangeDuration, whether or not they are running.
    /// </summary>
    private void OnCancelUI()
    {
        GameManager.instance.uiManager.ChangeDuration(_appearTween);
        GameManager.instance.uiManager.ChangeDuration(_moveToBeastTween);
    }
}
