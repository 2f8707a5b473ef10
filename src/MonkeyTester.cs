/*
 * Plays the game with random input: while placePieces is set, each frame has a 5% chance to move
 * GameManager one step through its state cycle, presenting random pieces, accepting placements and
 * returning from end to menu.
 */
using System;
using UnityEngine;

public class MonkeyTester : MonoBehaviour
{
    public bool placePieces;

    public void AddRandomPiece()
    {
        // Presents a piece unless the stack top is a piece entry and the UI is skipping showable
        // events at the same time.
        if (!GameManager.instance.stackManager.TopIsPieceStackEntry() || !GameManager.instance.uiManager.skippingShowableEvents)
        {
            GameManager.instance.pieceManager.TryPresentingPieceFromDebug((PieceManager.Piece) ((PieceManager.Piece[]) Enum.GetValues(typeof(PieceManager.Piece))).PickRandom());
        }
    }
    
    void Update()
    {
        if (placePieces)
        {
            // Random.value lies in 0 to 1, so about one frame in twenty acts.
            if (UnityEngine.Random.value < 0.05f)
            {
                switch (GameManager.instance.state)
                {
                    case GameManager.State.MainMenu:
                        GameManager.instance.SetState(GameManager.State.GameBeforePiece);
                        break;
                    case GameManager.State.GameBeforePiece:
                        AddRandomPiece();
                        break;
                    case GameManager.State.GamePiecePresented:
                        GameManager.instance.piecePlacementManager.PlacedPieceSuccessfully();
                        break;
                    case GameManager.State.GamePiecePlayed:
                        AddRandomPiece();
                        break;
                    case GameManager.State.End:
                        GameManager.instance.SetState(GameManager.State.MainMenu);
                        break;
                    default:
                        // Any GameManager.State value without a case here makes Update throw.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }      
    }
}
