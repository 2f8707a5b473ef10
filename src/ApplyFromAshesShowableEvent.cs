/*
 * Animates a beast coming back. After the start card effect, the guardian of the player's region
 * turns awed and a flash object is spawned on the beast, which appears, flashes, and then
 * disappears while the beast is revived. The rattle loop sound runs from the appearance until the
 * revival, where it is swapped for the flash sound. The flash object is destroyed only after the
 * end card effect.
 */
using System.Collections;
using UnityEngine;

public class ApplyFromAshesShowableEvent : BaseShowableEvent
{
    private readonly Beast _beast;
    private readonly UIBeast _uiBeast;
    private readonly CompetitivePlayer _player;

    public ApplyFromAshesShowableEvent(CompetitivePlayer player, UIBeast uiBeast, Beast beast)
    {
        _player = player;
        _uiBeast = uiBeast;
        _beast = beast;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration)
    {
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) yield return startCardEffectCoroutine.Current;

        SetGuardianReaction(uiManager, _player.region, GuardianReaction.Awed);

        UIFromAshesFlash fromAshes = GameObject.Instantiate(uiManager.uiWorld.competitive.fromAshesPrefab, _uiBeast.transform).GetComponent<UIFromAshesFlash>();

        sfxManager.PlayDefinitionWithName("FromAshesRattleLoop");
        fromAshes.Appear(uiManager.T(2.25f), uiManager.T(1.25f));
        yield return new Delay(uiManager.T(1));

        fromAshes.Flash(uiManager.T(0.5f));
        yield return new Delay(uiManager.T(0.5f));

        // The revival happens the moment the flash wait ends, before the flash object starts to
        // disappear.
        ResurrectBeast(uiManager);
        fromAshes.Disappear(uiManager.T(0.75f));
        sfxManager.StopSoundEffect("FromAshesRattleLoop");
        sfxManager.PlayDefinitionWithName("FromAshesFlash");

        yield return new Delay(uiManager.T(0.75f));

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) yield return endCardEffectCoroutine.Current;

        GameObject.Destroy(fromAshes.gameObject);
    }

    /// <summary>
    /// Restores the UI beast with the model's pop, sends it back to its idle animation, and pushes
    /// the full pop into the score display for the beast's element with all three flags false.
    /// </summary>
    private void ResurrectBeast(UIManager uiManager)
    {
        _uiBeast.Resurrect(_beast.pop);
        _uiBeast.PlayAnimationThenIdle("idle");

        uiManager.UpdateScoreDisplayAndBeast(_beast.pop, _beast.element, _uiBeast, false, false, false);
    }
}
