/*
 * Times the cooperative-mode collapse as one fixed-length countdown on real time, unaffected by
 * time scale. StartCollapse records the start and fires the timer event, and the collapse counts
 * as finished once _collapseDuration seconds have passed. It is never locked and needs no
 * per-frame update.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class CooperativeCollapseManager : BaseCollapseManager {

    public float _collapseDuration;

    [Header("Internal")]
    public float _collapseStartTime;

    public delegate void OnStartCollapseTimer(WeightManager.CollapseType type);
    public event OnStartCollapseTimer onStartCollapseTimer;

    public delegate void OnCancelCollapseTimer();
    public event OnCancelCollapseTimer onCancelCollapseTimer;

    /// <summary>
    /// Fraction of the countdown elapsed: 0 at start, 0.5 halfway, past 1 once finished, with no
    /// clamping.
    /// </summary>
    public float collapseLatchPosition
    {
        get
        {
            return (Time.realtimeSinceStartup - _collapseStartTime) / _collapseDuration;
        }
    }

    public override void UpdateCollapse()
    {
    }

    public override bool IsCollapseFinished()
    {
       return Time.realtimeSinceStartup - _collapseStartTime > _collapseDuration;
    }

    public override bool IsCollapseLocked()
    {
        return false;
    }

    public override void EndCollapse()
    {
        // The aftereffects receive the seconds elapsed so far, unlike the competitive manager,
        // which passes 0.
        GameManager.instance.uiManager.ShowVolcanoAftereffects(Time.realtimeSinceStartup - _collapseStartTime);
        MusicManager.instance.StopCollapse();
        GameManager.instance.sfxManager.StopSoundEffect(GameManager.instance.gameType.CollapseSoundEffectDefinitionName(), -1f);

        onCancelCollapseTimer?.Invoke();
    }

    public override void ResolveCollapseAsGameOver()
    {
        GameManager.instance.sfxManager.PlayDefinitionWithName("GameOver", 1f);
    }

    public override void StartCollapse(WeightManager.CollapseType collapseType)
    {
        _collapseStartTime = Time.realtimeSinceStartup;
        onStartCollapseTimer?.Invoke(collapseType);

        StartCollapse();
    }

    public void Reset()
    {
    }
}
