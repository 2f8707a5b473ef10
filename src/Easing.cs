/*
 * Maps progress through easing curves. In holds each curve's accelerating form, and EaseOut and
 * EaseInOut build their shapes from it by mirroring and halving. EasingEquations wraps two of
 * these as single-argument functions for ManualTween.
 */
using UnityEngine;

/// <summary>
/// Easing curves by EaseType: EaseIn follows the curve, EaseOut mirrors it, EaseInOut joins the two halves. Each maps
/// progress 0..1 to 0..1 (Back and Elastic overshoot in between).
/// </summary>
public static class Easing
{
    public enum EaseInOutType
    {
        EaseIn,
        EaseOut,
        EaseInOut
    }

    public static float EaseIn(float t, EaseType ease)
    {
        return In(Mathf.Clamp01(t), ease);
    }

    public static float EaseOut(float t, EaseType ease)
    {
        // Mirrors the curve. For Quad at t 0.25, In(0.75) is 0.5625, so the result is 0.4375.
        return 1f - In(1f - Mathf.Clamp01(t), ease);
    }

    public static float EaseInOut(float t, EaseType ease)
    {
        t = Mathf.Clamp01(t);
        // Each half runs the curve at double speed and half height, so t 0.5 gives 0.5 for curves
        // ending at 1.
        return t < 0.5f ? In(t * 2f, ease) * 0.5f : 1f - In(2f - t * 2f, ease) * 0.5f;
    }

    private static float In(float t, EaseType ease)
    {
        switch (ease) {
            case EaseType.Sine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case EaseType.Quad: return t * t;
            case EaseType.Cubic: return t * t * t;
            case EaseType.Quartic: return t * t * t * t;
            case EaseType.Quintic: return t * t * t * t * t;
            case EaseType.Circ: return 1f - Mathf.Sqrt(1f - t * t);
            // The in-form is BounceOut reflected, so bounces grow toward the end.
            case EaseType.Bounce: return 1f - BounceOut(1f - t);
            case EaseType.Back: return t * t * (2.70158f * t - 1.70158f);
            case EaseType.Elastic: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
            // Any other EaseType returns t unchanged.
            default: return t;
        }
    }

    private static float BounceOut(float t)
    {
        // Four parabolas meet at the bounce points; at t 1 the last branch gives 0.015625 +
        // 0.984375, exactly 1.
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}

/// <summary>
/// Easing equations that a ManualTween can be given, mapping progress 0..1.
/// </summary>
public static class EasingEquations
{
    /// <summary>
    /// Matches the Func&lt;float, float&gt; that ManualTween's constructor takes.
    /// </summary>
    public static float CubicEaseOut(float t)
    {
        return Easing.EaseOut(t, EaseType.Cubic);
    }

    public static float BackEaseOut(float t)
    {
        return Easing.EaseOut(t, EaseType.Back);
    }
}
