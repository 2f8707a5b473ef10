/*
 * Decides what happens to a scanned piece from the game state and subscriber vetoes: accept it
 * onto the stack and enter the presented state, cache it for later, show a requirements prompt,
 * pass it to the rules reference, or ignore it. At most one piece is cached; MaybePlayCachedPiece
 * replays it through the same path, and the cache is emptied on game end or by ClearCachedPiece.
 */
using System;
using UnityEngine;

public class PiecePresentingManager : MonoBehaviour
{
	public event OnPiecePresented onPiecePresented;
	public delegate void OnPiecePresented(PieceStackEntry pieceStackEntryb);

	public event OnIsPiecePresentingBlocked onIsPiecePresentingBlocked;
	/// <summary>
	/// Both flags start false and any handler may set them.
	/// </summary>
	public delegate void OnIsPiecePresentingBlocked(PieceManager.Piece piece, ref bool beastPresentingBlocked, ref bool cachingBlocked);

	public event OnPiecePresentedInRulesReference onPiecePresentedInRulesReference;
	public delegate void OnPiecePresentedInRulesReference(PieceManager.PieceData pieceData);
	public float piecePresentedTime;
	
	private PieceManager.PieceData _cachedPiece;
	
	public void MaybePlayCachedPiece()
	{
		if (_cachedPiece != null)
		{
			PieceManager.PieceData piece = _cachedPiece;
			// The cache is emptied before replay so that, if still blocked, the piece can be
			// cached again.
			_cachedPiece = null;
			StartPiecePresented(piece);
		}
	}

	public void StartPiecePresented(PieceManager.PieceData pieceData)
	{
		if(GameManager.instance.collapseManager.collapsed)
		{
			return;
		}
		if (GameManager.instance.victory)
		{
			return;
		}

		if (pieceData == null)
		{
			Logging.LogError("called StartPiecePresented, but currentPiece is null");
			return;
		}
		
		bool beastPresentingBlocked = false;
		bool cachingBlocked = false;
		
		if (onIsPiecePresentingBlocked != null)
		{
			onIsPiecePresentingBlocked(pieceData.type, ref beastPresentingBlocked, ref cachingBlocked);
		}

		bool inUISequence = GameManager.instance.uiManager.InUISequence();
		
		try
		{
			GameManager.State state = GameManager.instance.state;
			// Cooperative games queue pieces while one is already played; in competitive play a
			// scan in GamePiecePlayed matches no branch and is ignored.
			if ((state == GameManager.State.GamePiecePlayed && !GameManager.instance.competitive) ||
			    (state == GameManager.State.GameBeforePiece && beastPresentingBlocked))
			{
				HandlePiecePresentedButBlocked(pieceData, cachingBlocked);
			}
			else if (state == GameManager.State.GameBeforePiece && !beastPresentingBlocked && !inUISequence)
			{
				// An unavailable piece is ignored without feedback.
				if (GameManager.instance.availabilityManager.CheckPieceAvailability(pieceData.type))
				{
					// Requirements are checked only in competitive play.
					if (GameManager.instance.competitive && !pieceData.assets.requirements.EvaluateConditions())
					{
						HandlePiecePresentedButRequirementsFailed(pieceData);
					}
					else
					{
						HandlePiecePresentedSuccessfully(pieceData);
					}
				}
			}
			else if (GameManager.instance.state == GameManager.State.RulesReference && onPiecePresentedInRulesReference != null)
			{
				onPiecePresentedInRulesReference(pieceData);
			}
		}
		catch (Exception e)
		{
			Logging.LogException(e);
		}
	}

	public void ClearCachedPiece()
	{
		_cachedPiece = null;
	}

	private void Start()
	{
		GameManager.instance.onGameEnd += OnEndGame;
	}

	private void OnDestroy()
	{
		GameManager.instance.onGameEnd -= OnEndGame;
	}

	private void OnEndGame()
	{
		_cachedPiece = null;
	}

	private void HandlePiecePresentedButBlocked(PieceManager.PieceData pieceData, bool cachingBlocked)
	{
		if (!cachingBlocked)
		{
			// it was accepted but put in queue for later
			// e.g. you're waiting for an earlier piece to resolve first
			GameManager.instance.uiManager.SkipUI();
			// Overwrites any earlier cached piece, so only the latest blocked scan is kept.
			_cachedPiece = pieceData;
			GameManager.instance.cooperativeTutorialManager.MaybeHideOnPresented();
		}
    }

	private void HandlePiecePresentedButRequirementsFailed(PieceManager.PieceData pieceData)
	{
		GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ShowLegendaryRequirementsPrompt(pieceData);
	}

	private void HandlePiecePresentedSuccessfully(PieceManager.PieceData pieceData)
	{
		CompetitivePlayer presentForPlayer = GameManager.instance.competitive
			? GameManager.instance.playerManager.currentPlayer
			: null;

		Beast uiScanSelectedBeast = GameManager.instance.uiManager.uiWorld.scanSelectSprite.beast;
		BeastSelection beastSelection = uiScanSelectedBeast == null ? null : new BeastSelection(uiScanSelectedBeast);

		//determine if this PieceStackEntry has already been predefined
		//hint: this will only happen if we are in web multiplayer mode and the away player has already presented or played previously
		PieceStackEntry e = null;
		if (GameManager.instance.stackManager.AttemptGetPieceStackEntryToPresent() != null)
		{
			e = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPresent().pieceStackEntry;
			e.SetPresented(pieceData, beastSelection);
		}
		else
		{
			//create PieceStackEntry now that we have created a Piece
			e = PieceStackEntry.CreateFreePieceStackEntry(presentForPlayer, pieceData, beastSelection);
			GameManager.instance.stackManager.AddStackEntry(new StackEntry(e));
		}

		piecePresentedTime = Time.realtimeSinceStartup;
		// Subscriber errors are logged here so the sound, state change and UI below still run.
		try
		{
			if (onPiecePresented != null)
			{
				onPiecePresented(e);
			}
		}
		catch (Exception e2)
		{
			Logging.LogException(e2);
		}

		GameManager.instance.sfxManager.PlayDefinitionWithName("Presented");
		
		// Entering GamePiecePresented is what lets the placement manager's timer complete.
		GameManager.instance.SetState(GameManager.State.GamePiecePresented);
		
		if (GameManager.instance.competitive)
		{
			GameManager.instance.uiManager.StartPresentedPieceSequence();
		}
		else
		{
			GameManager.instance.uiManager.ShowPiecePresentation(e);
		}
	}
}
