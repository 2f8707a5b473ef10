/*
 * Routes collapse handling to either the competitive or the cooperative collapse manager, picking
 * one from GameManager.instance.competitive every time it is used. StartCollapse raises the
 * collapsed flag and hands off to that manager. Update then steps the chosen manager each frame
 * until it reports the collapse finished, and the collapse is then resolved as game over.
 * EndCollapse leaves the collapsed state unless the chosen manager holds it locked, and a game
 * reset clears both managers and the counter.
 */
using UnityEngine;

public class CollapseManager : MonoBehaviour
{
    public delegate void OnUpdateCollapseType(WeightManager.CollapseType type);
    public event OnUpdateCollapseType onUpdateCollapseType;

    [Header("Internal")]
    public bool collapsed;
    public int collapses;
    public CooperativeCollapseManager cooperativeCollapseManager;
    public CompetitiveCollapseManager competitiveCollapseManager;

    /// <summary>
    /// Evaluated on each access, so if the competitive flag changes mid-collapse, later calls go to
    /// the other manager.
    /// </summary>
    private BaseCollapseManager delegateCollapseManager
    {
        get
        {
            return GameManager.instance.competitive ? (BaseCollapseManager) competitiveCollapseManager : cooperativeCollapseManager;
        }
    }

	void Start ()
    {
        GameManager.instance.onResetGame += OnResetGame;
    }

	void Update ()
    {
        // While the platform is disconnected the collapse is frozen: nothing is stepped and no
        // game over is resolved.
        if (GameManager.instance.platformDisconnected)
        {
            return;
        }

        if (collapsed)
        {
            delegateCollapseManager.UpdateCollapse();
            if (delegateCollapseManager.IsCollapseFinished())
            {
                ResolveCollapseAsGameOver();
            }
        }
    }

    void Destroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
    }

    public void DebugResolveCollapseAsGameOver()
    {
        ResolveCollapseAsGameOver();
    }

    /// <summary>
    /// Ignored outside play, after victory and during DrawUpAtStart. A call made while a collapse
    /// is already running still increments collapses and restarts the chosen manager.
    /// </summary>
    public void StartCollapse(WeightManager.CollapseType type)
    {
        if (GameManager.instance.IsInGame() && !GameManager.instance.victory && GameManager.instance.state != GameManager.State.DrawUpAtStart)
        {
            collapsed = true;
            collapses++;
            GameManager.instance.uiManager.uiWorld.ClearTappableAndPickedBeasts();
            delegateCollapseManager.StartCollapse(type);
        }
    }
    
    /// <summary>
    /// Not being collapsed is only logged, and the end still goes ahead. While the chosen manager
    /// is locked, the flag stays true and Update keeps stepping it.
    /// </summary>
    public void EndCollapse()
    {
        Logging.LogInfo("EndCollapse");

        if (!collapsed)
        {
            Logging.LogError("Trying to end collapse but not in collapsed state");
        }

        if (!delegateCollapseManager.IsCollapseLocked())
        {
            collapsed = false;
            delegateCollapseManager.EndCollapse();
        }
    }

    /// <summary>
    /// Forwards the type to any subscribers; with none subscribed nothing happens.
    /// </summary>
    public void UpdateCollapseType(WeightManager.CollapseType type)
    {
        if (onUpdateCollapseType != null)
        {
            onUpdateCollapseType(type);
        }
    }

    /*
     * Internal.
     */

    void OnResetGame()
    {
        competitiveCollapseManager.Reset();
        cooperativeCollapseManager.Reset();
        collapses = 0;
    }
    
    /// <summary>
    /// Acts only in the three in-game states. In any other state nothing changes and collapsed
    /// stays true, so Update tries again on the next frame.
    /// </summary>
    void ResolveCollapseAsGameOver()
    {
        if (GameManager.instance.state == GameManager.State.GameBeforePiece
            || GameManager.instance.state == GameManager.State.GamePiecePlayed
            || GameManager.instance.state == GameManager.State.GamePiecePresented)
        {
            Logging.LogInfo("ResolveCollapseAsGameOver");

            if (!collapsed)
            {
                Logging.LogError("Trying to ResolveCollapseAsGameOver, but not in collapsed state");
            }

            // The flag is cleared before the chosen manager resolves. Music and the collapse sound
            // for the current game type are then stopped before scoring and the end-of-game step
            // run.
            collapsed = false;
            delegateCollapseManager.ResolveCollapseAsGameOver();
            MusicManager.instance.StopCollapse();
            GameManager.instance.sfxManager.StopSoundEffect(Extensions.CollapseSoundEffectDefinitionName(GameManager.instance.gameType));
            GameManager.instance.scoreManager.Collapse();
            GameManager.instance.ProcessEndGame();
        }
    }
}
