/*
 * Plays a cocoon being put on a beast. After the start card effect, the guardian of the beast's
 * element turns awed and a stream flies from the player's region guardian to the beast. The cocoon
 * entrance then appears and the stream is removed. The cocoon state is reset, given _turns as its
 * countdown and applied, and then the entrance fades, hides, and the end card effect runs.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class ApplyImmuneCocoonShowableEvent : BaseShowableEvent
{
    private readonly CompetitivePlayer _player;
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;
    private readonly int _turns;

    public ApplyImmuneCocoonShowableEvent(CompetitivePlayer player, UIBeast uiBeast, Beast beast, int turns)
    {
        _player = player;
        _uiBeast = uiBeast;
        _beast = beast;
        _turns = turns;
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

        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);

        _uiBeast.immuneCocoon.entrance.Show(uiManager);

        UIImmuneCocoonStream stream = _uiBeast.immuneCocoon.entrance.CreateStream(
            uiManager, sfxManager, uiManager.uiWorld.competitive.GetGuardian(_player.region), _uiBeast, uiManager.uiWorld.competitive.overlayParent);

        // One duration drives both the stream's flight and the wait, so the entrance appears as
        // the stream arrives.
        float flyDuration = uiManager.T(1);
        stream.Fire(uiManager.T(0.5f), flyDuration);
        yield return new Delay(flyDuration);
        _uiBeast.immuneCocoon.entrance.Appear(sfxManager, uiManager.T(0.5f));
        yield return new Delay(uiManager.T(0.5f));

        // A short pause before the stream is removed.
        yield return new Delay(uiManager.T(0.05f));
        GameObject.Destroy(stream.gameObject);

        // The order is reset, then set the countdown to _turns, then apply, so the countdown is in
        // place before the cocoon is applied.
        _uiBeast.ResetImmuneCocoon();
        _uiBeast.immuneCocoon.SetCountdown(_turns);
        _uiBeast.ApplyImmuneCocoon();

        yield return new Delay(uiManager.T(0.05f));
        float disappearDuration = uiManager.T(0.5f);
        // The same duration is given to the fade and to the wait, so Hide runs only after the fade
        // is over.
        _uiBeast.immuneCocoon.entrance.Disappear(disappearDuration);
        yield return new Delay(disappearDuration);
        _uiBeast.immuneCocoon.entrance.Hide();

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) yield return endCardEffectCoroutine.Current;
    }
}
