/*
 * A card effect that focuses on one beast. Play hides the scan-select sprite, runs FocusOnBeast,
 * which in turn runs the subclass's OnFocus, and then snaps the sprite back to a beast and shows
 * it. Subclasses only supply OnFocus and the beast to focus on.
 */
using System;
using System.Collections;

[Serializable]
public abstract class BaseFocusCardEffectShowableEvent : BaseFocusShowableEvent
{
    public BaseFocusCardEffectShowableEvent(UIBeast uiBeast) : base(uiBeast)
    {
    }

    /// <summary>
    /// The three stages are drained in order, so the sprite stays hidden for the whole focus,
    /// including the camera moves.
    /// </summary>
    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        var focusCoroutine = FocusOnBeast(uiManager, sfxManager);
        while (focusCoroutine.MoveNext())
        {
            yield return focusCoroutine.Current;
        }

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
