/*
 * Keeps a component disabled except during a competitive collapse. It is enabled when a collapse
 * starts and disabled when one is cancelled, when the game resets, and whenever this object is
 * enabled. The event subscriptions last only from OnEnable to OnDisable.
 */
using UnityEngine;

public class TurnOnComponentDuringCompetitiveCollapse : MonoBehaviour
{
    public Behaviour component;

    void OnEnable()
    {
        // Resets first, so a re-enabled object never carries over an enabled component from an
        // earlier collapse.
        Reset();
        GameManager.instance.onResetGame += Reset;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnUnCollapse;
    }

    void OnDisable()
    {
        // Unsubscribing is skipped when the game manager is already gone.
        if (GameManager.instance != null)
        {
            GameManager.instance.onResetGame -= Reset;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnCollapse;
            GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= OnUnCollapse;
        }
    }

    /// <summary>
    /// Unity also calls a method named Reset in the editor when the component is added or reset.
    /// </summary>
    void Reset()
    {
        component.enabled = false;
    }

    /// <summary>
    /// The player and collapse type are ignored, so a collapse of any type enables the component.
    /// </summary>
    void OnCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        component.enabled = true;
    }

    void OnUnCollapse()
    {
        component.enabled = false;
    }
}
