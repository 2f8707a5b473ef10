/*
 * Plays the booby trap effect: the trap fades in with screenshake, then either flies to a target
 * beast and explodes or fades away. Activate sets the starting state and chains the tweens through
 * their end events. Update advances whichever ManualTweens are running and applies position, scale
 * and alpha. Explode hides the trap, shows the explosion and makes the beast extinct, and when the
 * explosion ends it takes the beast's pop off the score. Cancelling the UI hands all tweens to the
 * UI manager to change their durations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBoobyTrapEffect : MonoBehaviour 
{
    [Serializable]
    public struct BoobyTrapRendering
    {
        public SVGImporter.SVGRenderer renderer;
        public float alpha;
    }

    public GameObject _boobyTrap;
    public GameObject _explosion;

    public Transform _centrePiece1;
    public Transform _centrePiece2;
    public Transform _centrePiece3;

    public ManualTween _scaleTween;
    public ManualTween _fadeInTween;
    public ManualTween _fadeOutTween;
    public ManualTween _explosionTween;
    public List<BoobyTrapRendering> _boobyTrapRenderers;

    private const float MAX_SCREENSHAKE = 10f;

    /// <summary>
    /// Null when no beast is hit; the trap then fades out instead of flying and exploding.
    /// </summary>
    private Beast _maybeTargetBeast;
    private UIBeast _maybeUIBeast;
    private Vector3 _startPosition;
    private Vector3 _startScale;
    private bool _cardActivation;

    public void Activate(Beast maybeTargetBeast, UIBeast maybeUIBeast, bool cardActivation, float fadeInDuration, float scaleDuration, float fadeOutDuration, float explosionDuration)
    {
        GameManager.instance.uiManager.uiWorld.competitive.screenshake.enabled = true;
        GameManager.instance.uiManager.uiWorld.competitive.screenshake.magnitude = 3.33f;
        GameManager.instance.sfxManager.PlayDefinitionWithName("BoobyTrapArtefactScanned");
        _maybeTargetBeast = maybeTargetBeast;
        _maybeUIBeast = maybeUIBeast;
        // The start position and scale are the flight's origin and the size the fade-in settles
        // to.
        _startPosition = transform.localPosition;
        _startScale = transform.localScale;

        _cardActivation = cardActivation;

        // Non-card activations start three times larger and shrink back during the fade-in.
        if (!_cardActivation)
        {
            transform.localScale *= 3;
        }

        _boobyTrap.SetActive(true);

        foreach (BoobyTrapRendering boobyTrapRendering in _boobyTrapRenderers)
        {
            boobyTrapRendering.renderer.SetAlpha(boobyTrapRendering.alpha);
        }

      


        _fadeInTween.Start(fadeInDuration, 0, 1);
        // After fading in, the shake is reset and the trap flies to a beast if one was given;
        // otherwise it fades out.
        _fadeInTween.onTweenEndOnce += delegate ()
        {
            GameManager.instance.uiManager.uiWorld.competitive.screenshake.Reset();
            if (_maybeTargetBeast != null)
            {
                _scaleTween.Start(scaleDuration, 0, 1);
                GameManager.instance.sfxManager.PlayDefinitionWithName("BoobyTrapFlyToBeast");
            }
            else
            {
                _fadeOutTween.Start(fadeOutDuration, 0, 1);
            }
        };
        // Reaching the beast triggers the explosion.
        _scaleTween.onTweenEndOnce += delegate ()
        {
            Explode(explosionDuration);
        };

        _explosion.SetActive(false);
    }
 
    private void Start()
    {
        if (GameManager.instance != null)
        {
            // Subscribed once here and removed in OnDestroy.
            GameManager.instance.uiManager.onCancelUI += OnCancelUI;
        }
    }

    private void Update()
    {
        if (_scaleTween.running)
        {
            float valuePercent = _scaleTween.Update();

            // Flies from the start position to the local origin while the trap graphic shrinks
            // from the start x scale to 0.2; with a start scale of 1, halfway gives 0.6.
            transform.localPosition = Vector3.Lerp(_startPosition, Vector3.zero, valuePercent);

            float start = _startScale.x;
            float end = 0.2f;

            float value = Mathf.Lerp(start, end ,valuePercent);

            SetScale(_boobyTrap.transform, value, 1.0f);
        }
   
        if (_fadeInTween.running)
        {
            float valuePercent = _fadeInTween.Update();

            // Lerps from the current scale rather than a fixed start, so each frame closes part of
            // the remaining gap to _startScale.
            transform.localScale = Vector3.Lerp(transform.localScale, _startScale, valuePercent);
        }
     
        if (_fadeOutTween.running)
        {
            float valuePercent = _fadeOutTween.Update();

            foreach (BoobyTrapRendering boobyTrapRendering in _boobyTrapRenderers)
            {          
                // Each renderer fades with the tween but never rises above its configured alpha:
                // an alpha of 0.6 stays 0.6 until the tween passes 0.4, then follows 1 - t.
                boobyTrapRendering.renderer.SetAlpha(Mathf.Min(1-valuePercent, boobyTrapRendering.alpha));
            }

            if (_cardActivation)
            {
                // Card activations grow to three times the start scale while fading.
                transform.localScale = Vector3.Lerp(_startScale, _startScale * 3, valuePercent);         
            }
        }
        
        if (_explosionTween.running)
        {
            float valuePercent = _explosionTween.Update();

            // The explosion shrinks from 1.5 to 0 in x and y.
            SetScale(_explosion.transform, 1 - valuePercent, 1.5f);
        }
    }
    
    private void OnDestroy()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
        }
    }

    private void Explode(float explosionDuration)
    {
        _boobyTrap.SetActive(false);
        _explosion.SetActive(true);

        GameManager.instance.sfxManager.PlayDefinitionWithName("BoobyTrapExplosion", 1);

        _explosionTween.Start(explosionDuration, 0, 1);

        // Reached only through the scale tween, which starts only when a target beast was given.
        _maybeUIBeast.MakeExtinct();

        _explosionTween.onTweenEndOnce += delegate ()
        {
            if (_maybeTargetBeast != null)
            {
                // Takes the beast's pop off the score for its element.
                GameManager.instance.uiManager.UpdateScoreDisplayAndBeast(-_maybeTargetBeast.pop, _maybeTargetBeast.element, _maybeUIBeast, false, false, false);
                _maybeUIBeast.PuffSmoke();
            }
        };
    }

    private void SetScale(Transform item, float scale, float maxScale)
    {
        // x and y get scale times maxScale; for example, 0.5 and 1.5 give 0.75.
        item.localScale = item.localScale.WithXY(scale * maxScale, scale * maxScale);
    }

    private void OnCancelUI()
    {
        // All four tweens are passed on whether they are running or not.
        GameManager.instance.uiManager.ChangeDuration(_scaleTween);
        GameManager.instance.uiManager.ChangeDuration(_fadeOutTween);
        GameManager.instance.uiManager.ChangeDuration(_explosionTween);
        GameManager.instance.uiManager.ChangeDuration(_fadeInTween);
    }


}
