/*
 * Moves the world camera and several overlay layers between four vertical zones, driven by a set
 * of requested camera targets. Callers add or remove targets; each change works out the zone of
 * the highest-priority target before and after, and only a change of zone starts a move. A move
 * records the current heights as start values, picks end heights for the new zone and runs one
 * shared 0-to-1 tween. Update lerps the camera offset and the miracle holder, parallax clouds and
 * tutorial clippy heights with that tween value, and freezes it while flow is paused outside
 * competitive play. A timer can add the Constellation target after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class UICameraManager : MonoBehaviour
{
    /// <summary>
    /// Targets callers can request. World is not in the priority list, so it behaves like having no
    /// target at all.
    /// </summary>
    public enum CameraTarget
    {
        CompetitiveCollapse,
        WorldCardSequence,
        CardCaveSequence,
        ArtefactSequence,
        DrawUp,
        CardArea,
        Constellation,
        World,
        DeepSpace,
    }
    
    /// <summary>
    /// Resting places of the camera; several targets share one zone, so adding a target does not
    /// always move the camera.
    /// </summary>
    enum CameraZone
    {
        DeepSpace,
        Constellation,
        World,
        CardCave
    }

    /// <summary>
    /// Built in the static constructor; earlier entries win in GetTopTarget.
    /// </summary>
    static readonly ReadOnlyCollection<CameraTarget> CAMERA_TARGET_PRIORITIES;
    
    public WorldCamera _worldCamera;
    
    public ManualTimer _constellationCameraTargetTimer;
    public ManualTween _worldOffsetTween;

    public float _coopWorldLowHeight;
    public float _competitiveWorldLowHeight;
    public float _worldDefaultHeight;
    public float _worldHighHeight;
    public float _deepSpaceHeight;
    
    public float _miracleLowHeight;
    public float _miracleHighHeight;
    
    public float _parallaxCloudsLowHeight;
    public float _parallaxCloudsHighHeight;
    
    public float _clippyLowHeight;
    public float _clippyHighHeight;

    /// <summary>
    /// Zone the current tween is heading to, or null when no move is pending.
    /// </summary>
    CameraZone? _maybeTargetZone;
    /// <summary>
    /// Zone the camera rests in, or null while a tween is under way.
    /// </summary>
    CameraZone? _maybeCurrentZone;
    /// <summary>
    /// Start and end values for each layer, lerped together by the single _worldOffsetTween value.
    /// </summary>
    float _worldStartTweenHeight;
    float _worldEndTweenHeight;
    float _miraclesStartTweenHeight;
    float _miraclesEndTweenHeight;
    float _parallaxCloudsStartTweenHeight;
    float _parallaxCloudsEndTweenHeight;
    float _clippyStartTweenHeight;
    float _clippyEndTweenHeight;
    
    public event OnMoveToNewTarget onMoveToNewTarget;
    
    public delegate void OnMoveToNewTarget(CameraTarget cameraTarget, float duration);

    public UIManager _uiManager;
    public HashSet<CameraTarget> _cameraTargets;

    public float miracleHighHeight => _miracleHighHeight;
    public float worldDefaultHeight => _worldDefaultHeight;

    /// <summary>
    /// Snaps straight to the World zone with no tween: targets, tween and timer are cleared, and
    /// each layer is placed at the same heights SetEndHeightsForZone gives World.
    /// </summary>
    public void ResetCameraOnResetGame()
    {
        _maybeCurrentZone = CameraZone.World;
        _maybeTargetZone = null;
        _cameraTargets.Clear();
        _worldOffsetTween.Cancel();
        _constellationCameraTargetTimer.Cancel();
        _worldCamera.offset = _worldDefaultHeight;
        _worldCamera.CutToMainScreen();
        _uiManager.uiWorld.miracleHolder.transform.localPosition = new Vector3(_uiManager.uiWorld.miracleHolder.transform.localPosition.x, _miracleHighHeight, _uiManager.uiWorld.miracleHolder.transform.localPosition.z);
        if (_uiManager.uiWorld.parallaxClouds != null)
        {
            _uiManager.uiWorld.parallaxClouds.transform.localPosition = new Vector3(_uiManager.uiWorld.parallaxClouds.transform.localPosition.x, _parallaxCloudsHighHeight, _uiManager.uiWorld.parallaxClouds.transform.localPosition.z);
        }
        tutorialOverlay.clippy.transform.localPosition = new Vector3(tutorialOverlay.clippy.transform.localPosition.x, _clippyHighHeight, tutorialOverlay.clippy.transform.localPosition.z);
    }
    
    /// <summary>
    /// Retimes a running move only; unlike the add and remove calls, this duration is not passed
    /// through T.
    /// </summary>
    public void ChangeTweenDuration(float duration)
    {
        if (_worldOffsetTween.running) _worldOffsetTween.ChangeDuration(duration);
    }

    /// <summary>
    /// Arms the timer with the delay passed through T; when it ends, the attached handler calls
    /// AddCameraTarget for Constellation with the given move duration.
    /// </summary>
    public void AddConstellationCameraTargetOnDelay(float duration, float delay)
    {
        _constellationCameraTargetTimer.running = true;
        _constellationCameraTargetTimer.startTime = Time.time;
        _constellationCameraTargetTimer.duration = T(delay);
        _constellationCameraTargetTimer.onTimerEndOnce += () => AddCameraTarget(CameraTarget.Constellation, duration);
    }
    
    /// <summary>
    /// Returns a WaitForTween only when the set change moves the camera, otherwise null. Adding a
    /// target already in the set leaves the HashSet and the zone unchanged, so it returns null.
    /// </summary>
    public WaitForTween AddCameraTarget(CameraTarget cameraTarget, float duration)
    {
        var oldCameraZone = GetCameraZoneForTopTarget();
        _cameraTargets.Add(cameraTarget);
        var newCameraZone = GetCameraZoneForTopTarget();
        
        if (oldCameraZone != newCameraZone)
        {
            return MoveToNewZone(newCameraZone, T(duration));
        }
        
        return null;
    }
    
    /// <summary>
    /// Cancelling the pending timer stops a delayed Constellation add from bringing the target back
    /// after it was removed.
    /// </summary>
    public WaitForTween RemoveCameraTarget(CameraTarget cameraTarget, float duration)
    {
        var oldCameraZone = GetCameraZoneForTopTarget();
        _cameraTargets.Remove(cameraTarget);
        
        if (_constellationCameraTargetTimer.running && cameraTarget == CameraTarget.Constellation) _constellationCameraTargetTimer.Cancel();
        
        var newCameraZone = GetCameraZoneForTopTarget();
        
        if (oldCameraZone != newCameraZone)
        {
            return MoveToNewZone(newCameraZone, T(duration));
        }
        
        return null;
    }

    private void Awake()
    {
        _cameraTargets = new HashSet<CameraTarget>();
    }
    
    /// <summary>
    /// While flow is paused in non-competitive play, both start times move forward by the frame
    /// time, so time minus start stays fixed and the tween and timer hold still.
    /// </summary>
    void Update()
    {
        if (GameManager.instance.pauseFlow && !GameManager.instance.competitive)
        {
            _worldOffsetTween.startTime += Time.deltaTime;
            _constellationCameraTargetTimer.startTime += Time.deltaTime;
        }
        else if (_worldOffsetTween.running)
        {
            // Example: the camera rests in World and Constellation is added, then removed before
            // this runs; the target is World again, equal to the current zone, so the tween is
            // dropped instead of played.
            if (_maybeTargetZone == _maybeCurrentZone)
            {
                _worldOffsetTween.Cancel();
                _maybeTargetZone = null;
            }
            else
            {
                // Cleared while moving, so a new move started mid-tween compares a non-null target
                // with null and keeps running.
                _maybeCurrentZone = null;
                
                float offsetTweenValue = _worldOffsetTween.Update(Time.time);
                
                _worldCamera.offset = Mathf.Lerp(_worldStartTweenHeight, _worldEndTweenHeight, offsetTweenValue);
                float miracleHeight = Mathf.Lerp(_miraclesStartTweenHeight, _miraclesEndTweenHeight, offsetTweenValue);
                _uiManager.uiWorld.miracleHolder.transform.localPosition = new Vector3(_uiManager.uiWorld.miracleHolder.transform.localPosition.x, miracleHeight, _uiManager.uiWorld.miracleHolder.transform.localPosition.z);
                float parallaxCloudsHeight = Mathf.Lerp(_parallaxCloudsStartTweenHeight, _parallaxCloudsEndTweenHeight, offsetTweenValue);
                if (_uiManager.uiWorld.parallaxClouds != null)
                {
                    _uiManager.uiWorld.parallaxClouds.transform.localPosition = new Vector3(_uiManager.uiWorld.parallaxClouds.transform.localPosition.x, parallaxCloudsHeight, _uiManager.uiWorld.parallaxClouds.transform.localPosition.z);
                }
                float clippyHeight = Mathf.Lerp(_clippyStartTweenHeight, _clippyEndTweenHeight, offsetTweenValue);
                tutorialOverlay.clippy.transform.localPosition = new Vector3(tutorialOverlay.clippy.transform.localPosition.x, clippyHeight, tutorialOverlay.clippy.transform.localPosition.z);

                // The tween finished on this update, so the target becomes the resting zone.
                if (!_worldOffsetTween.running)
                {
                    _maybeCurrentZone = _maybeTargetZone;
                    _maybeTargetZone = null;
                }
            }
        }

        if (_constellationCameraTargetTimer.running)
        {
            // When showable events are being skipped, the delay is zeroed so the timer can finish
            // on this update.
            if (_uiManager.skippingShowableEvents) _constellationCameraTargetTimer.duration.duration = 0;
            
            _constellationCameraTargetTimer.Update(Time.time);
        }
    }

    /// <summary>
    /// True only when no zone move and no delayed Constellation add are pending.
    /// </summary>
    public bool IsIdle() => !_worldOffsetTween.running && !_constellationCameraTargetTimer.running;

    /// <summary>
    /// Listeners get the new top target and the already scaled duration. Start heights come from
    /// where the layers are now, so a move that interrupts another continues from mid-air without a
    /// jump.
    /// </summary>
    WaitForTween MoveToNewZone(CameraZone cameraZone, float duration)
    {
        if (onMoveToNewTarget != null) onMoveToNewTarget(GetTopTarget(), duration);
        
        _maybeTargetZone = cameraZone;
        SetStartHeights();
        SetEndHeightsForZone(cameraZone);
        _worldOffsetTween.Start(duration, 0, 1);
        
        // Constellation and CardCave moves cancel the skip UI once the tween ends. Constellation
        // is switched on when heading up and off only when going to DeepSpace.
        if (cameraZone == CameraZone.Constellation)
        {
            _worldOffsetTween.onTweenEndOnce += () => _uiManager.CancelSkipUI();
            _uiManager.uiWorld.constellation.gameObject.SetActive(true);
            GameManager.instance.sfxManager.PlayDefinitionWithName("MoveToSky", 1.0f);
        } 
        else if (cameraZone == CameraZone.CardCave)
        {
            _worldOffsetTween.onTweenEndOnce += () => _uiManager.CancelSkipUI();
        } 
        else if (cameraZone == CameraZone.World)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("MoveDownFromSky", 1.0f);
        }
        else if (cameraZone == CameraZone.DeepSpace)
        {
            _uiManager.uiWorld.constellation.gameObject.SetActive(false);
        }

        return new WaitForTween(_worldOffsetTween);
    }

    /// <summary>
    /// CardCave and DeepSpace set only the camera end height; the miracle, cloud and clippy end
    /// values keep whatever the last World or Constellation move assigned.
    /// </summary>
    void SetEndHeightsForZone(CameraZone cameraZone)
    {
        switch (cameraZone)
        {
            case CameraZone.World:
                _worldEndTweenHeight = _worldDefaultHeight;
                _miraclesEndTweenHeight = _miracleHighHeight;
                _parallaxCloudsEndTweenHeight = _parallaxCloudsHighHeight;
                _clippyEndTweenHeight = _clippyHighHeight;
                break;
            case CameraZone.Constellation:
                // Competitive and co-op play use different low camera heights for the
                // constellation view.
                _worldEndTweenHeight = GameManager.instance.competitive ? _competitiveWorldLowHeight : _coopWorldLowHeight;
                _miraclesEndTweenHeight = _miracleLowHeight;
                _parallaxCloudsEndTweenHeight = _parallaxCloudsLowHeight;
                _clippyEndTweenHeight = _clippyLowHeight;
                break;
            case CameraZone.CardCave:
                _worldEndTweenHeight = _worldHighHeight;
                break;
            case CameraZone.DeepSpace:
                _worldEndTweenHeight = _deepSpaceHeight;
                break;
            default:
                throw new ArgumentException();
        }
    }

    /// <summary>
    /// Reads the camera offset and each overlay's local y; the cloud start value is left unchanged
    /// when there are no parallax clouds.
    /// </summary>
    void SetStartHeights()
    {
        _worldStartTweenHeight = _worldCamera.offset;
        _miraclesStartTweenHeight = _uiManager.uiWorld.miracleHolder.transform.localPosition.y;
        _clippyStartTweenHeight = tutorialOverlay.clippy.transform.localPosition.y;
        if (_uiManager.uiWorld.parallaxClouds != null)
        {
            _parallaxCloudsStartTweenHeight = _uiManager.uiWorld.parallaxClouds.localPosition.y;
        }
        
        _worldStartTweenHeight = _worldCamera.offset;
        _miraclesStartTweenHeight = _uiManager.uiWorld.miracleHolder.transform.localPosition.y;
        _clippyStartTweenHeight = tutorialOverlay.clippy.transform.localPosition.y;
        if (_uiManager.uiWorld.parallaxClouds != null)
        {
            _parallaxCloudsStartTweenHeight = _uiManager.uiWorld.parallaxClouds.localPosition.y;
        }
    }
    
    /// <summary>
    /// Example: with {DrawUp, Constellation}, DrawUp comes first in the list and is returned; with
    /// an empty set, World is returned.
    /// </summary>
    CameraTarget GetTopTarget()
    {
        foreach (var cameraTarget in CAMERA_TARGET_PRIORITIES)
        {
            if (_cameraTargets.Contains(cameraTarget)) return cameraTarget;
        }
        return CameraTarget.World;
    }

    static UICameraManager()
    {
        var list = new List<CameraTarget>();
        list.Add(CameraTarget.CompetitiveCollapse);
        list.Add(CameraTarget.WorldCardSequence);
        list.Add(CameraTarget.CardCaveSequence);
        list.Add(CameraTarget.DeepSpace);
        list.Add(CameraTarget.ArtefactSequence);
        list.Add(CameraTarget.DrawUp);
        list.Add(CameraTarget.CardArea);
        list.Add(CameraTarget.Constellation);
        CAMERA_TARGET_PRIORITIES = list.AsReadOnly();
    }

    float T(float t) => _uiManager.T(t);
    UITutorialOverlay tutorialOverlay => _uiManager.tutorialOverlay;

    /// <summary>
    /// Example: with {ArtefactSequence, Constellation}, the top target is ArtefactSequence, which
    /// normally maps to World, but the first check keeps the camera on the constellation.
    /// </summary>
    CameraZone GetCameraZoneForTopTarget()
    {
        var topTarget = GetTopTarget();

        if (topTarget == CameraTarget.ArtefactSequence && _cameraTargets.Contains(CameraTarget.Constellation)) return CameraZone.Constellation;

        switch (topTarget)
        {
            case CameraTarget.CompetitiveCollapse:
            case CameraTarget.WorldCardSequence:
            case CameraTarget.ArtefactSequence:
            case CameraTarget.DrawUp:
            case CameraTarget.World:
                return CameraZone.World;
            case CameraTarget.Constellation:
                return CameraZone.Constellation;
            case CameraTarget.CardCaveSequence:
            case CameraTarget.CardArea:
                return CameraZone.CardCave;
            case CameraTarget.DeepSpace:
                return CameraZone.DeepSpace;
            default:
                throw new ArgumentException();
        }
    }
}
