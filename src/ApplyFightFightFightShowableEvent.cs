/*
 * Plays out a clash between two beasts as one timed coroutine. Both beasts are marked picked and
 * the shared start card effect runs. Three banner lines then appear a quarter step apart, each
 * with a bell, and dust clouds cover both beasts before their scores drop. UpdateScore shows the
 * loss one point at a time, after which the score backgrounds refresh and the end card effect
 * runs. The banner and both clouds are created inside Play and are destroyed only at its very end.
 */
using System.Collections;
using UnityEngine;

public class ApplyFightFightFightShowableEvent : BaseShowableEvent
{
    private readonly UIBeast _firstSelectedUIBeast;
    private readonly UIBeast _secondSelectedUIBeast;

    private readonly BeastModel.Element _firstSelectedBeastRegion;
    private readonly BeastModel.Element _secondSelectedBeastRegion;

    /// <summary>
    /// Only the size of each change is used: UpdateScore always counts down, so -3 and 3 both give
    /// three one-point drops.
    /// </summary>
    private readonly int _firstBeastPopChange;
    private readonly int _secondBeastPopChange;

    public ApplyFightFightFightShowableEvent(UIBeast firstSelectedUIBeast, UIBeast secondSelectedUIBeast, 
        BeastModel.Element firstSelectedBeastRegion, BeastModel.Element secondSelectedBeastRegion,
        int firstBeastPopChange, int secondBeastPopChange)
    {
        _firstSelectedUIBeast = firstSelectedUIBeast;
        _secondSelectedUIBeast = secondSelectedUIBeast;

        _firstSelectedBeastRegion = firstSelectedBeastRegion;
        _secondSelectedBeastRegion = secondSelectedBeastRegion;

        _firstBeastPopChange = firstBeastPopChange;
        _secondBeastPopChange = secondBeastPopChange;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration)
    {
        // The picked state lasts through the start card effect and the banner, and is cleared just
        // before the dust clouds appear.
        _firstSelectedUIBeast.SetPicked();
        _secondSelectedUIBeast.SetPicked();

        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) yield return startCardEffectCoroutine.Current;

        // The banner goes under the competitive overlay parent and stays alive until after the end
        // card effect.
        UIFightFightFightText fightFightFight = GameObject.Instantiate(uiManager.uiWorld.competitive.uiFightFightFightPrefab, uiManager.uiWorld.competitive.overlayParent);
        fightFightFight.Init();

        yield return new Delay(uiManager.T(0.25f));
        fightFightFight.ShowTopFightText();
        sfxManager.PlayDefinitionWithName("FightFightFightBell");
        
        yield return new Delay(uiManager.T(0.25f));
        fightFightFight.ShowMiddleFightText();
        sfxManager.PlayDefinitionWithName("FightFightFightBell");

        yield return new Delay(uiManager.T(0.25f));
        fightFightFight.ShowBottomFightText();
        sfxManager.PlayDefinitionWithName("FightFightFightBell");

        yield return new Delay(uiManager.T(0.25f));
        // The hide is given T(0.5), and the wait of the same length below lets it finish before
        // the beasts are unpicked.
        fightFightFight.HideFightText(uiManager.T(0.5f));

        yield return new Delay(uiManager.T(0.5f));

        _firstSelectedUIBeast.ClearPickedAndTappable();
        _secondSelectedUIBeast.ClearPickedAndTappable();

        // Each cloud is parented to its beast's transform, so destroying the clouds later does not
        // touch the beasts.
        UIFightFightFightDustCloud firstBeastDustCloud = GameObject.Instantiate(uiManager.uiWorld.competitive.uiFightFightFightDustCloudPrefab, _firstSelectedUIBeast.transform);
        UIFightFightFightDustCloud secondBeastDustCloud = GameObject.Instantiate(uiManager.uiWorld.competitive.uiFightFightFightDustCloudPrefab, _secondSelectedUIBeast.transform);

        // The clouds run for T(2) but Play waits T(2.5), leaving a short gap between the clouds
        // and the score changes.
        firstBeastDustCloud.StartDustCloud(uiManager, uiManager.T(2));
        secondBeastDustCloud.StartDustCloud(uiManager, uiManager.T(2));

        sfxManager.PlayDefinitionWithName("FightFightFightDustCloud");

        yield return new Delay(uiManager.T(2.5f));

        // The scores change while the dust sound still plays, and that sound is stopped right
        // after both updates.
        UpdateScore(uiManager, _firstSelectedUIBeast, _firstSelectedBeastRegion, _firstBeastPopChange);
        UpdateScore(uiManager, _secondSelectedUIBeast, _secondSelectedBeastRegion, _secondBeastPopChange);
        sfxManager.StopSoundEffect("FightFightFightDustCloud");

        yield return new Delay(uiManager.T(0.2f));
        _firstSelectedUIBeast.UpdateScoreBg();
        _secondSelectedUIBeast.UpdateScoreBg();

        yield return new Delay(uiManager.T(1.0f));
        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) yield return endCardEffectCoroutine.Current;
        
        // These are destroyed only after the end card effect, so they stay on screen while it
        // runs.
        GameObject.Destroy(firstBeastDustCloud.gameObject);
        GameObject.Destroy(secondBeastDustCloud.gameObject);
        GameObject.Destroy(fightFightFight.gameObject);
    }

    /// <summary>
    /// Runs once per point in Mathf.Abs(popChange). Each pass fades a star and lowers the displayed
    /// score of the region by exactly one over T(1.0), then flashes the jealousy highlight. A
    /// change of zero does nothing; 2 and -2 both give two -1 updates.
    /// </summary>
    private void UpdateScore(UIManager uiManager, UIBeast uiBeast, BeastModel.Element region, int popChange)
    {
        for (int i = 0; i < Mathf.Abs(popChange); i++)
        {
            uiManager.FadeOutStar(uiBeast);
            uiManager.UpdateScoreDisplayAndBeastAndDecoration(-1, region, uiBeast, uiManager.T(1.0f), false, false, false);
            uiBeast.HighlightForJealousyDecrease();
        }
    }
}
