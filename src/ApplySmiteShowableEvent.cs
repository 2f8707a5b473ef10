using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ApplySmiteShowableEvent : BaseShowableEvent
{
    public readonly CompetitivePlayer _player;
    public readonly UIBeast _uiBeast;
    public readonly int _damage;

    public ApplySmiteShowableEvent(CompetitivePlayer player, UIBeast uiBeast, int damage) {
        _player = player;
        _uiBeast = uiBeast;
        _damage = damage;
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
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }
        
        // From here the shape of the smite animation varies between regions
        yield return new Delay(uiManager.T(1.5f));

        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_player.region);
        // The attacking state is set for 4 scaled seconds but cleared explicitly after the smite,
        // whichever comes first.
        guardian.SetAttacking(uiManager.T(4f));
        
        UIBeast beastToTarget = _uiBeast;
        UIBeast beastToKill = _uiBeast;

        if (_player.region == BeastModel.Element.Air)
        {
            // Guardian reads lines from a scroll:
            yield return new Delay(uiManager.T(1f));
            // Guardian flies vertically upwards to target beast:
            uiManager.uiWorld.competitive.airGuardian.attack.Attack(beastToTarget, beastToKill, uiManager.T(1.5f));
            // After a delay the beast becomes cloudy and gives a little shake:
            beastToKill.ShowAirAttack(uiManager.T(1.4f));
            // Delay a little longer and fade the beast into the cloud:
            yield return new Delay(uiManager.T(0.2f));
            // Particles stay visible so the cloud and smoke remain after the beast itself fades.
            beastToKill.HideExceptParticles();
            yield return new Delay(uiManager.T(1.31f));
            // Smoke puffs out of the cloud
            beastToKill.PuffSmoke();
        }
        else if (_player.region == BeastModel.Element.Land)
        {
            yield return new Delay(uiManager.T(1f));
            // Earth shakes beneath the beast
            // Lines appear in the ground below that are connected to the guardian
            // Lines glow and magic is sucked from the beast into the guardian, through the lines against the ground
            yield return uiManager.uiWorld.competitive.landGuardian.attack.Attack(beastToTarget, beastToKill, uiManager.T(5f));
            // After a delay, the beast is converted into stone and gives a little shake
            beastToKill.HideExceptParticles();
            yield return new Delay(uiManager.T(0.8f));
        }
        else if (_player.region == BeastModel.Element.Sea)
        {
            // Beast waves goodbye
            yield return new Delay(uiManager.T(1.6f));
            // The guardian submerges
            // A red light appears on the surface of the water
            // A few bubbles travel in the direction of the beast, freezing when they reach it
            // A trident appears and the guardian throws it towards the beast, piercing it
            // The beast chills and fades away
            (uiManager.uiWorld.competitive.seaGuardian.attack as UIGuardianAttackSea).Attack(beastToTarget, beastToKill, uiManager.T(0.3f), uiManager.T(1.5f), uiManager.T(0.3f));
            yield return new Delay(uiManager.T(1f));
            beastToKill.HideExceptParticles();
            yield return new Delay(uiManager.T(1.4f));
        }

        // The score drops by the full damage at once, only after the region animation, and for any
        // region, including one with no branch above.
        uiManager.UpdateScoreDisplayAndBeast(-_damage, beastToKill.beast.element, beastToKill, false, false, false);
        // Extinction follows the score update so the display already shows the loss when the beast
        // is removed.
        beastToKill.MakeExtinct();
        
        guardian.ClearAttacking();
        yield return new Delay(uiManager.T(0.3f));

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }

}
