/*
 * Holds one carousel item's piece and icon: Setup stores the click callback, and OnClick passes
 * this item's RectTransform and piece to it, so Setup must run before any click.
 */
using System;
using UnityEngine;
using SVGImporter;

public class UIArtefactSelectButton : MonoBehaviour 
{
    public SVGRenderer _spiritImage;

    private Action<RectTransform, PieceManager.Piece> _onClickAction;
    private PieceManager.Piece _piece;

    public PieceManager.Piece piece
    {
        get
        {
            return _piece;
        }
    }

    public void OnClick()
    {
        _onClickAction(this.GetRectTransform(), _piece);
    }

    public void Setup(PieceManager.PieceAssets piece, Action<RectTransform, PieceManager.Piece> onClickAction)
    {
        _onClickAction = onClickAction;
        _piece = piece.type;
        _spiritImage.vectorGraphics = piece.artefactSelectIcon;
    }
}
