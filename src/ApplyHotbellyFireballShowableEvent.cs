/*
 * Shows a fireball flying from one beast to another and applies the target's new score when it
 * lands. The score change is worked out at landing as the model's pop minus the displayed pop, so
 * the display catches up with the model. For example, pop 3 with display 5 passes -2. Play waits
 * the flight time plus T(0.25), so the landing handler runs before the coroutine ends.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class ApplyHotbellyFireballShowableEvent : BaseShowableEvent
{
	public readonly UIBeast _sourceUIBeast;
    public readonly UIBeast _targetUIBeast;
    public readonly Beast _targetBeast;

    public ApplyHotbellyFireballShowableEvent(UIBeast sourceUIBeast, UIBeast targetUIBeast, Beast targetBeast)
    {
		_sourceUIBeast = sourceUIBeast;
		_targetUIBeast = targetUIBeast;
		_targetBeast = targetBeast;
	}

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration)
    {
        yield return new Delay(uiManager.T(0.7f));

        HotbellyManager hotbellyManager = GameManager.instance.hotbellyManager;

        yield return new Delay(uiManager.T(0.25f));
        UIHotbellyFireball fireball = hotbellyManager.CreateHotbellyFireball(uiManager.uiWorld.transform);
        fireball.Init(uiManager, hotbellyManager);

        // Fire returns the flight time, which the final wait below reuses.
        float duration = fireball.Fire(_sourceUIBeast.transform.position, _targetUIBeast.transform.position);

        fireball.onFinished += () =>
        {
            fireball.StartFlash(_targetUIBeast, uiManager.T(0.25f));
            // The difference is read when the fireball lands, not when the event was built.
            uiManager.UpdateScoreDisplayAndBeast(_targetBeast.pop - _targetUIBeast.displayPop, _targetBeast.element, _targetUIBeast, false, false, false);

            _targetUIBeast.PuffSmoke();
        };

        yield return new Delay(duration + uiManager.T(0.25f));
    }
}
