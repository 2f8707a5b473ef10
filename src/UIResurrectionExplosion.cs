/*
 * Animates two discs and a particle burst: Appear grows them in, Pulse briefly enlarges them, and
 * Disappear pulses, then runs a final tween before deactivating the object. Three tweens share one
 * scale setter, and Update lets appear take priority over pulse and pulse over disappear, so only
 * one writes the scale each frame. Scales are multiples of each disc's x scale, captured in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIResurrectionExplosion : MonoBehaviour
{
    public Transform _disc1;
    public Transform _disc2;
    public ParticleSystem _particleSystem;
    
    public ManualTween _appearTween;
    public ManualTween _pulseTween;
    public ManualTween _disappearTween;

    private float _disc1BaseScale;
    private float _disc2BaseScale;

    public void Appear()
    {
        gameObject.SetActive(true);
        SetScale(0);
        _appearTween.Start(0.2f, 0f, 1f);
        _pulseTween.Cancel(false);
        _disappearTween.Cancel(false);
        _particleSystem.Play();
    }

    public void Pulse()
    {
        _pulseTween.Start(0.2f, 0f, 1f);
        _appearTween.Cancel(false);
        _disappearTween.Cancel(false);
        _particleSystem.Play();
    }

    public void Disappear()
    {
        _pulseTween.Start(0.2f, 0f, 1f);
        // The disappear tween is chained onto the end of the pulse, and deactivation onto the end
        // of the disappear tween.
        _pulseTween.onTweenEndOnce += () =>
        {
            _disappearTween.onTweenEndOnce += () =>
            {
                gameObject.SetActive(false);
            };
            _disappearTween.Start(0.6f, 0f, 1f);
        };
        _appearTween.Cancel(false);
        _particleSystem.Play();
    }

    void Awake()
    {
        _disc1BaseScale = _disc1.localScale.x;
        _disc2BaseScale = _disc2.localScale.x;
    }

    void OnEnable()
    {
        SetScale(0);
    }
    
    void Update()
    {
        if (_appearTween.running)
        {
            SetScale(_appearTween.Update());
        }
        else if (_pulseTween.running)
        {
            // Pulse values sit on top of full size, so t = 0.5 gives 1.5 times the base scale.
            SetScale(1+_pulseTween.Update());
        }
        else if (_disappearTween.running)
        {
            SetScale(_disappearTween.Update());
        }
    }

    void SetScale(float scale)
    {
        // z is fixed at 1; with a base of 2 and a scale of 0.5, x and y become 1.
        Vector3 disc1Scale = new Vector3(scale * _disc1BaseScale, scale * _disc1BaseScale, 1f);
        Vector3 disc2Scale = new Vector3(scale * _disc2BaseScale, scale * _disc2BaseScale, 1f);
        _disc1.localScale = disc1Scale;
        _disc2.localScale = disc2Scale;
    }
}
