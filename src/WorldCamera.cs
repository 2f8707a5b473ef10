/*
 * Moves an orthographic camera between fixed views of the world UI: the main screen, a beast, a
 * legendary entrance, Alberick and a guardian. Each public Cut/Lerp pair passes a duration to a
 * private Focus method, which sets _state and builds a target position at depth _z with a view
 * size. The Focus method then hands both to MoveToPosition, which snaps when the duration is zero
 * or otherwise runs one coroutine at a time. Update keeps working only in two states: World
 * re-applies the vertical offset each frame, and FollowActivity tracks a transform.
 */
using System.Collections;
using UnityEngine;

public class WorldCamera : MonoBehaviour
{
    public enum State
    {
        World,
        FocusOnBeast,
        FocusOnLegendary,
        FocusOnAlberick,
        FocusOnGuardian,
        FollowActivity,
    }

    /// <summary>
    /// Only the x of _mainViewPos is used; FocusOnMainScreen takes y from _offset.
    /// </summary>
    public Vector2 _mainViewPos;
    public float _mainViewScale;

    public float _beastFocusScale;

    public float _legendaryEntranceScale;

    public float _alberickFocusScale;

    public float _guardianFocusScale;

    /// <summary>
    /// Every focus position uses _z as its depth, so focus moves change only x and y once the
    /// camera sits at _z.
    /// </summary>
    public float _z;
    public Vector3 _beastOffsetLeft;
    public Vector3 _beastOffsetRight;
    public Vector3 _guardianOffset;
    public Transform _followTarget;
    public Vector3 _tallBeastOffset;

    /// <summary>
    /// Applied to both offsetMin.y and offsetMax.y of the camera's RectTransform by SetOffset.
    /// </summary>
    private float _offset;
    private Camera _cam;
    private bool _lerping;
    private Coroutine _lerpRoutine;

    [Header("Internal")]
    public State _state;

    public Camera cam
    {
        // The Camera component is looked up once and then cached.
        get
        {
            if (_cam == null)
            {
                _cam = GetComponent<Camera>();
            }
            return _cam;
        }
    }

    public float offset
    {
        get => _offset;
        // The new offset is applied at once, whatever the current state.
        set
        {
            _offset = value;
            SetOffset();
        }
    }

    public Vector3 tallBeastOffset { get => _tallBeastOffset; }

    [ContextMenuItem("Cut to", "DebugCutToBeast")]
    public UIBeast _debugCutTo;

    private void Update()
    {
        // In World state the offset is re-applied every frame; the focus states leave the
        // transform to MoveToPosition and its coroutine.
        switch (_state)
        {
            case State.World:
                SetOffset();
                break;

            case State.FollowActivity:
                UpdateFollow();
                break;

            default:
                break;
        }
    }

    private void UpdateFollow()
    {
        // Copies only x and y with no easing and keeps the camera's depth; _followTarget must have
        // been set by FollowActivity.
        transform.position = new Vector3(_followTarget.position.x, _followTarget.position.y, transform.position.z);
    }

    private void SetOffset()
    {
        // Writing the same y into both offsets shifts the rect vertically by _offset while its
        // height stays the span of its anchors.
        this.GetRectTransform().offsetMax = new Vector2(this.GetRectTransform().offsetMax.x, _offset);
        this.GetRectTransform().offsetMin = new Vector2(this.GetRectTransform().offsetMin.x, _offset);
    }

    public void DebugCutToBeast()
    {
        CutToBeast(_debugCutTo, true);
    }

    public void CutToMainScreen()
    {
        FocusOnMainScreen(0f);
    }

    public void LerpToMainScreen(float duration)
    {
        FocusOnMainScreen(duration);
    }

    public void CutToBeast(UIBeast beast, bool withOffset = true)
    {
        FocusOnBeast(beast, withOffset, 0f);
    }

    public void LerpToBeast(UIBeast beast, float duration, bool withOffset = true)
    {
        FocusOnBeast(beast, withOffset, duration);
    }

    public void CutToLegendary(Transform zoomTarget)
    {
        FocusOnLegendary(zoomTarget, 0f);
    }

    public void LerpToLegendary(Transform zoomTarget, float duration)
    {
        FocusOnLegendary(zoomTarget, duration);
    }

    public void LerpToAlberick(float duration)
    {
        FocusOnAlberick(duration);
    }

    public void CutToAlberick()
    {
        FocusOnAlberick(0f);
    }

    public void LerpToGuardian(UIWorldGuardian guardian, float duration)
    {
        FocusOnGuardian(guardian, duration);
    }

    public void CutToGuardian(UIWorldGuardian guardian)
    {
        FocusOnGuardian(guardian, 0f);
    }

    public void FollowActivity(Transform followTarget)
    {
        _state = State.FollowActivity;
        _followTarget = followTarget;
    }

    public void SetGameObjectToFillFullscreen(GameObject gameObject)
    {
        // Centres the object on the camera's x and y but keeps the object's own depth.
        Vector3 pos = cam.transform.position;
        pos.z = gameObject.transform.position.z;
        gameObject.transform.position = pos;

        // With orthographicSize 10 and _mainViewScale 5 the scale is 2, so an object sized for the
        // main view doubles to fill the current view.
        float xyScale = (cam.orthographicSize / _mainViewScale);
        gameObject.transform.SetXYScale(xyScale);
    }

    private void FocusOnMainScreen(float duration)
    {
        _state = State.World;
        GameManager.instance.sfxManager.StopSoundEffect("ZoomSkyAmbience");
        GameManager.instance.sfxManager.StopSoundEffect("ZoomLandAmbience");
        GameManager.instance.sfxManager.StopSoundEffect("ZoomSeaAmbience");
        // The y comes from the current _offset, not from _mainViewPos.y.
        MoveToPosition(new Vector3(_mainViewPos.x, _offset, _z), _mainViewScale, duration);
    }

    private void FocusOnBeast(UIBeast beast, bool withOffset, float duration)
    {
        _state = State.FocusOnBeast;
        Vector3 pos = new Vector3(beast.transform.position.x, beast.transform.position.y, _z);
        if (withOffset)
        {
            // The offset side follows the beast's facing, and tall beasts also get
            // _tallBeastOffset added; withOffset false centres on the beast itself.
            pos += beast.facing == UIBeast.Facing.Left ? _beastOffsetLeft : _beastOffsetRight;

            if (beast.beast.definition.isTall)
            {
                pos += _tallBeastOffset;
            }
        }
        MoveToPosition(pos, _beastFocusScale, duration);
    }

    private void FocusOnLegendary(Transform zoomTarget, float duration)
    {
        _state = State.FocusOnLegendary;
        MoveToPosition(new Vector3(zoomTarget.position.x, zoomTarget.position.y, _z), _legendaryEntranceScale, duration);
    }

    private void FocusOnAlberick(float duration)
    {
        _state = State.FocusOnAlberick;
        Transform alberickTransform = GameManager.instance.uiManager.uiWorld.alberickZoomTarget;
        MoveToPosition(new Vector3(alberickTransform.position.x, alberickTransform.position.y, _z), _alberickFocusScale, duration);
    }

    private void FocusOnGuardian(UIWorldGuardian guardian, float duration)
    {
        _state = State.FocusOnGuardian;
        Vector3 pos = new Vector3(guardian.transform.position.x, guardian.transform.position.y, _z);
        pos += _guardianOffset;
        MoveToPosition(pos, _guardianFocusScale, duration);
    }

    public bool IsIdle()
    {
        return !_lerping;
    }

    private void MoveToPosition(Vector3 endPosition, float endOrthSize, float duration)
    {
        // Stops any running lerp first so that only one coroutine writes the camera at a time.
        if (_lerpRoutine != null)
        {
            StopCoroutine(_lerpRoutine);
            _lerpRoutine = null;
            _lerping = false;
        }
        // Only an exact zero duration snaps; any other value starts a lerp.
        if (duration == 0f)
        {
            //Cut
            cam.orthographicSize = endOrthSize;
            transform.position = endPosition;
        }
        else
        {
            _lerping = true;
            _lerpRoutine = StartCoroutine(LerpToPosition(endPosition, endOrthSize, duration));
        }
    }

    private IEnumerator LerpToPosition(Vector3 endPosition, float endOrthSize, float duration)
    {
        // Start values are read when the coroutine begins, so a lerp that interrupts another
        // continues from wherever the camera stopped.
        float startOrthSize = cam.orthographicSize;
        Vector3 startPosition = transform.position;
        float lerpTime = 0f;
        while (lerpTime < duration)
        {
            lerpTime += Time.deltaTime;
            // The last step can push lerpTime past duration, but Mathf.Lerp clamps t to 1, so the
            // lerp lands exactly on the end values: with duration 0.5 and frames of 0.2, t runs
            // 0.4, 0.8, then 1.2, which is clamped to 1.
            cam.orthographicSize = Mathf.Lerp(startOrthSize, endOrthSize, lerpTime / duration);
            transform.position = Vector3.Lerp(startPosition, endPosition, lerpTime / duration);
            yield return null;
        }

        // IsIdle reports true from here on.
        _lerping = false;
    }
}
