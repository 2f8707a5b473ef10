/*
 * Keeps the current score as the total pop of all beasts plus the stored amount of miracles that
 * have not failed. On victory it doubles the score, and on victory or collapse it saves last and
 * high scores, except in competitive games.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
  public int score;
  public int highScore = -1;
  public int lastScore = -1;

  public void UpdateScore()
  {
    int newScore = 0;
    foreach (var beast in GameManager.instance.beastModel.beasts)
    {
      newScore += beast.pop;
    }
    foreach (var m in GameManager.instance.miracleManager.currentMiracles)
    {
      if (m.state != Miracle.State.Failed)
      {
        newScore += m.stored;
      }
    }
    score = newScore;
  }
  
  // public calls

  public void Victory()
  {
    // Doubling means the increase shown in the event equals the old score.
    var newScore = score * 2;
		if (!GameManager.instance.competitive)
		{
			
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
				{
					type = LegacyShowableEvent.Type.Victory,
					newPoints = newScore,
					pointsIncrease = score,
				});
		}
    score = newScore;
    SetPersistentScores();
  }

  public void Collapse()
  {
    SetPersistentScores();
  }

  // stuff

  void OnEnable()
  {
    GameManager.instance.onResetGame += OnReset;
  }

  void OnDisable()
  {
    GameManager.instance.onResetGame -= OnReset;
  }

  void OnReset()
  {
    score = 0;
  }
  
  private void SetPersistentScores()
  {
		if (!GameManager.instance.competitive)
		{
	    // The fields take the saved values from before this game, so they can be shown next to the
	    // new score. The -1 defaults mark values not read yet.
	    lastScore = GameManager.instance.persistenceManager.lastScore;
	    GameManager.instance.persistenceManager.lastScore = score;
	    highScore = GameManager.instance.persistenceManager.highScore;
	    GameManager.instance.persistenceManager.highScore = Mathf.Max(GameManager.instance.persistenceManager.highScore, score);
		}
  }
}
