/*
 * Animates a prompt: on enable it scales in over _appearDuration, and each frame it can rock the
 * object about its z axis and pulse its scale, with both loops switched on and timed by
 * ApplyRemoteConfiguration. Three ManualTweens each run from 0 to 1. Update restarts the rotation
 * and pulse tweens whenever they stop so they loop, then folds all three values into one local
 * rotation and one scale factor.
 */
using UnityEngine;

public class OutboundPromptJiggle : MonoBehaviour
{
    public float _appearDuration;
    public float _maxAppearScale;
    public float _maxPulseScale;
    public ManualTween _appearTween;
    public ManualTween _rotationTween;
    public ManualTween _pulseTween;

    /// <summary>
    /// Copied from the remote configuration; until ApplyRemoteConfiguration runs they hold false
    /// and 0, so neither rocking nor pulsing is applied.
    /// </summary>
    private bool _rotate;
    private float _rotationCycleDuration;
    private float _rotationArc;
    
    private bool _pulse;
    private float _pulseCycleDuration;

    public void ApplyRemoteConfiguration(RemoteConfigurationManager.OutboundPromptPulseConfiguration pulseConfiguration)
    {
        _rotate = pulseConfiguration.rotate;
        _rotationCycleDuration = pulseConfiguration.rotationCycleDuration;
        _rotationArc = pulseConfiguration.rotationArc;
        
        _pulse = pulseConfiguration.pulse;
        _pulseCycleDuration = pulseConfiguration.pulseCycleDuration;
        
        // Starts the enabled loops at once rather than waiting for Update to notice a stopped
        // tween on the next frame.
        if (_rotate)
        {
            _rotationTween.Start(_rotationCycleDuration, 0, 1);
        }

        if (_pulse)
        {
            _pulseTween.Start(_pulseCycleDuration, 0, 1);
        }
    }
    
    private void OnEnable()
    {
        _appearTween.Start(_appearDuration, 0, 1);
    }

    void Update()
    {
        // Restarted even when _rotate or _pulse is false; the values computed below then fall back
        // to angle 0 and scale 1.
        if (!_rotationTween.running)
        {
            _rotationTween.Start(_rotationCycleDuration, 0, 1);
        }
        
        if (!_pulseTween.running)
        {
            _pulseTween.Start(_pulseCycleDuration, 0, 1);
        }
        
        // The appear factor is 1 once the appear tween has stopped; while it runs the factor
        // climbs from 0 towards _maxAppearScale.
        float appearT = 1;
        if (_appearTween.running)
        {
            float t = _appearTween.Update();
            appearT = Mathf.Lerp(0, _maxAppearScale, t);
        }
        
        float rotationT = _rotationTween.Update();
        // The swing is centred on zero: _rotationArc 20 goes from -10 degrees at t 0 to +10 at t
        // 1, and the restarted tween then starts again from -10.
        float rotationAngle = _rotate ? Mathf.Lerp(-_rotationArc * 0.5f, _rotationArc * 0.5f, rotationT) : 0f;
        transform.localRotation = Quaternion.AngleAxis(rotationAngle, Vector3.forward);

        float pulseT = _pulseTween.Update();
        float pulseScale = _pulse ? Mathf.Lerp(1f, _maxPulseScale, pulseT) : 1f;
        
        // Pulse and appear multiply, so pulse 1.2 at appear t 0.5 with _maxAppearScale 1 gives a
        // factor of 0.6.
        transform.SetScale(pulseScale * appearT);
    }
}
