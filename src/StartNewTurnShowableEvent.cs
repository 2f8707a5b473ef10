/*
 * Starts a new turn by switching the competitive landscape to the stored region. It then yields
 * one short T(0.1) delay so the change is seen before the next event plays.
 */
using System.Collections;

[System.Serializable]
public class StartNewTurnShowableEvent : BaseShowableEvent
{
    public readonly BeastModel.Element _region;

    public StartNewTurnShowableEvent(BeastModel.Element region)
    {
        _region = region;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        uiManager.uiWorld.competitive.landscape.SetRegion(_region); 
        yield return new Delay(uiManager.T(0.1f));
    }
}
