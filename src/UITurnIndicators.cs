/*
 * Keeps the air, land and sea turn indicators in step with the game. While enabled, it listens for
 * the GameManager turn-step event and passes the current player and step to Set. Set lights the
 * indicator for that player's region and switches the other two to inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UITurnIndicators : MonoBehaviour 
{
    public UITurnIndicator airIndicator;
    public UITurnIndicator landIndicator;
    public UITurnIndicator seaIndicator;

    public void OnEnable()
    {
        GameManager.instance.onNewTurnStep += OnNewTurnStep;
    }

    public void OnDisable()
    {
        // Guarding on null lets OnDisable run without throwing when no GameManager instance
        // exists, since there is then nothing to unsubscribe from.
        if (GameManager.instance != null)
        {
            GameManager.instance.onNewTurnStep -= OnNewTurnStep;
        }
    }

    private void OnNewTurnStep(GameManager.TurnStep turnStep)
    {
        // The player is read from the player manager at event time, so the indicator follows
        // whoever is current when the step changes.
        Set(GameManager.instance.playerManager.currentPlayer, turnStep);
    }

    public void Set(CompetitivePlayer player, GameManager.TurnStep turnStep)
    {
        // A region outside the three cases changes no indicator.
        switch (player.region)  
        {
            case BeastModel.Element.Air : 
                airIndicator.SetActive(turnStep);
                landIndicator.SetInactive();
                seaIndicator.SetInactive();
                break;
            case BeastModel.Element.Land : 
                airIndicator.SetInactive();
                landIndicator.SetActive(turnStep);
                seaIndicator.SetInactive();
                break;
            case BeastModel.Element.Sea : 
                airIndicator.SetInactive();
                landIndicator.SetInactive();
                seaIndicator.SetActive(turnStep);
                break;
        }
    }
}
