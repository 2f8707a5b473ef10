/*
 * Drives the cooperative end screen. ShowVictory and ShowDefeat pick the background and show or
 * hide buttons, then fill stats, scores and sharing buttons from GameManager state. In competitive
 * games ShowScores hides the score panel and writes a plain text summary instead. The button
 * overrides add the bestiary, extra and share buttons to the base set.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UICooperativeGameOver : BaseUIGameOver
{
	public TextMeshProUGUI score;
	public GameObject defeatBG;
	public GameObject victoryBG;
	public GameObject _storeButtonWhenSharing;
	public GameObject _storeButtonWhenNotSharing;
	public GameObject _shareButton;
	public GameObject btnMoreFun2;
	public GameObject btnBestiary;
	public GameObject newHighScore;
	public TextMeshProUGUI highScore;
	public TextMeshProUGUI lastScore;
	public TextMeshProUGUI highScoreLabel;
	public TextMeshProUGUI lastScoreLabel;
	public TextMeshProUGUI artefactsPlayed;
	public TextMeshProUGUI beastsAlive;
	public TextMeshProUGUI collapses;
	public List<UIAppear> uiAppears;
	public VictoryBeasts victoryBeasts;
	public TextMeshProUGUI competitiveEndDisplay;

	
	public void ShowVictory()
	{
		Logging.LogInfo("ShowVictory " + Time.realtimeSinceStartup + " " + Time.frameCount);
		gameObject.SetActive(true);
		victoryBG.SetActive(true);
		defeatBG.SetActive(false);
		ShowButtons();
		ShowStats();
		ShowScores();
		ShowSharing();
		ResetFlash();
		victoryBeasts.gameObject.SetActive(true);
		// Only beasts that are not extinct are passed to PlaceBeasts, the same filter ShowStats
		// counts.
		victoryBeasts.PlaceBeasts(GameManager.instance.beastModel.beasts.Where(b => !b.extinct));
	}

	public void ShowBestiary()
	{
		GameManager.instance.uiManager.ShowBestiary();
		Hide();
	}

	public void Share()
	{
		SharingManager.ShareGameOver(_camera);
	}

	public void ShowDefeat()
	{
		gameObject.SetActive(true);
		if (victoryBG != null)
		{
			victoryBG.SetActive(false);
		}
		defeatBG.SetActive(true);
		// Store demo mode hides the buttons on defeat.
		if (!GameManager.instance.storeDemoManager.enabled)
		{
			ShowButtons();
		}else
		{
			HideButtons();
		}
		
		ShowStats();
		ShowScores();
		ShowSharing();
		victoryBeasts.gameObject.SetActive(false);
	}

	public override void FireDefeatEvents()
	{
		base.FireDefeatEvents();
		// Each UIAppear is shown with its own delay, on top of the base defeat events.
		foreach (UIAppear uiAppear in uiAppears)
		{
			uiAppear.ShowWithDelay();
		}
	}

	/// <summary>
	/// Also stops the sound effect named Victory.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		GameManager.instance.sfxManager.StopSoundEffect("Victory");
	}
	
	protected override void ShowButtons()
	{
		base.ShowButtons();
		btnMoreFun2.SetActive(true);
		btnBestiary.SetActive(true);
		_shareButton.SetActive(true);
	}

	protected override void HideButtons()
	{
		base.HideButtons();
		btnMoreFun2.SetActive(false);
		btnBestiary.SetActive(false);
		_shareButton.SetActive(false);
	}

	protected override void ShowStats()
	{
		base.ShowStats();
		artefactsPlayed.text = GameManager.instance.pieceManager.piecesPlayed.ToString();
		beastsAlive.text = GameManager.instance.beastModel.beasts.Count(b => !b.extinct).ToString();
		collapses.text = GameManager.instance.collapseManager.collapses.ToString();
	}
	
    /// <summary>
    /// Competitive and cooperative modes show separate sets of widgets, so each branch switches off
    /// the other's.
    /// </summary>
    private void ShowScores()
    {
        if (GameManager.instance.competitive)
        {

			score.gameObject.SetActive(false);
			newHighScore.SetActive(false);
			highScore.gameObject.SetActive(false);
			highScoreLabel.gameObject.SetActive(false);
			lastScore.gameObject.SetActive(false);
			lastScoreLabel.gameObject.SetActive(false);
			
			foreach (UIAppear uiAppear in uiAppears)
			{
				uiAppear.gameObject.SetActive(false);
			}
			
			competitiveEndDisplay.gameObject.SetActive(true);

            var winners = GameManager.instance.collapseManager.competitiveCollapseManager.futureWinners;
            // Example: winners Air and Sea give "Air and Sea win!"; a single winner Land gives
            // "Land wins!".
            var labelString = string.Join(" and ", winners.Select(p => p.region.ToString()).ToArray()) + (winners.Count > 1 ? " win!" : " wins!");
            
            // Starting from an empty string, each player adds a newline, a space, then region and
            // score, such as "Sea : 12", so the scores sit on lines below the label.
            var scoreString = GameManager.instance.playerManager.players.Aggregate(string.Empty, (agg, p) => {return agg + "\n " + p.region.ToString() + " : " + p.GetScore();});

            competitiveEndDisplay.text = labelString + scoreString;
		}
		else
		{
			competitiveEndDisplay.gameObject.SetActive(false);
			
			foreach (UIAppear uiAppear in uiAppears)
			{
				uiAppear.gameObject.SetActive(true);
			}
			
			highScoreLabel.text = Localizer.Value("gameover.highscorelabel");
			lastScoreLabel.text = Localizer.Value("gameover.lastscorelabel");
			
			score.gameObject.SetActive(true);
			score.text = GameManager.instance.scoreManager.score.ToString();
			
			int high = GameManager.instance.scoreManager.highScore;
			// A value of -1 or lower means there is no stored score, and the value and its label
			// are hidden.
			if (high > -1)
			{
				highScore.gameObject.SetActive(true);
				highScore.text = high.ToString();
				
				// Strictly greater only: a score of 150 against a high of 120 shows the beaten
				// label, but a score equal to the high does not.
				bool isHigh = high < GameManager.instance.scoreManager.score;
				newHighScore.SetActive(isHigh);
				
				if (isHigh)
				{
					highScoreLabel.text = Localizer.Value("gameover.highscorelabel.beaten");
				}
				highScoreLabel.gameObject.SetActive(true);

			}
			else
			{
				newHighScore.SetActive(false);
				highScore.gameObject.SetActive(false);
				highScoreLabel.gameObject.SetActive(false);
			}

			int last = GameManager.instance.scoreManager.lastScore;
			if (last > -1)
			{
				lastScore.gameObject.SetActive(true);
				lastScoreLabel.gameObject.SetActive(true);
				lastScore.text = last.ToString();
			}
			else
			{
				lastScore.gameObject.SetActive(false);
				lastScoreLabel.gameObject.SetActive(false);

			}
		}

		
	}

	private void ShowSharing()
	{
		// The share button and the sharing variant of the store button appear only when sharing is
		// supported and a service is available; otherwise the other store button replaces both.
		if (SharingManager.IsSharingSupported() && SharingManager.IsAnySharingServiceAvailable())
		{
			_shareButton.gameObject.SetActive(true);
			_storeButtonWhenSharing.gameObject.SetActive(true);
			_storeButtonWhenNotSharing.gameObject.SetActive(false);

			// On TV platforms, right navigation from play-again points at the share button, or at
			// the more-fun button when sharing is off, so focus does not move to a hidden button.
			if(AmazonFireTV.Platform.AnyTV)
			{
				playAgainButton.GetComponent<UINavigation.UISelectableElement>().m_NavRight = _shareButton.GetComponent<UINavigation.UISelectableElement>();
			}
		}
		else
		{
			_shareButton.gameObject.SetActive(false);
			_storeButtonWhenSharing.gameObject.SetActive(false);
			_storeButtonWhenNotSharing.gameObject.SetActive(true);

			if(AmazonFireTV.Platform.AnyTV)
			{
				playAgainButton.GetComponent<UINavigation.UISelectableElement>().m_NavRight = moreFunButton.GetComponent<UINavigation.UISelectableElement>();
			}
		}
	}
}
