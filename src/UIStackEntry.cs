/*
 * Renders one stack slot either as an artefact's piece icon or as a played card with its player
 * background, a top highlight and a down-stack arrow. SetStackEntry chooses the branch and, for
 * cards, classifies the previous entry so SetPlayedCard can decide whether to show the arrow. The
 * public override and alpha setters let other UI code swap art or fade parts of a slot after it is
 * set up. Init must run first, because card slots look up their player configuration by region.
 */
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class UIStackEntry : MonoBehaviour {
  public SVGImporter.SVGRenderer _background;
  public SVGImporter.SVGRenderer _cardIcon;
  public SVGImporter.SVGRenderer _pieceIcon;
  public SVGImporter.SVGRenderer _highlight;
  public SVGImporter.SVGRenderer _arrow;
  public SVGImporter.SVGImage _whitePieceIcon;
  public SVGImporter.SVGImage _whiteCard;

  public ReadOnlyCollection<UICardArea.PlayerConfiguration> _playerConfigurations;

  /// Methods
  public void Init(ReadOnlyCollection<UICardArea.PlayerConfiguration> playerConfigurations) {
    _playerConfigurations = playerConfigurations;
  }

  public void SetStackEntry(StackEntry stackEntry, bool top, StackEntry maybePreviousStackEntry) {
    // An entry that is neither a piece nor a card leaves the slot unchanged.
    if (stackEntry.IsPieceStackEntry()) {
      SetPieceStackEntry(stackEntry.pieceStackEntry);
    } else if (stackEntry.IsCardStackEntry()) {
      var previousEntryType = PreviousEntryType.None;

      if (maybePreviousStackEntry != null) {
        // Any previous entry that is not a card is treated as an artefact. Only the first slot in
        // a row gets None.
        previousEntryType = maybePreviousStackEntry.IsCardStackEntry() ? PreviousEntryType.Card : PreviousEntryType.Artefact;
      } else {
        previousEntryType = PreviousEntryType.None;
      }

      SetPlayedCard(stackEntry.cardStackEntry, top, previousEntryType);
    }
  }

  public void OverrideCardBackground(UICardArea.PlayerConfiguration playerConfiguration) {
    _background.vectorGraphics = playerConfiguration.cardBackground;
    _highlight.vectorGraphics = playerConfiguration.cardHighlight;
  }

  public void OverrideCardIcon(CardDefinition newCard) {
    _cardIcon.vectorGraphics = newCard.stackIcon;
  }

  /// <summary>
  /// Card alpha covers only the background and icon. The highlight and arrow have their own
  /// setters, which SetStackAlpha calls together.
  /// </summary>
  public void SetCardAlpha(float alpha) {
    _background.SetAlpha(alpha);
    _cardIcon.SetAlpha(alpha);
  }

  public void OverridePieceIcon(PieceManager.Piece newPiece) {
    _pieceIcon.vectorGraphics = GameManager.instance.pieceManager.GetPieceAssets(newPiece).caveIcon;
  }

  public void SetPieceAlpha(float alpha) {
    _pieceIcon.SetAlpha(alpha);
  }

  public void SetArrowAlpha(float alpha) {
    _arrow.SetAlpha(alpha);
  }

  public void TurnOffHighlight() {
    _highlight.gameObject.SetActive(false);
  }

  public void SetHighlightAlpha(float alpha) {
    _highlight.SetAlpha(alpha);
  }

  /// <summary>
  /// Writes white with the given alpha to the material colour of both the white piece icon and the
  /// white card. Both are changed even when the slot shows only one of them.
  /// </summary>
  public void SetWhiteIconAlpha(float alpha) {
    var newColor = Color.white;
    newColor.a = alpha;

    _whitePieceIcon.material.color = newColor;
    _whiteCard.material.color = newColor;
  }

  private enum PreviousEntryType {
    None, Card, Artefact
  }

  /// Private
  private void SetPieceStackEntry(PieceStackEntry pieceStackEntry) {
    // A piece slot hides every card part. The white spirit icon is assigned but set to alpha zero,
    // so it stays invisible until SetWhiteIconAlpha raises it.
    _pieceIcon.gameObject.SetActive(true);
    _background.gameObject.SetActive(false);
    _cardIcon.gameObject.SetActive(false);
    _arrow.gameObject.SetActive(false);
    _highlight.gameObject.SetActive(false);
    _pieceIcon.vectorGraphics = GameManager.instance.pieceManager.GetPieceAssets(pieceStackEntry.pieceToResolve).caveIcon;
    _whitePieceIcon.vectorGraphics = GameManager.instance.pieceManager.GetPieceAssets(pieceStackEntry.pieceToResolve).spirit;
    SetWhiteIconAlpha(0.0f);
  }

  private void SetPlayedCard(CardStackEntry playedCard, bool highlighted, PreviousEntryType previousEntryType) {
    _pieceIcon.gameObject.SetActive(false);
    _background.gameObject.SetActive(true);
    _cardIcon.gameObject.SetActive(true);

    // First throws if no configuration matches the player's region, so Init must have been given
    // one for every region that can play.
    var playerConfiguration = _playerConfigurations.First(pc => pc.region == playedCard.player.region);

    _background.vectorGraphics = playerConfiguration.cardBackground;
    // Here highlighted is the top flag from UIStack, so only the last slot in a row shows the
    // highlight.
    if (highlighted) {
      _highlight.gameObject.SetActive(true);
      _highlight.vectorGraphics = playerConfiguration.cardHighlight;
    } else {
      _highlight.gameObject.SetActive(false);
    }
    // The arrow appears only when the card affects the kind of entry just below it. For example, a
    // card after another card shows it if GetAffectsCardDownStack is true. The first slot has a
    // previous type of None and never shows the arrow.
    if (previousEntryType == PreviousEntryType.Card && playedCard.card.GetAffectsCardDownStack()) {
      _arrow.gameObject.SetActive(true);
    } else if (previousEntryType == PreviousEntryType.Artefact && playedCard.card.GetAffectsArtefactDownStack()) {
      _arrow.gameObject.SetActive(true);
    } else {
      _arrow.gameObject.SetActive(false);
    }
    _cardIcon.vectorGraphics = playedCard.card.stackIcon;
  }
}
