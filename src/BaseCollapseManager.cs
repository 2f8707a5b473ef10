/*
 * Contract for collapse handlers to start, update, query, end and resolve a collapse as game over;
 * the parameterless StartCollapse helper starts collapse music and the game-type sound.
 */
using UnityEngine;

public abstract class BaseCollapseManager : MonoBehaviour {
  public abstract void StartCollapse(WeightManager.CollapseType weight);
  public abstract void UpdateCollapse();
  public abstract bool IsCollapseLocked();
  public abstract bool IsCollapseFinished();
  public abstract void EndCollapse();
  public abstract void ResolveCollapseAsGameOver();

  protected void StartCollapse() {
    MusicManager.instance.StartCollapse();
    GameManager.instance.sfxManager.PlayDefinitionWithName(Extensions.CollapseSoundEffectDefinitionName(GameManager.instance.gameType), 1f);
  }
}
