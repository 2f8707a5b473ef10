/*
 * Plays a successful Nope card. It opens the card cave for the stacked card and spawns a flash
 * effect under the card area. It then runs the shared card-effect opening and times a shake,
 * appear and disappear of the flash. Finally it releases the card-cave camera target and runs the
 * shared closing. Both base-class coroutines are stepped inline, so their yielded values reach
 * whatever runs Play.
 */
using UnityEngine;

public class ApplyNopeShowableEvent : BaseShowableEvent
{
    public readonly BeastModel.Element _sourceRegion;
    public readonly BeastModel.Element _targetRegion;
    public readonly CardStackEntry _cardStackEntry;

    public ApplyNopeShowableEvent(BeastModel.Element sourceRegion, BeastModel.Element targetRegion, CardStackEntry cardStackEntry)
    {
        _sourceRegion = sourceRegion;
        _targetRegion = targetRegion;
        _cardStackEntry = cardStackEntry;
    }

    public override System.Collections.IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        uiManager.uiWorld.competitive.uiCardArea.DisplayNopeCave(_cardStackEntry);
        // The flash is parented to the card area transform and gets the sfx manager through Init
        // before any of its animation calls.
        UINopeFlash nopeFlash = Object.Instantiate(uiManager.uiWorld.competitive.uiNopeFlashPrefab, uiManager.uiWorld.competitive.uiCardArea.transform);
        nopeFlash.Init(sfxManager);

        System.Collections.IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        // Stepping the nested enumerator by hand and re-yielding Current passes its waits up
        // through this coroutine instead of starting a separate one.
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        nopeFlash.Shake(uiManager.T(2f));
        // The shake runs for T(2), and this delay waits out the same span before the flash
        // appears; after Disappear(T(2)) only T(0.5) passes, so the camera starts moving while the
        // flash is still fading.
        yield return new Delay(uiManager.T(2f));
        nopeFlash.Appear();
        yield return new Delay(uiManager.T(1f));
        nopeFlash.Disappear(uiManager.T(2f));
        yield return new Delay(uiManager.T(0.5f));

        // The camera target removal time is a fixed 0.7 and is not passed through uiManager.T like
        // the delays above.
        uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CardCaveSequence, 0.7f);

        System.Collections.IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
