/*
 * Animates one tick of a beast's hex countdown while the base focus event has that beast in focus.
 * The countdown decrements over T(1.0), holds, and then resumes ticking.
 */
using System.Collections;
using static BeastModel;
using UnityEngine;

[System.Serializable]
public class DecrementTheHexCountdownShowableEvent : BaseFocusCardEffectShowableEvent
{
    public DecrementTheHexCountdownShowableEvent(UIBeast uiBeast)
        : base(uiBeast)
    {
    }
    
    protected override IEnumerator OnFocus(UIManager uiManager, SfxManager sfxManager)
    {
        float duration = uiManager.T(1.0f);
        // Ticking is paused while the number decrements and only resumes after a further T(0.5)
        // hold.
        _uiBeast.theHexCountdown.SetTicking(false);
        _uiBeast.theHexCountdown.DecrementCountdown(sfxManager, duration);
        yield return new Delay(duration);

        yield return new Delay(uiManager.T(0.5f));
        _uiBeast.theHexCountdown.SetTicking(true);

        yield return new Delay(uiManager.T(0.3f));
    }
}
