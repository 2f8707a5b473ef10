/*
 * Records which beast a selection aims at. The beast given at creation stays in _selectedBeast,
 * the target can be redirected, and a selection can be marked broken.
 */
using System;

[Serializable]
public class AdHocDrawUpStackEntry
{
	public CompetitivePlayer _player;

	public AdHocDrawUpStackEntry(CompetitivePlayer player)
	{
		_player = player;
	}

	public CompetitivePlayer player
	{
		get
		{
			return _player;
		}
	}
}

[Serializable]
public class BeastSelection
{
	// "Original" beast of selection
	public Beast _selectedBeast;

	public Beast _targetBeast;

	public bool _broken;

	public BeastSelection(Beast beast)
	{
		_selectedBeast = beast;
		_targetBeast = beast;
	}

	public Beast targetBeast
	{
		get
		{
			return _targetBeast;
		}
	}

	public bool broken
	{
		get
		{
			return _broken;
		}
	}

	public void SetTargetBeast(Beast targetBeast)
	{
		_targetBeast = targetBeast;
	}

	/// <summary>
	/// No method clears this flag once it is set.
	/// </summary>
	public void BreakSelection()
	{
		_broken = true;
	}
}
