using SVGImporter;
using UnityEngine;

/// <summary>
/// Note: current implementation only looks good when the flash is green. Use it with caution for other colors and modify as needed.
/// </summary>
public class UIFullscreenFlash : MonoBehaviour
{
    public float _fadeOutDuration = 0.44f;
    public ManualTween _fadeOutTween;
    public SVGRenderer _flash;

    /// <summary>
    /// Idle means hidden, FadingOut means the tween drives alpha each frame, UnderDirectControl
    /// means only SetDirectControlAlpha changes alpha.
    /// </summary>
    public State _state = State.Idle;

    public enum State
    {
        Idle,
        FadingOut,
        UnderDirectControl,
    }

    /// <summary>
    /// Hides the flash and zeroes alpha so a later show starts invisible.
    /// </summary>
    public void Reset()
    {
        gameObject.SetActive(false);

        _state = State.Idle;

        _flash.SetAlpha(0);
    }

    public void SetUnderDirectControl()
    {
        gameObject.SetActive(true);

        _state = State.UnderDirectControl;
    }

    public void SetFadingOut()
    {
        gameObject.SetActive(true);

        _state = State.FadingOut;

        // The tween runs from 1 to 0 and its value is applied as alpha, over the duration passed
        // through the UI manager's T.
        _fadeOutTween.Start(GameManager.instance.uiManager.T(_fadeOutDuration), 1, 0);
        // Subscribed once per fade, so each call's handler fires a single time at the end.
        _fadeOutTween.onTweenEndOnce += OnFadingOutTweenEnd;
    }

    public void SetDirectControlAlpha(float alpha)
    {
        // Ignored unless the flash was first put under direct control, so a running fade is not
        // overridden.
        if (_state == State.UnderDirectControl)
        {
            _flash.SetAlpha(alpha);
        }
    }

    private void Update()
    {
        if (_state == State.FadingOut)
        {
            var alpha = _fadeOutTween.Update();
            _flash.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// Returns to Idle and hides once the fade tween finishes.
    /// </summary>
    private void OnFadingOutTweenEnd()
    {
        gameObject.SetActive(false);

        _state = State.Idle;
    }
}
