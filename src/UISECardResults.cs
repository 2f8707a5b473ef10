/*
 * Coroutines that stage card results on screen. KillBeast waits, takes the card's first selected
 * beast, marks the guardian of the playing region as attacking for 4 seconds, and plays that
 * guardian's attack before the target goes extinct and the attacking state is cleared.
 * SetAttacking and ClearAttacking look the guardian up by element through the UI world. For
 * example, the Air branch adds up to 1.5 + 1 + 0.2 + 1.31 + 0.3 = 4.31 seconds of delays.
 */
using UnityEngine;
using System.Collections;

public class UISECardResults : MonoBehaviour {

    public UISECardResults() {}

    /// <summary>
    /// Re-read from GameManager on every access, so it follows whichever UI manager is current.
    /// </summary>
    public static UIManager uiM { get { return GameManager.instance.uiManager; } }

    public static IEnumerator KillBeast(UIManager.ShowableEvent showableEvent) {
        yield return new Delay(1.5f);
        showableEvent.beast = showableEvent.playedCard.selectedBeasts[0];
        showableEvent.uiBeast = uiM.uiWorld.GetUIBeastForBeast(showableEvent.beast);

        SetAttacking(showableEvent.playedCard.player.region, 4f);

        UIBeast beastToKill = null;
        UIBeast deflectingBeast = null;
        // Without a deflection target the selected beast dies; otherwise it is the deflector and
        // the target's UI beast dies.
        if (showableEvent.deflectionTargetBeast == null) {
            beastToKill = showableEvent.uiBeast;
        }
        else {
            deflectingBeast = showableEvent.uiBeast;
            beastToKill = showableEvent.deflectionTargetUIBeast;
        }
        if (showableEvent.playedCard.player.region == BeastModel.Element.Air) {
            yield return new Delay(1f);
            uiM.uiWorld.airGuardian.attack.Attack(showableEvent.uiBeast, 1.5f);
            showableEvent.uiBeast.ShowAirAttack(1.4f);
            yield return new Delay(0.2f);
            showableEvent.uiBeast.HideForGuardianAttackExtinction();
            yield return new Delay(1.31f);
            showableEvent.uiBeast.PuffSmoke();
        }
        else if (showableEvent.playedCard.player.region == BeastModel.Element.Land) {
            yield return new Delay(1f);

            if (showableEvent.deflectionTargetBeast == null) {
                // Yields whatever Attack or Deflect returns, so the coroutine runner can wait on
                // it before the beast is hidden.
                yield return uiM.uiWorld.landGuardian.attack.Attack(beastToKill, 5f);
            }
            else {
                yield return uiM.uiWorld.landGuardian.attack.Deflect(deflectingBeast, beastToKill, 5f);
            }
            beastToKill.HideForGuardianAttackExtinction();
            yield return new Delay(0.8f);
        }
        else if (showableEvent.playedCard.player.region == BeastModel.Element.Sea) {
            yield return new Delay(1.6f);
            (uiM.uiWorld.seaGuardian.attack as UIGuardianAttackSea).Attack(showableEvent.uiBeast, 0.3f, 1.5f, 0.3f);
            yield return new Delay(1f);
            showableEvent.uiBeast.HideForGuardianAttackExtinction();
            yield return new Delay(1.4f);
        }

        // For a region matching none of the three branches, the beast goes extinct straight away
        // with no guardian animation.
        beastToKill.Extinct();
        ClearAttacking(showableEvent.playedCard.player.region);
        yield return new Delay(0.3f);
    }

    /// <summary>
    /// Only holds the event sequence for half a second.
    /// </summary>
    public static IEnumerator PlaceholderCard(UIManager.ShowableEvent showableEvent) {
        yield return new Delay(0.5f);
    }

    /// <summary>
    /// Defaults to 4.5 seconds; KillBeast passes 4.
    /// </summary>
    public static void SetAttacking(BeastModel.Element guardian, float duration = 4.5f) {
        uiM.uiWorld.GetGuardian(guardian).SetAttacking(duration);
    }

    public static void ClearAttacking(BeastModel.Element guardian) {
        uiM.uiWorld.GetGuardian(guardian).ClearAttacking();
    }

}
