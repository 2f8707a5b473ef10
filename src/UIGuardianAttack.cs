using UnityEngine;

/// <summary>
/// A guardian's attack on a beast in a battle; each region's guardian attacks in its own way.
/// </summary>
public abstract class UIGuardianAttack : MonoBehaviour
{
    public abstract YieldInstruction Attack(UIBeast target, UIBeast kill, float duration = 1f);
}
