/*
 * Builds a horizontal row of UIStackEntry objects from game stack entries by cloning a hidden
 * template for each entry. Init must supply the player configurations before SetStack, because
 * each clone is given them. SetStack destroys the previous clones, keeps only piece and card
 * entries, places them right to left around the centre, and marks the last one as the top.
 * GetCurrentStackEntry and SetStackAlpha work on the list of built clones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class UIStack : MonoBehaviour {
  public GameObject _rootStackEntry;
  public float _cardStackEntrySpacing;
  public float _artefactStackEntrySpacing;

  public List<UIStackEntry> _stackEntries;
  public ReadOnlyCollection<UICardArea.PlayerConfiguration> _playerConfigurations;

  public void Init(ReadOnlyCollection<UICardArea.PlayerConfiguration> playerConfigurations) {
    _playerConfigurations = playerConfigurations;
  }

  public void SetStack(ReadOnlyCollection<StackEntry> stackEntries) {
    // The input order is kept. Entries that are neither piece nor card are dropped, and they are
    // ignored by the count, the width and the previous-entry link.
    var orderedStackEntries = stackEntries.Where(se => se.IsPieceStackEntry() || se.IsCardStackEntry());

    DestroyAllCardsInStack();
    var index = 0;
    // The query is deferred, so Count, Sum and the loop each run the filter again over
    // stackEntries.
    var count = orderedStackEntries.Count();
    StackEntry previousStackEntry = null;
    // The width is summed over the filtered entries only, so the drawn row stays centred.
    var totalStackWidth = orderedStackEntries.Sum(se => se.IsCardStackEntry() ? _cardStackEntrySpacing : _artefactStackEntrySpacing);
    // Example: two cards with spacing 2 and one artefact with spacing 1 give a total of 5, so x
    // starts at 2.5. The cards are centred at 1.5 and -0.5, and the artefact at -2.0, so the row
    // spans 2.5 to -2.5.
    var xPosition = totalStackWidth * 0.5f;

    foreach (var stackEntry in orderedStackEntries) {
      var newStackEntry = GameObject.Instantiate(_rootStackEntry).GetComponent<UIStackEntry>();

      newStackEntry.gameObject.SetActive(true);
      newStackEntry.Init(_playerConfigurations);
      // Only the last filtered entry is top. The previous entry is null for the first one.
      newStackEntry.SetStackEntry(stackEntry, top: index == count - 1, previousStackEntry);
      _stackEntries.Add(newStackEntry);
      newStackEntry.transform.SetParent(transform);

      var spacing = stackEntry.IsCardStackEntry() ? _cardStackEntrySpacing : _artefactStackEntrySpacing;

      // The local position is set after parenting, so it is measured in this stack's space.
      newStackEntry.transform.localPosition = new Vector3(xPosition - (spacing * 0.5f), y: 0, z: 0);
      xPosition -= spacing;
      index++;
      previousStackEntry = stackEntry;
    }
  }

  public UIStackEntry GetCurrentStackEntry() {
    // Throws if the list is empty, as Enumerable.Last does.
    return _stackEntries.Last();
  }

  public void SetStackAlpha(float alphaValue) {
    foreach (var stackEntry in _stackEntries) {
      stackEntry.SetHighlightAlpha(alphaValue);
      stackEntry.SetCardAlpha(alphaValue);
      stackEntry.SetPieceAlpha(alphaValue);
      stackEntry.SetArrowAlpha(alphaValue);
    }
  }

  /// MonoBehaviour
  void Start() {
    // The template is hidden so it never shows in the row. Clones are activated explicitly in
    // SetStack.
    _rootStackEntry.SetActive(false);
  }

  /// Private
  private void DestroyAllCardsInStack() {
    foreach (var stackEntry in _stackEntries) {
      // Unity's Destroy takes effect at the end of the frame. The list is cleared at once, so new
      // clones replace the old ones in it immediately.
      Destroy(stackEntry.gameObject);
    }

    _stackEntries.Clear();
  }
}
