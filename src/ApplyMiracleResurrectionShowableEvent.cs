/*
 * Plays a resurrection miracle. Sockets fade, the constellation camera target is removed and the
 * current player's guardian reacts Awed. One UISingleBeastResurrection is then spawned under each
 * UI beast and initialised in turn, 0.5 apart. After a further 2.25 wait, all spawned effects are
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static BeastModel;

[System.Serializable]
public class ApplyMiracleResurrectionShowableEvent : BaseShowableEvent
{
    public readonly List<UIBeast> _uiBeasts;
    public readonly List<Beast> _beasts;

    public ApplyMiracleResurrectionShowableEvent(List<UIBeast> uiBeasts, List<Beast> beasts)
    {
        _uiBeasts = uiBeasts;
        _beasts = beasts;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration
    )
    {
        uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
        yield return uiManager.RemoveConstellationCameraTarget(uiManager.T(1f));
        SetGuardianReaction(uiManager, currentPlayer.region, GuardianReaction.Awed);

        List<UISingleBeastResurrection> resurrections = new List<UISingleBeastResurrection>();
        // _uiBeasts and _beasts are parallel, so _beasts needs at least as many entries as
        // _uiBeasts. Every effect is instantiated as a child of its beast before any is
        // initialised.
        for (int i = 0; i < _uiBeasts.Count; ++i)
        {
            resurrections.Add(UnityEngine.Object.Instantiate<UISingleBeastResurrection>(
                uiManager.uiWorld.competitive.uiSingleBeastResurrectionPrefab,
                _uiBeasts[i].transform
            ));
        }

        for (int i = 0; i < resurrections.Count; ++i)
        {
            resurrections[i].Init(uiManager, sfxManager, _uiBeasts[i], _beasts[i]);
            // With three beasts, the last Init starts T(1) after the first, and the effects are
            // destroyed T(2.25) after that.
            yield return new Delay(uiManager.T(0.5f));
        }

        yield return new Delay(uiManager.T(2.25f));

        resurrections.ForEach(resurrection => UnityEngine.Object.Destroy(resurrection.gameObject));
    }
}
