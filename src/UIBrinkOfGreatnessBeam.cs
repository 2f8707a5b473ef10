/*
 * Animates a beam and spotlight over a beast as layers that grow and fade one after another on a
 * single 0-1 ManualTween. AnimateShow places the effect at the beast, zeroes every layer and
 * starts the tween, and AnimateHide reruns the tween with the values inverted. Cancelling the UI
 * passes the tween to the UI manager's ChangeDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UIBrinkOfGreatnessBeam : MonoBehaviour 
{
  #region Editor Fields

    public List<SVGImage> _beamLayers;
    public List<SVGImage> _spotlightLayers;

    public ManualTween _tween;
    public AnimationCurve _beamLayerAnimationCurve;
    public float _beamLayerAnimationDuration;

    #endregion

    public enum State { Showing, Hiding }

    private UIManager _uiManager;
    public State _state;

    public void AnimateShow(UIManager uiManager, UIBeast uiBeast, float duration)
    {
        _uiManager = uiManager;
        _uiManager.onCancelUI += OnCancelUI;
        transform.position = uiBeast.transform.position;
        _tween.Start(duration, 0, 1);
        foreach (SVGImage image in _beamLayers)
        {
            image.SetAlpha(0);
        }
        foreach (SVGImage image in _spotlightLayers)
        {
            image.SetAlpha(0);
        }
        _state = State.Showing;
    }

    public void AnimateHide(float duration)
    {
        _tween.Start(duration, 0, 1);
        _state = State.Hiding;
    }

    private void Update()
    {
        if (_tween.running == true)
        {
            float currentTime = _tween.Update();
            float remainingTimeForShift = 1 - _beamLayerAnimationDuration;
            for (int layer = 0; layer < _beamLayers.Count; layer++)
            {
                // Start offsets spread evenly from 0 to 1 minus the layer duration. With 3 layers
                // and a duration of 0.5 they are 0, 0.25 and 0.5, so at t 0.5 the layers sit at 1,
                // 0.5 and 0 of their curves.
                float animationOffset = Mathf.Lerp(0, remainingTimeForShift, (float)layer / (float)(_beamLayers.Count - 1));
                float scale = _beamLayerAnimationCurve.Evaluate(Mathf.Clamp01((currentTime - animationOffset) / _beamLayerAnimationDuration));
                if (_state == State.Hiding)
                {
                    scale = (1.0f - scale);
                }
                // Layer 0 drives the last list entry, so the list animates from its end;
                // spotlights share the same stagger for as many layers as they have.
                SVGImage _beamLayer = _beamLayers[(_beamLayers.Count - 1) - layer];
                _beamLayer.SetAlpha(scale);
                // Alpha and horizontal scale take the same value, while y and z stay 1.
                _beamLayer.transform.localScale = new Vector3(scale, 1, 1);
                if (layer < _spotlightLayers.Count)
                {
                    SVGImage _spotlightLayer = _spotlightLayers[(_spotlightLayers.Count - 1) - layer];
                    _spotlightLayer.SetAlpha(scale);
                    _spotlightLayer.transform.localScale = new Vector3(scale, 1, 1);
                }
            }
        }
    }

    private void OnDestroy()
    {
        _uiManager.onCancelUI -= OnCancelUI;
    }

    private void OnCancelUI()
    {
        _uiManager.ChangeDuration(_tween);
    }
}
