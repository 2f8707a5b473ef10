/*
 * Turns legendary requirements off in the game state and in the persisted setting, then presents
 * the scanned legendary piece held by the competitive prompt.
 */
using UnityEngine;

public class LegendaryRequirementsPopupButton : MonoBehaviour
{
  public void OnPressDisableRequirements()
  {
    GameManager.instance.legendaryRequirements = GameManager.LegendaryRequirements.RequirementsOff;
    GameManager.instance.persistenceManager.respectLegendaryRequirements = GameManager.instance.legendaryRequirements;
    GameManager.instance.piecePresentingManager.StartPiecePresented(GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ScannedLegendary);
  }
}
