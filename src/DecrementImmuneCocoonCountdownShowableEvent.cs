/*
 * Shows one tick of a beast's cocoon countdown inside the base focus sequence. Ticking is paused,
 * the cocoon shakes, and the countdown drops over T(2). After a half-step pause, ticking is
 * switched back on. Each wait matches the duration given to its animation, so the steps never
 * overlap.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class DecrementImmuneCocoonCountdownShowableEvent : BaseFocusCardEffectShowableEvent
{
    public DecrementImmuneCocoonCountdownShowableEvent(UIBeast uiBeast) : base(uiBeast)
    {
    }

    protected override IEnumerator OnFocus(UIManager uiManager, SfxManager sfxManager)
    {
        _uiBeast.immuneCocoon.SetTicking(false);

        float shakeDuration = uiManager.T(0.5f);
        _uiBeast.immuneCocoon.Shake(sfxManager, shakeDuration);
        yield return new Delay(shakeDuration);

        float decrementDuration = uiManager.T(2f);
        _uiBeast.immuneCocoon.DecrementCountdown(sfxManager, decrementDuration);
        yield return new Delay(decrementDuration);

        yield return new Delay(uiManager.T(0.5f));

        _uiBeast.immuneCocoon.SetTicking(true);
        yield return new Delay(uiManager.T(0.3f));
    }
}
