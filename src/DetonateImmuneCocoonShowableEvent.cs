/*
 * Plays the detonation of a beast's immune cocoon between the card-effect start and end
 * coroutines. If a replacement beast is given, it takes the old beast's place in the world and
 * gets a fresh cocoon carrying the old countdown, and that cocoon is the one that detonates.
 * Afterwards the old beast is removed and the new one goes through placement. With no replacement,
 * the old beast's own cocoon detonates and is reset.
 */
using System.Collections;
using UnityEngine;
using static BeastModel;

[System.Serializable]
public class DetonateImmuneCocoonShowableEvent : BaseSuccessAddBeastShowableEvent
{
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;
    public readonly UIBeast _maybeNewUIBeast;
    public readonly Beast _maybeNewBeast;

    /// <summary>
    /// The base receives a null definition when there is no new beast.
    /// </summary>
    public DetonateImmuneCocoonShowableEvent(
        UIBeast uiBeast,
        Beast beast,
        UIBeast maybeNewUIBeast,
        Beast maybeNewBeast) : base(maybeNewBeast == null ? null : maybeNewBeast.definition)
    {
        _uiBeast = uiBeast;
        _beast = beast;
        _maybeNewUIBeast = maybeNewUIBeast;
        _maybeNewBeast = maybeNewBeast;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration
    )
    {
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);

        UIImmuneCocoon immuneCocoon = _uiBeast.immuneCocoon;
        // Starts as the old cocoon and is switched to the substitute's when a new beast exists.
        if (_maybeNewUIBeast != null)
        {
            uiManager.uiWorld.SubstituteUIBeast(_uiBeast, _maybeNewUIBeast);
            _maybeNewUIBeast.ResetImmuneCocoon();
            // Copies the old cocoon's displayed countdown, so the substitute shows the same value
            // before it detonates.
            _maybeNewUIBeast.immuneCocoon.SetCountdown(_uiBeast.immuneCocoon.displayCountdown);
            _maybeNewUIBeast.ApplyImmuneCocoon();
            immuneCocoon = _maybeNewUIBeast.immuneCocoon;
        }

        float buildUpDuration = uiManager.T(1f);
        immuneCocoon.BuildUpDetonation(sfxManager, buildUpDuration);
        yield return new Delay(buildUpDuration);

        // Burst returns how long its cover lasts, and the wait uses that value directly, without
        // T.
        float burstCoverDuration = immuneCocoon.exit.Burst(sfxManager);
        yield return new Delay(burstCoverDuration);

        // The old beast's hex countdown and cocoon are reset in both cases.
        _uiBeast.theHexCountdown.Reset();
        _uiBeast.ResetImmuneCocoon();

        // The new beast's cocoon is reset too, and the old UI beast is removed from the world
        // before placement.
        if (_maybeNewUIBeast != null)
        {
            _maybeNewUIBeast.ResetImmuneCocoon();
            uiManager.uiWorld.RemoveBeast(_uiBeast);
        }

        if (_maybeNewUIBeast != null)
        {
            IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _maybeNewUIBeast, _maybeNewBeast);
            while (completePlacementCoroutine.MoveNext())
            {
                yield return completePlacementCoroutine.Current;
            }
        }

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
