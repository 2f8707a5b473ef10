using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/*
 * The stack manager is the de-facto parent of the stack. It stores entries as 
 * they're added via CardGames or Pieces being planted.
 */

public class StackManager : MonoBehaviour
{
	/// <summary>
	/// The last element is the top of the stack; entries are appended and popped at the end, so
	/// index 0 is the oldest pending play.
	/// </summary>
	public List<StackEntry> _stackEntries;

	public ReadOnlyCollection<StackEntry> stackEntries => _stackEntries.AsReadOnly();
	public bool IsStackEmpty() => _stackEntries.Count == 0;

	/// <summary>
	/// These guards let callers test the top on an empty stack without checking the count first.
	/// </summary>
	public bool TopIsPieceStackEntry() => _stackEntries.Count > 0 && _stackEntries[_stackEntries.Count - 1].IsPieceStackEntry();
	public bool TopIsCardStackEntry() => _stackEntries.Count > 0 && _stackEntries[_stackEntries.Count - 1].IsCardStackEntry();
	public bool TopIsAdHocDrawUpStackEntry() => _stackEntries.Count > 0 && _stackEntries[_stackEntries.Count - 1].IsAdHocDrawUpStackEntry();
		
	/// <summary>
	/// The buried entry is the one directly under the top, so it needs at least two entries.
	/// </summary>
	public bool BuriedIsPieceStackEntry() => _stackEntries.Count > 1 && _stackEntries[_stackEntries.Count - 2].IsPieceStackEntry();
	public bool BuriedIsCardStackEntry() => _stackEntries.Count > 1 && _stackEntries[_stackEntries.Count - 2].IsCardStackEntry();

	public StackEntry AttemptGetTopStackEntry()
	{
		if (_stackEntries.Count > 0)
		{
			return _stackEntries[_stackEntries.Count - 1];
		}

		return null;
	}
	
	public StackEntry AttemptGetBuriedStackEntry()
	{
		if (_stackEntries.Count > 1)
		{
			return _stackEntries[_stackEntries.Count - 2];
		}

		return null;
	}

	// When the state of the board changes, the "known wrong targets" of a given selection may be incorrect,
	// so this function updates all entries.  Used when a beast moves. 
	public void SwapBeastSelections(Beast maybeBeast1, Beast maybeBeast2)
	{
		// Every entry is rewritten, not only the top, because buried plays keep their targets
		// until they resolve.
		foreach (var se in _stackEntries)
		{
			if (se.IsCardStackEntry())
			{
				var cse = se.cardStackEntry;
				cse.SwapBeastSelections(maybeBeast1, maybeBeast2);
			}
			else if (se.IsPieceStackEntry())
			{
				var pse = se.pieceStackEntry;
				pse.SwapBeastSelection(maybeBeast1, maybeBeast2);
			}
		}

		// Listeners are notified even if no entry held either beast, unlike BreakBeastSelections.
		NotifyStackChanged();
	}
	
	// When the state of the board changes, the "known wrong targets" of a given selection may be incorrect,
	// so this function updates all entries.  Used when a beast moves. Can *replace* so suitable for placements
	public void ReplaceBeastSelections(List<Beast> maybeBeasts1, List<Beast> maybeBeasts2)
	{
		foreach (var se in _stackEntries)
		{
			if (se.IsCardStackEntry())
			{
				var cse = se.cardStackEntry;
				cse.ReplaceBeastSelections(maybeBeasts1, maybeBeasts2);
			}
			else if (se.IsPieceStackEntry())
			{
				var pse = se.pieceStackEntry;
				pse.ReplaceBeastSelection(maybeBeasts1, maybeBeasts2);
			}
		}

		NotifyStackChanged();
	}
	
	// If a beast dies, break the affected beast's selections (again, the board is different, card
	// selections need to be recomputed)
	public void BreakBeastSelections(Beast maybeBeast)
	{
		// A null beast would match selections whose target is already null, so it is ignored here.
		if (maybeBeast == null)
		{
			return;
		}

		var anyAffected = false;
		foreach (var se in _stackEntries)
		{
			if (se.IsCardStackEntry())
			{
				var cse = se.cardStackEntry;
				// Every selection on a card aimed at this beast is broken, not just the first one.
				foreach (var bs in cse.beastSelections.Where(bs => bs.targetBeast == maybeBeast))
				{
					bs.BreakSelection();

					anyAffected = true;
				}
			}
			else if (se.IsPieceStackEntry())
			{
				var pse = se.pieceStackEntry;
				if (pse.maybeBeastSelection != null && pse.maybeBeastSelection.targetBeast == maybeBeast)
				{
					pse.maybeBeastSelection.BreakSelection();

					anyAffected = true;
				}
			}
		}

		// Listeners are only told when a selection was actually broken.
		if (anyAffected)
		{
			NotifyStackChanged();
		}
	}

	public void AddStackEntry(StackEntry stackEntry)
	{
		_stackEntries.Add(stackEntry);
		NotifyStackChanged();
	}

	public void RemoveTopStackEntry()
	{
		// Removes the newest entry; callers should check IsStackEmpty first.
		_stackEntries.PopLast();
		NotifyStackChanged();
	}

	public delegate void OnStackChanged();

	public event OnStackChanged onStackChanged;

	public void NotifyStackChanged()
	{
		if (onStackChanged != null)
		{
			onStackChanged();
		}
	}
		
	public StackEntry AttemptGetTopPieceStackEntry()
	{
		// Returns the piece entry nearest the top, skipping any card entries above it; null when
		// there is none.
		return _stackEntries.Where(se => se.IsPieceStackEntry()).LastOrDefault();
	}
	
	public StackEntry AttemptGetPieceStackEntryToPresent()
	{
		// Scans from the bottom, so the oldest challenged piece entry is presented first.
		return _stackEntries.Where(se => se.IsPieceStackEntry()).Where(se => se.pieceStackEntry.state == PieceStackEntry.State.Challenged).FirstOrDefault();
	}
	
	public StackEntry AttemptGetPieceStackEntryToPlace()
	{
		return _stackEntries.Where(se => se.IsPieceStackEntry()).Where(se => se.pieceStackEntry.state == PieceStackEntry.State.Presented).FirstOrDefault();
	}
	
	private void OnEnable()
	{
		GameManager.instance.onResetGame += OnResetGame;
	}
	
	private void OnDisable()
	{
		GameManager.instance.onResetGame -= OnResetGame;
	}
	
	private void OnResetGame()
	{
		// The list is emptied in place, so anything holding the stackEntries view sees the cleared
		// stack.
		_stackEntries.Clear();
		NotifyStackChanged();
	}
}
