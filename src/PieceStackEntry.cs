/*
 * Models a piece waiting on the stack. A challenge entry starts in Challenged with no piece data,
 * while a free entry starts in Presented with its piece taken from the data's type. SetPresented
 * and SetPlaced move an entry through its states. The shown and resolved pieces start equal and
 * can diverge, and stealing gives both the placing and the benefiting role to one player.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PieceStackEntry
{
	public enum State
	{
		Challenged,
		Presented,
		Placed,
	}
	
	// Player who's trying to place this piece
	public CompetitivePlayer _maybeCompetitivePlayerToPlace;
	
	// Player who will benefit when this piece resolves
	public CompetitivePlayer _maybeCompetitivePlayerToBenefit;

	// Piece to show at the stack. It informs how the card remains in the stack
	public PieceManager.Piece _pieceToPresent;
	
	// Piece to resolve. It informs where the card goes when resolved
	public PieceManager.Piece _pieceToResolve;
		
	// Additional piece data, optional
	public PieceManager.PieceData _maybePieceData;

	// Beast selection
	public BeastSelection _maybeBeastSelection;

	// Has the piece been taken by a Thief card?
	public bool _stolen;

	// Is the piece a challenge to place a piece?
	public bool _challenge;
	
	// State of the piece in the stack
	public State _state;
	
	/// <summary>
	/// Private, so entries come only from the two factories, and each factory sets the state.
	/// </summary>
	private PieceStackEntry(CompetitivePlayer maybeCompetitivePlayer, PieceManager.Piece piece)
	{
		_maybeCompetitivePlayerToPlace = maybeCompetitivePlayer;
		_maybeCompetitivePlayerToBenefit = maybeCompetitivePlayer;
		_pieceToPresent = piece;
		_pieceToResolve = piece;
	}
	
	public CompetitivePlayer maybeCompetitivePlayerToPlace
	{
		get
		{
			return _maybeCompetitivePlayerToPlace;
		}
	}

	public CompetitivePlayer maybeCompetitivePlayerToBenefit
	{
		get
		{
			return _maybeCompetitivePlayerToBenefit;
		}
	}

	public PieceManager.Piece pieceToPresent
	{
		get
		{
			return _pieceToPresent;
		}
	}

	public PieceManager.Piece pieceToResolve
	{
		get
		{
			return _pieceToResolve;
		}
	}
	
	public PieceManager.PieceData maybePieceData
	{
		get
		{
			return _maybePieceData;
		}
	}

	public BeastSelection maybeBeastSelection
	{
		get
		{
			return _maybeBeastSelection;
		}
	}

	public bool stolen
	{
		get
		{
			return _stolen;
		}
	}

	public bool challenge
	{
		get
		{
			return _challenge;
		}
	}

	public State state
	{
		get
		{
			return _state;
		}
	}

	/// <summary>
	/// The player may be null; both pieces come from pieceData.type, and SetPresented stores the
	/// data and selection and sets Presented.
	/// </summary>
	public static PieceStackEntry CreateFreePieceStackEntry(CompetitivePlayer maybeCompetitivePlayer, PieceManager.PieceData pieceData, BeastSelection maybeBeastSelection)
	{
		PieceStackEntry pieceStackEntry = new PieceStackEntry(maybeCompetitivePlayer, pieceData.type);
		pieceStackEntry.SetPresented(pieceData, maybeBeastSelection);

		return pieceStackEntry;
	}

	/// <summary>
	/// Sets the challenge flag and state but leaves piece data and beast selection null;
	/// SetPresented can fill them later.
	/// </summary>
	public static PieceStackEntry CreateChallengePieceStackEntry(CompetitivePlayer competitivePlayer, PieceManager.Piece piece)
	{
		PieceStackEntry pieceStackEntry = new PieceStackEntry(competitivePlayer, piece);
		pieceStackEntry._challenge = true;
		pieceStackEntry._state = State.Challenged;

		return pieceStackEntry;
	}

	/// <summary>
	/// Both player roles become the stealing player, so later reads of either one point at them.
	/// </summary>
	public void SetStolen(CompetitivePlayer competitivePlayer)
	{
		_stolen = true;
		_maybeCompetitivePlayerToBenefit = competitivePlayer;
		_maybeCompetitivePlayerToPlace = competitivePlayer;
	}
		
	/// <summary>
	/// Only the resolving piece changes, so the stack can keep showing the presented piece while a
	/// different one resolves.
	/// </summary>
	public void ChangePieceToResolve(PieceManager.Piece piece)
	{
		_pieceToResolve = piece;
	}
	
	public void SetPresented(PieceManager.PieceData pieceData, BeastSelection maybeBeastSelection)
	{
		_maybePieceData = pieceData;
		_maybeBeastSelection = maybeBeastSelection;
		_state = State.Presented;
	}
	
	public void SetPlaced()
	{
		_state = State.Placed;
	}
	
	/// <summary>
	/// Applies the card entry's swap rule to this single optional selection: with A and B, a target
	/// A becomes B, a target B becomes A, and any other target is left alone.
	/// </summary>
	public void SwapBeastSelection(Beast maybeBeast1, Beast maybeBeast2)
	{
		if (_maybeBeastSelection != null)
		{
			BeastSelection beastSelection = _maybeBeastSelection;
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

	/// <summary>
	/// Only pairs up to the shorter list are tried, and the first match wins: a target B with from
	/// [A, B] and to [C, D] becomes D.
	/// </summary>
	public void ReplaceBeastSelection(List<Beast> fromBeasts, List<Beast> toBeasts)
	{
		if (_maybeBeastSelection != null)
		{
			BeastSelection beastSelection = _maybeBeastSelection;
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
