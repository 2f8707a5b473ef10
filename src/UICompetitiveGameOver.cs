/*
 * Builds the competitive end screen. ShowGameOver clears the previous run, reads winners and
 * losers from the player manager and picks the WinnerConfiguration that matches the winner set. It
 * fills the liquid layers, decorations, guardian rigs and headline from that configuration, then
 * starts three staggered guardian appear tweens and schedules a fanfare. When the last-starting
 * tween ends, DecorateGuardians adds rays and body decorations, and DisplayGameOverElements fades
 * the text in and grows the decorations. Update advances the running tweens each frame. The setup,
 * decoration and reset paths all share _winningRegions, _regionScores and _tieGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SocialPlatforms.Impl;
using SVGImporter;

public class UICompetitiveGameOver : BaseUIGameOver
{
	public Canvas _gameOverCanvas;

	public delegate void OnDisplayGameOver();
	/// <summary>
	/// Raised from DisplayGameOverElements as the winner text is enabled, before its half-second
	/// wait.
	/// </summary>
	public event OnDisplayGameOver onDisplayGameOver;
    
	[Header("Liquid Layers")]
	public UILoopingScrollLayer _frontLiquidLayer;
	public UILoopingScrollLayer _backLiquidLayer;

	[Header("Innter and Outer decorations")]
	public SVGImporter.SVGRenderer _innerDecoration;
	public SVGImporter.SVGRenderer _outerDecoration;

	[Header("Guardians")]
	public UIGuardianRig _leftGuardianRig;
	public UIGuardianRig _centreGuardianRig;
	public UIGuardianRig _rightGuardianRig;

	[Header("Decorations")]
	public Transform _airGuardianDecorationPrefab;
	public Transform _landGuardianDecorationPrefab;
	public Transform _seaGuardianDecorationPrefab;

	[Header("Rays")]
	public Transform _airGuardianRayPrefab;
	public Transform _landGuardianRayPrefab;
	public Transform _seaGuardianRayPrefab;
	
	[Header("Appear tweens")]
	public TMP_Text                        _winnerText;
	public ManualTween                        _winnerTextAppearTween;
	public ManualTween                        _decorationAppearTween;
	public ManualTween                        _leftGuardianAppearTween;
	public ManualTween                        _centreGuardianAppearTween;
	public ManualTween                        _rightGuardianAppearTween;

	/// <summary>
	/// Local Y that the guardian rigs start at and finish at; GuardianPositionUpdate lerps between
	/// them by each appear tween's value.
	/// </summary>
	public float                       _guardianStartY;
	public float                       _guardianEndY;

	public List<BeastFirework>        _fireworks;
    
	/// <summary>
	/// Visual set for one group of winners. ShowGameOver picks the entry whose winners list has the
	/// same count as the actual winners and holds only winning regions, so order in the list does
	/// not matter.
	/// </summary>
	[Serializable]
	public class WinnerConfiguration
	{
		public List<BeastModel.Element> winners;

		public SVGAsset                     liquidFront;
		public SVGAsset                     liquidBack;

		public SVGAsset                     innerDecoration;
		public SVGAsset                     outerDecoration;

        public Color                        textColor;

		/// <summary>
		/// SetGuardian keeps X and Z of these positions but replaces Y with _guardianStartY, so
		/// only X and Z take effect.
		/// </summary>
		public Vector3 leftPosition;
		public Vector3 leftScale;

		public Vector3 centrePosition;
		public Vector3 centreScale;

		public Vector3 rightPosition;
		public Vector3 rightScale;
	}

	/// <summary>
	/// Needs an entry for every winner combination that can occur, because ShowGameOver uses First,
	/// which throws InvalidOperationException when nothing matches.
	/// </summary>
	public List<WinnerConfiguration>      _winnerConfigurations;
	private WinnerConfiguration           _winningConfig;

	/// <summary>
	/// Winners first, in the order the player manager returns them, then losers by descending
	/// score; _regionScores holds the score for the same index. Index 1 is the second winner in a
	/// tie and the best loser otherwise.
	/// </summary>
	List<BeastModel.Element> _winningRegions = new List<BeastModel.Element>();
	List<int> _regionScores = new List<int>();
	
	// Decorations
	Transform                         _airGuardianRays;
	Transform                         _landGuardianRays;
	Transform                         _seaGuardianRays;
	
	/// <summary>
	/// One instance per element, created by DecorateGuardian and destroyed during Reset at the
	/// start of the next ShowGameOver.
	/// </summary>
	Transform                         _airGuardianDecorations;
	Transform                         _landGuardianDecorations;
	Transform                         _seaGuardianDecorations;

	// Game type
	private bool                      _tieGame;

	#region BaseUIGameOver overrides

	/// <summary>
	/// ContextMenu lets this be run from the component's inspector menu.
	/// </summary>
	[ContextMenu("Show Game Over")]
	public void ShowGameOver()
	{
		// Reset State
		Reset();

		ReadOnlyCollection<CompetitivePlayer> winners;
		ReadOnlyCollection<CompetitivePlayer> losers;
		GameManager.instance.playerManager.GetWinnersAndLosers(out winners, out losers);
		
		// Any winner count other than one, including zero, counts as a tie.
		_tieGame = winners.Count != 1;

		foreach (CompetitivePlayer winner in winners)
		{
			_winningRegions.Add(winner.region);
			_regionScores.Add(winner.GetScore());
		}

		// Matching uses winners only, before losers are appended. Example: winners Sea and Air
		// match a configuration listing Air, Sea, but not Air alone or Air, Sea, Land.
		_winningConfig = _winnerConfigurations.First(players => players.winners.All(_winningRegions.Contains) && players.winners.Count == _winningRegions.Count);

		
        // Highest loser first, so Last() on the combined list is the lowest-scoring player.
        var orderedLosers = losers.OrderByDescending<CompetitivePlayer, int>(player => player.GetScore()).ToList();
		foreach (CompetitivePlayer loser in orderedLosers)
		{
			_winningRegions.Add(loser.region);
			_regionScores.Add(loser.GetScore());
		}
		
		foreach (BeastFirework firework in _fireworks)
		{
			firework.gameObject.SetActive(false);
		}
		
		
		_frontLiquidLayer.SetLayerAsset(_winningConfig.liquidFront);
		_backLiquidLayer.SetLayerAsset(_winningConfig.liquidBack);

		_innerDecoration.vectorGraphics = _winningConfig.innerDecoration;
		_outerDecoration.vectorGraphics = _winningConfig.outerDecoration;
		
        _innerDecoration.SetAlpha(0.5f);
        _outerDecoration.SetAlpha(0.5f);
        
        gameObject.SetActive(true);
        
		// Set guardians
        SetGuardians();
        
		SetWinnerText();

		// Fanfare time comes from the audio DSP clock, one second before the latest guardian tween
		// start: now + 2.5 s for a tie (−1 + 3.5), now + 4.5 s otherwise (−1 + 5.5).
		double delay = AudioSettings.dspTime - 1;
		
		if (_tieGame)
		{
			// In a tie the left and right rigs start together at +3.5 s with equal 0.5 s
			// durations, so the left tween's end means both winners are in place; the centre loser
			// starts earlier at +3 s.
			_leftGuardianAppearTween.onTweenEndOnce += () =>
			                                      {
				                                      DecorateGuardians();
				                                      StartCoroutine(DisplayGameOverElements());
			                                      };
			
			_leftGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 3.5f);
			_centreGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 3f);
			_rightGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 3.5f);

			delay += 3.5;
		}
		else
		{
			// With one winner the centre rig starts last (+5.5 s, after left at +3 s and right at
			// +4.5 s), so its end triggers the decorations and text.
			_centreGuardianAppearTween.onTweenEndOnce += () =>
			                                         {
				                                         DecorateGuardians();
				                                         StartCoroutine(DisplayGameOverElements());
			                                         };
			                                         
			_leftGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 3f);
			_centreGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 5.5f);
			_rightGuardianAppearTween.Start(0.5f, 0f, 1f, Time.time + 4.5f);
			
			delay += 5.5;
		}
		
		SoundEffectDefinition effectDefinition = GameManager.instance.sfxManager.GetDefinitionWithName("CompetitiveGameOverFanfare");
		GameManager.instance.sfxManager.PlayEffect(effectDefinition, delay, -1f);
	}

	/// <summary>
	/// Each running tween's Update() value is read once per frame here and mapped onto position,
	/// colour or scale.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		GuardianPositionUpdate(_leftGuardianRig.transform, _leftGuardianAppearTween);
		GuardianPositionUpdate(_centreGuardianRig.transform, _centreGuardianAppearTween);
		GuardianPositionUpdate(_rightGuardianRig.transform, _rightGuardianAppearTween);

		if (_winnerTextAppearTween.running)
		{
			// Lerps from the current colour, not a fixed start, so from alpha 0 the text
			// approaches textColor faster than the raw tween value and reaches it when the value
			// hits 1.
			_winnerText.color = Color.Lerp(_winnerText.color, _winningConfig.textColor, _winnerTextAppearTween.Update());
		}
		
		if (_decorationAppearTween.running)
		{
			float scale = _decorationAppearTween.Update();

			_innerDecoration.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, scale);
			_outerDecoration.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, scale);
		}
	}

	void GuardianPositionUpdate(Transform guardianTransform, ManualTween tween)
	{
		if (tween.running)
		{
			// Only Y is animated; X and Z stay as SetGuardian placed them.
			guardianTransform.localPosition = guardianTransform.localPosition.WithY(Mathf.Lerp(_guardianStartY, _guardianEndY, tween.Update()));
		}
	}

	/// <summary>
	/// Coroutine started when the anchor guardian tween ends. It enables the text fully transparent
	/// and notifies listeners. After 0.5 s it fades the text in over 1 s and shows the buttons when
	/// that fade ends, scales the decorations in alongside it, and hands each firework the winning
	/// elements.
	/// </summary>
	IEnumerator DisplayGameOverElements()
	{
		Color winningTextColour = _winningConfig.textColor;
		winningTextColour.a = 0f;
		
		_winnerText.color   = winningTextColour;
		_winnerText.gameObject.SetActive(true);

		if(onDisplayGameOver != null)
		{
			onDisplayGameOver();	
		}
		
		yield return new WaitForSeconds(0.5f);
		
		_winnerTextAppearTween.onTweenEndOnce += () =>
		                              {
			                              ShowButtons();
		                              };
		_winnerTextAppearTween.Start(1f, 0f, 1f);
		
		_decorationAppearTween.Start(1f, 0f, 1f);

		foreach (BeastFirework firework in _fireworks)
		{
			firework.SetFirework(_winningConfig.winners);
		}
	}

    void SetWinnerText()
    {
	    if (_tieGame)
	    {
		    _winnerText.text =  Localizer.Value("menu.competitiveGameOver.tieGame");
	    }
	    else
	    {
		    // The non-tie headline uses entry 0, the sole winner, upper-cased and followed by the
		    // localized wins string.
		    _winnerText.text = _winningRegions.First().GetName().ToUpper() + " " + Localizer.Value("menu.competitiveGameOver.wins");            
	    }

	    // DisplayGameOverElements later resets alpha to 0 before the text is shown, because Reset
	    // left it inactive.
	    _winnerText.color = _winningConfig.textColor;
    }

    /// <summary>
    /// Layout is by index into the winner-then-loser list. Tie: left and right show entries 0 and 1
    /// as pleased, and the centre shows the last entry as sad when there are more than two regions.
    /// Single winner: the centre shows entry 0 and the left shows the last entry. The right shows
    /// entry 1 only with three or more regions, because with two, entry 1 is also the last entry
    /// and is already on the left.
    /// </summary>
    void SetGuardians()
    {
	    if (_tieGame)
	    {
		    SetGuardian(_leftGuardianRig, _winningRegions.First(), _winningConfig.leftScale, _winningConfig.leftPosition);
		    _leftGuardianRig.ShowScore(_regionScores.First());
		    _leftGuardianRig.gameObject.SetActive(true);
		    _leftGuardianRig.SetActive();
		    _leftGuardianRig.PlayPleasedAnimation();

		    if (_winningRegions.Count > 2)
		    {
			    SetGuardian(_centreGuardianRig, _winningRegions.Last(), _winningConfig.centreScale, _winningConfig.centrePosition);
			    _centreGuardianRig.ShowScore(_regionScores.Last());
			    _centreGuardianRig.gameObject.SetActive(true);
			    _centreGuardianRig.SetInactive();
			    _centreGuardianRig.PlaySadAnimation();
		    }
		    else
		    {
			    _centreGuardianRig.gameObject.SetActive(false);
		    }
		    
		    SetGuardian(_rightGuardianRig, _winningRegions[1], _winningConfig.rightScale, _winningConfig.rightPosition);
		    _rightGuardianRig.ShowScore(_regionScores[1]);
		    _rightGuardianRig.gameObject.SetActive(true);
		    _rightGuardianRig.SetActive();
		    _rightGuardianRig.PlayPleasedAnimation();
	    }
	    else
	    {
		    SetGuardian(_leftGuardianRig, _winningRegions.Last(), _winningConfig.leftScale, _winningConfig.leftPosition);
		    _leftGuardianRig.ShowScore(_regionScores.Last());
		    _leftGuardianRig.gameObject.SetActive(true);
		    _leftGuardianRig.SetInactive();
		    _leftGuardianRig.PlaySadAnimation();
		    
		    SetGuardian(_centreGuardianRig, _winningRegions.First(), _winningConfig.centreScale, _winningConfig.centrePosition);
		    _centreGuardianRig.ShowScore(_regionScores.First());
		    _centreGuardianRig.gameObject.SetActive(true);
		    _centreGuardianRig.SetActive();
		    _centreGuardianRig.PlayPleasedAnimation();
		    
		    if (_winningRegions.Count > 2)
		    {
			    SetGuardian(_rightGuardianRig, _winningRegions[1], _winningConfig.rightScale, _winningConfig.rightPosition);
			    _rightGuardianRig.ShowScore(_regionScores[1]);
			    _rightGuardianRig.SetInactive();
			    _rightGuardianRig.PlayFocusedAnimation();
			    _rightGuardianRig.gameObject.SetActive(true);
		    }
		    else
		    {
			    _rightGuardianRig.gameObject.SetActive(false);
		    }
	    }
    }
	
    /// <summary>
    /// Places the rig at its configured X and Z but at _guardianStartY, ready for its appear tween
    /// to move it to _guardianEndY.
    /// </summary>
    void SetGuardian(UIGuardianRig guardianRig, BeastModel.Element region, Vector3 scale, Vector3 position)
    {
	    guardianRig.SetRegion(region);
	    guardianRig.transform.localScale = scale;
	    guardianRig.transform.localPosition = position.WithY(_guardianStartY);
    }

    /// <summary>
    /// Only winners get rays and decorations: both winners in a tie, the centre rig otherwise.
    /// </summary>
    void DecorateGuardians()
    {
	    if (_tieGame)
	    {
		    DecorateGuardian(_leftGuardianRig, _winningRegions.First());
		    DecorateGuardian(_rightGuardianRig, _winningRegions[1]);
	    }
	    else
	    {
		    DecorateGuardian(_centreGuardianRig, _winningRegions.First());
	    }
    }

    /// <summary>
    /// Elements other than Air, Land and Sea match no case and add nothing. Each instance goes into
    /// its element's field so Reset can find it in the next game.
    /// </summary>
    void DecorateGuardian(UIGuardianRig currentRig, BeastModel.Element assignedRegion)
    {
	    switch (assignedRegion)
	    {
		    case BeastModel.Element.Air:
		    {
			    // Rays are created under this screen, then reparented to the rig in
			    // SetGuardianRays.
			    _airGuardianRays = Instantiate(_airGuardianRayPrefab, transform);
			    SetGuardianRays(currentRig, _airGuardianRays);
			    
			    _airGuardianDecorations = Instantiate(_airGuardianDecorationPrefab);
			    SetGuardianDecorations(currentRig, _airGuardianDecorations);
			    break;
		    }

		    case BeastModel.Element.Land:
		    {
			    _landGuardianRays = Instantiate(_landGuardianRayPrefab, transform);
			    SetGuardianRays(currentRig, _landGuardianRays);

			    _landGuardianDecorations = Instantiate(_landGuardianDecorationPrefab);
			    SetGuardianDecorations(currentRig, _landGuardianDecorations);
			    break;
		    }

		    case BeastModel.Element.Sea:
		    {
			    _seaGuardianRays = Instantiate(_seaGuardianRayPrefab, transform);
			    SetGuardianRays(currentRig, _seaGuardianRays);
			    
			    _seaGuardianDecorations = Instantiate(_seaGuardianDecorationPrefab);
			    SetGuardianDecorations(currentRig, _seaGuardianDecorations);
			    break;
		    }
	    }
    }

	void SetGuardianDecorations(UIGuardianRig currentRig, Transform decorationTransform)
	{
		currentRig.AttachToBody(decorationTransform);
				
		decorationTransform.localPosition = Vector3.zero.WithZ(1);
		decorationTransform.localScale = Vector3.one * 0.025f;
		decorationTransform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(-90));
		
		decorationTransform.gameObject.SetActive(true);
	}

	void SetGuardianRays(UIGuardianRig currentRig, Transform rayTransform)
	{
		// Assigning parent keeps the world position, so localPosition and localScale are
		// overwritten straight after to sit at Z 10 on the rig's origin at unit scale.
		rayTransform.parent = currentRig.transform;
		rayTransform.localPosition = Vector3.zero.WithZ(10);
		rayTransform.localScale = Vector3.one;
		
		SVGImporter.SVGRenderer[] renderers = rayTransform.GetComponentsInChildren<SVGImporter.SVGRenderer>();
		foreach (SVGImporter.SVGRenderer renderer in renderers)
		{
			renderer.SetAlpha(0.5f);
		}
	}

#endregion BaseUIGameOver overrides

	/// <summary>
	/// Undoes the previous ShowGameOver. ResetGuardians must run before the lists are cleared,
	/// because it reads last game's regions and tie flag. On the first call the list is empty and
	/// ResetGuardians does nothing.
	/// </summary>
	void Reset()
	{
		if (_airGuardianRays != null)
		{
			Destroy(_airGuardianRays.gameObject);
		}
		
		if (_landGuardianRays != null)
		{
			Destroy(_landGuardianRays.gameObject);
		}
		
		if (_seaGuardianRays != null)
		{
			Destroy(_seaGuardianRays.gameObject);
		}

		ResetGuardians();
		
		// Zero scale keeps the decorations hidden until the decoration tween grows them.
		_innerDecoration.transform.localScale = Vector3.zero;
		_outerDecoration.transform.localScale = Vector3.zero;
		
		_winningRegions.Clear();
		_regionScores.Clear();
		
		_winnerText.gameObject.SetActive(false);
		
		HideButtons();
	}
	
	/// <summary>
	/// Picks rigs with the previous game's _tieGame and _winningRegions, in the same pattern
	/// DecorateGuardians used.
	/// </summary>
	void ResetGuardians()
	{
		if (_winningRegions.Count > 0)
		{
			if (_tieGame)
			{
				ResetGuardian(_leftGuardianRig, _winningRegions.First());
				ResetGuardian(_rightGuardianRig, _winningRegions[1]);
			}
			else
			{
				ResetGuardian(_centreGuardianRig, _winningRegions.First());
				if (_winningRegions.Count > 2)
				{
					ResetGuardian(_rightGuardianRig, _winningRegions[1]);
				}
			}
		}
	}

	/// <summary>
	/// The decoration to remove is found by element, not by rig; the rig only gets DetachFromBody
	/// before the object is destroyed.
	/// </summary>
	void ResetGuardian(UIGuardianRig currentRig, BeastModel.Element assignedRegion)
	{
		switch (assignedRegion)
		{
			case BeastModel.Element.Air:
			{
				if (_airGuardianDecorations != null)
				{
					currentRig.DetachFromBody(_airGuardianDecorations);
					Destroy(_airGuardianDecorations.gameObject);
				}

				break;
			}

			case BeastModel.Element.Land:
			{
				if (_landGuardianDecorations != null)
				{
					currentRig.DetachFromBody(_landGuardianDecorations);
					Destroy(_landGuardianDecorations.gameObject);
				}
				
				break;
			}

			case BeastModel.Element.Sea:
			{
				if (_seaGuardianDecorations != null)
				{
					currentRig.DetachFromBody(_seaGuardianDecorations);
					Destroy(_seaGuardianDecorations.gameObject);
				}
				
				break;
			}
		}
	}
}
