/*
 * Plays an unsuccessful Nope between the shared card-effect opening and closing. The player's
 * guardian speaks a localized line chosen by the player's region, naming the blocking artefact
 * when one is given. The speech stays up for guardianCutInDuration scaled by T, then is hidden.
 */
using UnityEngine;

public class UnsuccessfulNopeShowableEvent : BaseShowableEvent
{
    /// <summary>
    /// A value here selects the artefact message; null selects the plain one.
    /// </summary>
    public readonly PieceManager.Piece? _maybePieceBlockingNope;
    public readonly CompetitivePlayer _competitivePlayer;

    public UnsuccessfulNopeShowableEvent(CompetitivePlayer competitivePlayer, PieceManager.Piece? maybePieceBlockingNope)
    {
        _competitivePlayer = competitivePlayer;
        _maybePieceBlockingNope = maybePieceBlockingNope;
    }

    public override System.Collections.IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        System.Collections.IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext())
        {
            yield return startCardEffectCoroutine.Current;
        }

        if (_maybePieceBlockingNope.HasValue)
        {
            // The region is appended to a fixed key prefix. The piece is concatenated directly,
            // which gives its value's name since HasValue is true on this branch.
            uiManager.ShowGuardianSpeech(_competitivePlayer,
                Localizer.Value("card.results.Nope.unsuccessful.butArtefact.by" + _competitivePlayer.region, new System.Collections.Generic.Dictionary<string, string>
                {
                    {"artefact", Localizer.Value("game.piece." + _maybePieceBlockingNope + ".name")}
                }));
        }
        else
        {
            uiManager.ShowGuardianSpeech(_competitivePlayer,
                Localizer.Value("card.results.Nope.unsuccessful.by" + _competitivePlayer.region));
        }
        yield return new Delay(uiManager.T(guardianCutInDuration));
        uiManager.HideGuardianSpeech();

        System.Collections.IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext())
        {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
