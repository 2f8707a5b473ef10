/*
 * Builds one CompetitivePlayer per region passed to SetPlayers and keeps an index into that list
 * as the current player, which IncrementPlayer advances cyclically. SetPlayers also resets the
 * index and the tie-break choice and raises onCurrentPlayerChanged, so listeners can re-read
 * currentPlayer straight away. GetWinnersAndLosers splits the players by top score, settling ties
 * with the player last passed to SetTieBreakPlayer. onCardDrawn fires only when FireCardDrawnEvent
 * is called.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// The players of a battle, one per chosen region in turn order, and whose turn it is. In co-op the list is empty.
/// </summary>
public class CompetitivePlayerManager : MonoBehaviour
{
    public delegate void OnCardDrawn();
    public event OnCardDrawn onCardDrawn;

    public delegate void OnCurrentPlayerChanged();
    public event OnCurrentPlayerChanged onCurrentPlayerChanged;

    public List<CompetitivePlayer> players = new List<CompetitivePlayer>();

    private int _currentPlayerIndex;
    private CompetitivePlayer _tieBreakPlayer;

    public CompetitivePlayer currentPlayer {
        get {
            // An empty list gives null instead of indexing. The index stays in range because
            // SetPlayers resets it to 0 and IncrementPlayer wraps it by the count.
            return players.Count > 0 ? players[_currentPlayerIndex] : null;
        }
    }

    public void SetPlayers(List<BeastModel.Element> regions)
    {
        players = regions.Select(r => new CompetitivePlayer(r)).ToList();
        _currentPlayerIndex = 0;
        _tieBreakPlayer = null;
        // The null check skips raising the event when nothing is subscribed.
        if (onCurrentPlayerChanged != null) {
            onCurrentPlayerChanged();
        }
    }

    public CompetitivePlayer GetPlayerByRegion(BeastModel.Element region)
    {
        return players.FirstOrDefault(p => p.region == region);
    }

    public void IncrementPlayer()
    {
        if (players.Count == 0) {
            return;
        }
        // The index wraps past the last player; with three players, index 2 becomes (2 + 1) % 3 =
        // 0.
        _currentPlayerIndex = (_currentPlayerIndex + 1) % players.Count;
        if (onCurrentPlayerChanged != null) {
            onCurrentPlayerChanged();
        }
    }

    /// <summary>
    /// The player who benefited from the last placement; among players tied on the top score, that one wins.
    /// </summary>
    public void SetTieBreakPlayer(CompetitivePlayer player)
    {
        _tieBreakPlayer = player;
    }

    public void GetWinnersAndLosers(out ReadOnlyCollection<CompetitivePlayer> winners, out ReadOnlyCollection<CompetitivePlayer> losers)
    {
        var winning = new List<CompetitivePlayer>();
        if (players.Count > 0) {
            int top = players.Max(p => p.GetScore());
            winning = players.Where(p => p.GetScore() == top).ToList();
            // The tie-break player wins only if it is among the tied. With scores 5, 5 and 3 and
            // the first player as tie-break, winners is just that player and the other two lose. A
            // tie-break player outside the tie leaves every tied player as a winner.
            if (winning.Count > 1 && _tieBreakPlayer != null && winning.Contains(_tieBreakPlayer)) {
                winning = new List<CompetitivePlayer> { _tieBreakPlayer };
            }
        }
        winners = winning.AsReadOnly();
        // The losers are every player not in winning. With no players, both collections are empty.
        losers = players.Except(winning).ToList().AsReadOnly();
    }

    public void FireCardDrawnEvent()
    {
        if (onCardDrawn != null) {
            onCardDrawn();
        }
    }
}
