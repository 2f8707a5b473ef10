/*
 * Holds one played card on the stack, with its player, its beast selections and an optional chosen
 * piece. It rewrites selection targets when beasts are swapped or replaced, and drops both
 * selections and piece when the card or player changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

[Serializable]
public class CardStackEntry
{
	// The card that has been played
	public CardDefinition _card;

	// Who played the card
	public CompetitivePlayer _player;

	// Beasts the each selection of the card intends to target
	public List<BeastSelection> _beastSelections;

	// The maybe piece that has been selected to place
	public PieceManager.Piece? _maybeSelectedPiece;

	public CardStackEntry(CardDefinition card, CompetitivePlayer player)
	{
		_card = card;
		_player = player;
		_beastSelections = new List<BeastSelection>();
	}

	public CardDefinition card
	{
		get
		{
			return _card;
		}
	}

	public CompetitivePlayer player
	{
		get
		{
			return _player;
		}
	}

	public CardDefinition.CardAction action
	{
		get
		{
			return _card.action;
		}
	}

	/// <summary>
	/// Returns a read-only view over the live list, so later AddBeastSelection calls show through
	/// it while callers cannot add or remove.
	/// </summary>
	public ReadOnlyCollection<BeastSelection> beastSelections
	{
		get
		{
			return _beastSelections.AsReadOnly();
		}
	}
	
	public PieceManager.Piece? maybeSelectedPiece
	{
		get
		{
			return _maybeSelectedPiece;
		}
	}

	public void SetPiece(PieceManager.Piece piece)
	{
		_maybeSelectedPiece = piece;
	}

	public void AddBeastSelection(BeastSelection beastSelection)
	{
		_beastSelections.Add(beastSelection);
	}

	/// <summary>
	/// Selections and piece are cleared because they were made under the previous card;
	/// ChangePlayer does the same for a new player.
	/// </summary>
	public void ChangeCard(CardDefinition card)
	{
		_card = card;

		_beastSelections.Clear();

		_maybeSelectedPiece = null;
	}

	public void ChangePlayer(CompetitivePlayer player)
	{
		_player = player;

		_beastSelections.Clear();
		
		_maybeSelectedPiece = null;
	}

	/// <summary>
	/// The else branch stops a selection from being swapped twice: with A and B, a target A becomes
	/// B and a target B becomes A. A null argument matches nothing, but selections on the other
	/// beast are still set to null.
	/// </summary>
	public void SwapBeastSelections(Beast maybeBeast1, Beast maybeBeast2)
	{
		foreach (BeastSelection beastSelection in _beastSelections)
		{
			if (maybeBeast1 != null && beastSelection.targetBeast == maybeBeast1)
			{
				beastSelection.SetTargetBeast(maybeBeast2);
			}
			else if (maybeBeast2 != null && beastSelection.targetBeast == maybeBeast2)
			{
				beastSelection.SetTargetBeast(maybeBeast1);
			}
		}
	}

	public void ReplaceBeastSelections(List<Beast> fromBeasts, List<Beast> toBeasts)
	{
		foreach (BeastSelection beastSelection in _beastSelections)
		{
			for (int i = 0; i < fromBeasts.Count && i < toBeasts.Count; i++)
			{
				if (beastSelection.targetBeast == fromBeasts[i])
				{
					beastSelection.SetTargetBeast(toBeasts[i]);
					break;
				}
			}
		}
	}
}
