/*
 * Drives a region-coloured spiral overlay and a rolling display that cycles through random cards
 * or artefacts before settling on the chosen one. SetSpirals picks the land, air or sea art from
 * the player's region. FadeInSpirals and FadeOutSpirals start tweens that Update samples each
 * frame into the alpha of both spirals, and the appear tween also drives the music loop's pitch.
 * The two coroutines flip the competitive card area through random candidates while the scale
 * tween runs, waiting by the delay tween between flips. OnCancelUI passes all four tweens to the
 * UI manager to change their durations.
 */
using System.Collections;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public class UIPureChaos : MonoBehaviour {
  public SVGImporter.SVGImage _spiralWithDots;
  public SVGImporter.SVGImage _spiral;

  public SVGAsset _landSpiralWithDots;
  public SVGAsset _landSpiral;

  public SVGAsset _airSpiralWithDots;
  public SVGAsset _airSpiral;

  public SVGAsset _seaSpiralWithDots;
  public SVGAsset _seaSpiral;

  public ManualTween _appearTween;
  public ManualTween _disappearTween;
  public ManualTween _scaleTween;
  public ManualTween _delayTween;

  /// Methods
  public void SetSpirals(CompetitivePlayer player) {
    // A region other than the three handled leaves both images showing whatever art they already
    // had.
    switch (player.region) {
      case BeastModel.Element.Land:
        _spiralWithDots.vectorGraphics = _landSpiralWithDots;
        _spiral.vectorGraphics = _landSpiral;
        break;
      case BeastModel.Element.Air:
        _spiralWithDots.vectorGraphics = _airSpiralWithDots;
        _spiral.vectorGraphics = _airSpiral;
        break;
      case BeastModel.Element.Sea:
        _spiralWithDots.vectorGraphics = _seaSpiralWithDots;
        _spiral.vectorGraphics = _seaSpiral;
        break;
    }
  }

  public void FadeInSpirals(float duration) {
    _appearTween.Start(duration);
    // The loop starts at pitch zero. Update then sets its pitch to the appear tween's value each
    // frame, so the music rises together with the spirals' alpha.
    GameManager.instance.sfxManager.PlayDefinitionWithName("PureChaosMusicLoop", 1.0f);
    GameManager.instance.sfxManager.SetPlayingSoundPitch("PureChaosMusicLoop", 0.0f);
  }

  public void FadeOutSpirals(float duration) {
    _disappearTween.Start(duration);
    // The music fades out over the same duration as the visual fade. The pitch is no longer driven
    // here, because Update only writes pitch while the appear tween runs.
    GameManager.instance.sfxManager.StopSoundEffectForceFadeoutTime("PureChaosMusicLoop", duration);
  }

  /// <summary>
  /// Shows a card in the card area's stack entry and title, for example to restore the previous
  /// card.
  /// </summary>
  public void ShowOldCard(CardDefinition card, CompetitivePlayer player) {
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideCardStackEntry(card);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForCard(card, player, false);
  }

  public void ShowOldArtefact(PieceManager.Piece piece, CompetitivePlayer player) {
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverridePieceStackEntry(piece);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForArtefact(piece, player, false, true);
  }

  /// <summary>
  /// Each pass shows a random candidate, advances the scale tween once, waits as long as the delay
  /// tween's current value, and plays the scroll sound. The loop ends when the scale tween stops
  /// running. The artefact version starts the same two tweens, so starting one coroutine restarts
  /// the tweens the other is reading.
  /// </summary>
  public IEnumerator AnimateCardRandomisation(CardStackEntry cardStackEntry, CardDefinition newCard, List<CardDefinition> potentialCards, CompetitivePlayer player, float duration) {
    _scaleTween.Start(duration);
    _delayTween.Start(duration);

    while (_scaleTween.running) {
      var randomCard = potentialCards.PickRandom();
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideCardStackEntry(randomCard);
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForCard(randomCard, player, false);
      _scaleTween.Update();
      // The delay tween's value is the wait in this step, so its curve sets how quickly the flips
      // come.
      yield return new Delay(_delayTween.Update());
      GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactScroll", 1.0f);
    }
    // The real card replaces the last random one, and the stack scale is reset after the scale
    // tween has finished.
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideCardStackEntry(newCard);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForCard(newCard, player, false);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.ResetStackScale();
  }

  /// <summary>
  /// Same flow as AnimateCardRandomisation, but it cycles pieces through the piece entry and
  /// artefact title.
  /// </summary>
  public IEnumerator AnimateArtefactRandomisation(PieceStackEntry pieceStackEntry, PieceManager.Piece newPiece, List<PieceManager.Piece> potentialPieces, CompetitivePlayer player, float duration) {
    _scaleTween.Start(duration);
    _delayTween.Start(duration);

    while (_scaleTween.running) {
      var randomPiece = potentialPieces.PickRandom();

      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverridePieceStackEntry(randomPiece);
      GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForArtefact(randomPiece, player, false, true);
      _scaleTween.Update();
      yield return new Delay(_delayTween.Update());
      GameManager.instance.sfxManager.PlayDefinitionWithName("CardCaveArtefactScroll", 1.0f);
    }

    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverridePieceStackEntry(newPiece);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.OverrideTitleTextForArtefact(newPiece, player, false, true);
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.ResetStackScale();
  }

  /// MonoBehaviour
  void Awake() {
    // Both spirals start invisible and stay that way until FadeInSpirals starts the appear tween.
    _spiral.SetAlpha(0.0f);
    _spiralWithDots.SetAlpha(0.0f);

    GameManager.instance.uiManager.uiWorld.competitive.uiArtefactScrollSelect.Hide();
    GameManager.instance.uiManager.uiWorld.competitive.uiCardArea.ShowCardStack();

    // Paired with the removal in OnDestroy, so the UI manager holds no handler for a destroyed
    // object.
    GameManager.instance.uiManager.onCancelUI += OnCancelUI;
  }

  void OnDestroy() {
    GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
  }

  void Update() {
    // The appear and disappear tweens are checked separately. If both are running, the disappear
    // alpha is written second and wins for that frame.
    if (_appearTween.running) {
      var alpha = _appearTween.Update();
      {
        _spiral.SetAlpha(alpha);
        _spiralWithDots.SetAlpha(alpha);
        GameManager.instance.sfxManager.SetPlayingSoundPitch("PureChaosMusicLoop", alpha);
      }
    }

    if (_disappearTween.running) {
      var alpha = _disappearTween.Update();
      {
        _spiral.SetAlpha(alpha);
        _spiralWithDots.SetAlpha(alpha);
      }
    }
  }

  /// Private
  private void OnCancelUI() {
    GameManager.instance.uiManager.ChangeDuration(_appearTween);
    GameManager.instance.uiManager.ChangeDuration(_disappearTween);
    GameManager.instance.uiManager.ChangeDuration(_scaleTween);
    GameManager.instance.uiManager.ChangeDuration(_delayTween);
  }
}
