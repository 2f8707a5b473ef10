/*
 * Runs the shared card-effect opening, yields a WaitForCamera on the UI manager, then runs the
 * shared closing. Both base coroutines are stepped inline so their yielded values pass through to
 * the caller.
 */
using System.Collections;

public class ApplyOldTricksShowableEvent : BaseShowableEvent
{
    public ApplyOldTricksShowableEvent()
    {
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        yield return new WaitForCamera(uiManager);

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
