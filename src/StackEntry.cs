/*
 * Wraps one of three entry kinds, chosen by which constructor ran. The Is methods test which field
 * is set. Each typed accessor throws a bare Exception when its field is null, so callers check
 * first.
 */
using System;

[Serializable]
public class StackEntry
{
	// Card stack entries
	public CardStackEntry _maybeCardStackEntry;

	// Piece stack entries
	public PieceStackEntry _maybePieceStackEntry;

	// Ad hoc draw up ability stack entries
	public AdHocDrawUpStackEntry _maybeAdHocDrawUpStackEntry;

	public StackEntry(CardStackEntry cardStackEntry)
	{
		_maybeCardStackEntry = cardStackEntry;
	}

	public StackEntry(PieceStackEntry pieceStackEntry)
	{
		_maybePieceStackEntry = pieceStackEntry;
	}

	public StackEntry(AdHocDrawUpStackEntry adHocDrawUpStackEntry)
	{
		_maybeAdHocDrawUpStackEntry = adHocDrawUpStackEntry;
	}

	/// <summary>
	/// For an entry built from a piece or draw-up entry this field is null, and reading the
	/// property throws.
	/// </summary>
	public CardStackEntry cardStackEntry
	{
		get
		{
			if (_maybeCardStackEntry == null)
			{
				throw new Exception();
			}
			return _maybeCardStackEntry;
		}
	}

	public PieceStackEntry pieceStackEntry
	{
		get
		{
			if (_maybePieceStackEntry == null)
			{
				throw new Exception();
			}
			return _maybePieceStackEntry;
		}
	}

	public AdHocDrawUpStackEntry adHocDrawUpStackEntry
	{
		get
		{
			if (_maybeAdHocDrawUpStackEntry == null)
			{
				throw new Exception();
			}
			return _maybeAdHocDrawUpStackEntry;
		}
	}

	public bool IsPieceStackEntry()
	{
		return _maybePieceStackEntry != null;
	}

	public bool IsCardStackEntry()
	{
		return _maybeCardStackEntry != null;
	}

	public bool IsAdHocDrawUpStackEntry()
	{
		return _maybeAdHocDrawUpStackEntry != null;
	}
}
