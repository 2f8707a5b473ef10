/*
 * Drives the two action pips of one region's turn indicator from the current turn step. SetActive
 * shows both full at DrawUp, the first active and second full at Action1, the first empty and
 * second active at Action2, and both empty at DiscardDown. SetInactive switches both to the
 * inactive asset.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class UITurnIndicator : MonoBehaviour 
{
    public SVGAsset full;
    public SVGAsset active;
    public SVGAsset empty;
    public SVGAsset inactive;
    public SVGImage action1;
    public SVGImage action2;

    public void SetActive(GameManager.TurnStep turnStep)
    {
        // Steps outside these four cases leave both images as they were.
        switch (turnStep) 
        {
            case GameManager.TurnStep.DrawUp:
                action1.vectorGraphics = full;
                action2.vectorGraphics = full;
                break; 
            case GameManager.TurnStep.Action1:
                action1.vectorGraphics = active;
                action2.vectorGraphics = full;
                break; 
            case GameManager.TurnStep.Action2:
                action1.vectorGraphics = empty;
                action2.vectorGraphics = active;
                break; 
            case GameManager.TurnStep.DiscardDown:
                action1.vectorGraphics = empty;
                action2.vectorGraphics = empty;
                break; 
        }
    }

    public void SetInactive()
    {
        action1.vectorGraphics = inactive;
        action2.vectorGraphics = inactive;
    }
}
