/*
 * Plays the fury-marker effect on a beast. After the shared card-effect start, the Alberick figure
 * appears. A temporary entrance object then flies the beast's marker from Alberick's origin to the
 * overlay centre at five times its size, and then shrinks it back onto its own position. Finally
 * Alberick hides, the entrance object is destroyed and the shared card-effect end runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyAlbericksFuryShowableEvent : BaseShowableEvent
{

    private readonly UIBeast _uiBeast;
    private readonly int _pips;

    public ApplyAlbericksFuryShowableEvent(UIBeast uiBeast, int pips)
    {
        _uiBeast = uiBeast;
        _pips = pips;
    }

    public override IEnumerator Play( 
        UIManager uiManager, 
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager, 
        CompetitivePlayer currentPlayer, 
        float guardianCutInDuration)
    {
        // The nested coroutine is stepped by hand and each yielded value is re-yielded, so the
        // base class's start sequence runs inside this coroutine, not as a separate one.
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        Alberick alberick = uiManager.uiWorld.competitive.alberick;

        alberick.Show();
        yield return new Delay(uiManager.T(0.75f));

        UIAlbericksFuryMarker alberickMarker = _uiBeast.GetAlbericksFuryMarker();
        // The pip count is set before the entrance starts, so the marker shows its new count
        // during the whole flight.
        alberickMarker.SetPips(_pips);
        UIAlbericksFuryMarkerEntrance markerEntrance = Object.Instantiate(uiManager.uiWorld.competitive.uiAlbericksFuryMarkerEntrancePrefab);
        markerEntrance.Init(alberickMarker);

        Transform overlayParent = uiManager.uiWorld.competitive.overlayParent;

        // Takes x and y from Alberick's origin but z from the overlay parent, so the flight stays
        // in the overlay's depth plane.
        Vector3 startPosition = alberick.GetAlbericksFuryOriginPosition().WithZ(overlayParent.transform.position.z);
        Vector3 midPosition = overlayParent.transform.position;

        sfxManager.PlayDefinitionWithName("AlbericksFuryAppear");
        // An end scale of 5 grows the marker from 0 to five times its size at the centre;
        // PlayMoveToBeast later scales it from 5 back to 1.
        yield return markerEntrance.PlayAppear(uiManager.T(1f), startPosition, midPosition, 5);
        yield return new Delay(uiManager.T(0.3f));

        sfxManager.PlayDefinitionWithName("AlbericksFuryMoveToBeast");
        yield return markerEntrance.PlayMoveToBeast(uiManager.T(0.3f));
        yield return new Delay(uiManager.T(0.5f));

        uiManager.uiWorld.competitive.alberick.Hide();
        yield return new Delay(uiManager.T(1f));

        // The marker came from the beast and is not reparented by Init, so destroying the entrance
        // object removes only the tween driver.
        Object.Destroy(markerEntrance.gameObject);

        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }

}
