/*
 * Drives one falling fireball from a random point above a target beast down onto it, then plays
 * either an explosion or a cancel shrink before the object removes itself. Init sets the start and
 * end points, random spins and a countdown label, and places the ball at its start. The caller
 * then moves it with UpdatePosition and finally calls Explode or Cancel, which switch the state
 * and start tweens. Update advances every running tween each frame and destroys the object once
 * the state has left Falling, no tween is running and no particles remain.
 */
using UnityEngine;

public class CollapseFireball : MonoBehaviour
{
    public enum State
    {
        Falling,
        Exploding,
        Cancelling
    }

    public Rotate _innerRotate;
    public Rotate _outerRotate;
    public SVGImporter.SVGRenderer _explosion;
    public Rotate _explosionRotate;
    public ParticleSystem _particleSystem;
    public TMPro.TextMeshPro _text;

    public Transform _cancelScaleContainer;
    
    public float _startHeight;
    public float _minInnerRotationSpeed;
    public float _maxInnerRotationSpeed;
    public float _outerRotationSpeedMultiplier;
    public float _minTextAngle;
    public float _maxTextAngle;
    public float _minExplosionRotationSpeed;
    public float _maxExplosionRotationSpeed;
    public float _explosionDuration;
    public ManualTween _explosionScaleTween;
    public ManualTween _explosionAlphaTween;
    public float _textMaxScale;
    public ManualTween _textScaleIncreaseTween;
    public ManualTween _textAlphaTween;
    public ManualTween _ballScaleTween;
    public float _cancelDuration;
    public ManualTween _cancelScaleTween;
    
    [Header("Internal")]
    public State _state;

    private Vector3 _startPosition;
    private Vector3 _endPosition;

    /// <summary>
    /// The end point takes the target's x and y but keeps the fireball's own z, and the start sits
    /// up to 100 units to either side at _startHeight. The label counts down: with totalSteps 3, a
    /// step whose damageTime is 1 shows "3" and one whose damageTime is 3 shows "1".
    /// </summary>
    public void Init(CompetitiveDamageStep step, int totalSteps)
    {
        _state = State.Falling;
        var targetTransform = step.targetUIBeast.transform;
        _endPosition = targetTransform.position.WithZ(transform.position.z);
        _startPosition = new Vector3(_endPosition.x + Random.Range(-100f, 100f), _startHeight, _endPosition.z);
        _text.text = (1 + totalSteps - step.damageTime).ToString();
        var innerRotationSpeed = Random.Range(_minInnerRotationSpeed, _maxInnerRotationSpeed) * (Random.value < 0.5f ? -1f : 1f);
        _innerRotate.rotPerSec = innerRotationSpeed;
        // The outer ring's speed is derived from the inner one's, random sign included, so the
        // multiplier sets how the two rings relate.
        var outerRotationSpeed = innerRotationSpeed * _outerRotationSpeedMultiplier;
        _outerRotate.rotPerSec = outerRotationSpeed;
        var textAngle = Random.Range(_minTextAngle, _maxTextAngle) * (Random.value < 0.5f ? -1f : 1f);
        _text.transform.eulerAngles = new Vector3(0f, 0f, textAngle);
        transform.position = _startPosition;
    }

    /// <summary>
    /// unitPos 0 is the start point and 1 the target; Vector3.Lerp clamps values outside that
    /// range.
    /// </summary>
    public void UpdatePosition(float unitPos)
    {
        transform.position = Vector3.Lerp(_startPosition, _endPosition, unitPos);
    }

    /// <summary>
    /// All five explosion tweens share _explosionDuration, so they finish together. Stopping the
    /// particle system lets live particles die out, and Update waits for them before destroying.
    /// </summary>
    public void Explode()
    {
        _state = State.Exploding;
        _explosion.gameObject.SetActive(true);
        var explosionRotationSpeed = Random.Range(_minExplosionRotationSpeed, _maxExplosionRotationSpeed) * (Random.value < 0.5f ? -1f : 1f);
        _explosionRotate.rotPerSec = explosionRotationSpeed;
        _explosionScaleTween.Start(_explosionDuration, 0f, 1f);
        _explosionAlphaTween.Start(_explosionDuration, 0f, 1f);
        _textAlphaTween.Start(_explosionDuration, 0f, 1f);
        _textScaleIncreaseTween.Start(_explosionDuration, 0f, 1f);
        _ballScaleTween.Start(_explosionDuration, 0f, 1f);
        _particleSystem.Stop();
    }

    public void Cancel()
    {
        _state = State.Cancelling;
        _cancelScaleTween.Start(_cancelDuration, 0f, 1f);
        _particleSystem.Stop();
    }

    /// <summary>
    /// Each running tween is stepped once per frame and its value written to one visual.
    /// </summary>
    private void Update()
    {
        if (_explosionScaleTween.running)
        {
            var e = _explosionScaleTween.Update();
            _explosion.transform.SetXYScale(e);
        }
        
        if (_explosionAlphaTween.running)
        {
            var e = _explosionAlphaTween.Update();
            _explosion.SetAlpha(e);
        }

        if (_textScaleIncreaseTween.running)
        {
            var e = _textScaleIncreaseTween.Update();
            // The tween value 0..1 is mapped onto scale 1.._textMaxScale; with max 2 and e 0.5 the
            // text is scaled to 1.5.
            _text.transform.SetXYScale(Mathf.Lerp(1f, _textMaxScale, e));
        }

        if (_textAlphaTween.running)
        {
            var e = _textAlphaTween.Update();
            _text.alpha = e;
        }

        if (_ballScaleTween.running)
        {
            var e = _ballScaleTween.Update();
            _innerRotate.transform.SetXYScale(e);
            _outerRotate.transform.SetXYScale(e);
        }
        
        if (_cancelScaleTween.running)
        {
            var e = _cancelScaleTween.Update();
            _cancelScaleContainer.SetXYScale(e);
        }

        // A ball still in Falling is never destroyed here, even with no tweens running, so it
        // stays until Explode or Cancel is called.
        if (_state != State.Falling
            && !_explosionScaleTween.running
            && !_explosionAlphaTween.running
            && !_textScaleIncreaseTween.running
            && !_textAlphaTween.running
            && !_ballScaleTween.running
            && !_cancelScaleTween.running
            && _particleSystem.particleCount == 0)
        {
            Destroy(gameObject);
        }
    }
}
