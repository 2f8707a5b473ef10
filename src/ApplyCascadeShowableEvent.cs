/*
 * Animates a cascade in which source beasts change the pop of nearby affected beasts. Sources are
 * highlighted one by one, largest displayed pop first, then unhighlighted together as they emit
 * shockwaves. Each affected beast then gets a timer whose delay grows with its weighted distance
 * to the nearest source, and the hit runs when that timer fires. The coroutine waits once for the
 * largest per-beast wait time. Subclasses can change behaviour by overriding OnStart,
 * OnHighlighted, OnEnd, GetWaitTime and OnCascadeHit. The affected beasts, UI beasts and pop
 * changes are parallel lists indexed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ApplyCascadeShowableEvent : BaseShowableEvent {
    private readonly List<Beast> _affectedBeasts;
    private readonly List<UIBeast> _affectedUIBeasts;
    private readonly List<int> _popChanges;
    private readonly List<UIBeast> _sourceUIBeasts;

    public ApplyCascadeShowableEvent(List<Beast> affectedBeasts, List<UIBeast> affectedUIBeasts, List<int> popChanges, List<UIBeast> sourceUIBeasts) {
        _affectedBeasts = affectedBeasts;
        _affectedUIBeasts = affectedUIBeasts;
        _popChanges = popChanges;
        _sourceUIBeasts = sourceUIBeasts;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration) {
        var onStartSequence = OnStart();
        while (onStartSequence.MoveNext()) {
            yield return onStartSequence.Current;
        }

        // The 0.2 second step between sources staggers the highlights. The sort is applied only
        // here, so the later shockwave loop uses plain list order.
        foreach (var uiBeast in _sourceUIBeasts.OrderByDescending(b => b.displayPop)) {
            uiBeast.HighlightAsCascadeSource();
            sfxManager.PlayDefinitionWithName("GodrayAppears", volume: 1f);
            yield return new Delay(uiManager.T(0.2f));
        }

        yield return new Delay(uiManager.T(0.5f));

        var onHighlightedSequence = OnHighlighted(uiManager);
        while (onHighlightedSequence.MoveNext()) {
            yield return onHighlightedSequence.Current;
        }

        foreach (var uiBeast in _sourceUIBeasts) {
            uiBeast.ClearHighlightAsCascadeSource();
            uiBeast.EmitCascadeShockwave();
        }

        var applyCascadeSequence = ApplyCascade(uiManager, sfxManager);
        while (applyCascadeSequence.MoveNext()) {
            yield return applyCascadeSequence.Current;
        }

        var onEndSequence = OnEnd(uiManager, sfxManager, _affectedBeasts, _affectedUIBeasts);
        while (onEndSequence.MoveNext()) {
            yield return onEndSequence.Current;
        }
    }

    protected virtual IEnumerator OnStart() {
        yield break;
    }

    protected virtual IEnumerator OnHighlighted(UIManager uiManager) {
        yield break;
    }

    protected virtual IEnumerator OnEnd(
        UIManager uiManager,
        SfxManager sfxManager,
        IEnumerable<Beast> affectedBeasts,
        IEnumerable<UIBeast> affectedUIBeasts) {
        yield break;
    }

    /// <summary>
    /// By default the wait is the distance delay plus 2 seconds, so a delay of 0.5 gives 2.5.
    /// </summary>
    protected virtual float GetWaitTime(float cascadeDistanceDelay, int affectedBeastCount) {
        return cascadeDistanceDelay + 2f;
    }

    protected virtual void OnCascadeHit(
        UIManager uiManager,
        SfxManager sfxManager,
        Beast beast,
        UIBeast uiBeast,
        int popChange,
        int beastIndex,
        float cascadeDistanceDelay,
        float volumeRamp) {
        // A zero change gives anti stars but spawns none, since the loop runs Abs(popChange)
        // times.
        Star.Variety starVariety = Math.Sign(popChange) > 0 ? Star.Variety.Normal : Star.Variety.Anti;

        // Each star carries one unit of the change, applied when it reaches the end of its path. A
        // change of -3 therefore spawns three anti stars that each subtract 1.
        for (int i = 0; i < Math.Abs(popChange); i++) {
            var star = uiManager.FadeInStar(uiBeast.transform, starVariety, volumeRamp);
            star.onPathEnd += () =>
                uiManager.UpdateScoreDisplayAndBeastAndDecoration(Math.Sign(popChange), beast.element, uiBeast, uiManager.T(1f));
        }
    }

    /// <summary>
    /// Hits are not awaited one after another. Every beast gets its own timer, and the single final
    /// delay must cover the slowest one. With no affected beasts the wait stays 0.
    /// </summary>
    private IEnumerator ApplyCascade(UIManager uiManager, SfxManager sfxManager) {
        sfxManager.PlayDefinitionWithName("GodraySelects", volume: 1f);

        float waitTime = 0f;

        for (int i = 0; i < _affectedBeasts.Count; i++) {
            Beast beast = _affectedBeasts[i];
            UIBeast uiBeast = _affectedUIBeasts[i];
            int popChange = _popChanges[i];
            // The lambda needs its own copy of the index, because a for loop variable is shared
            // across iterations and a captured i would read its final value.
            int beastIndex = i;

            // When skipping, a fixed distance of 400 is used, giving 400 × 0.0025 = 1 second
            // before T scaling.
            float beastDistance = _skipping ? 400f : GetBeastDistance(uiManager, uiBeast);
            float cascadeDistanceDelay = uiManager.T(beastDistance * 0.0025f);
            var timer = new AutoTimer(uiBeast, cascadeDistanceDelay);

            timer.onTimerEndOnce += () => {
                sfxManager.PlayDefinitionWithName("Jealousy", volume: 1f);
                uiBeast.FaceBeasts(_sourceUIBeasts);

                // Volume rises with position in the list, from 0.5 for the first beast towards 1
                // without reaching it. For example, index 2 of 4 gives 0.75.
                float volumeRamp = Mathf.Lerp(0.5f, 1f, (float)beastIndex / _affectedUIBeasts.Count);

                OnCascadeHit(uiManager, sfxManager, beast, uiBeast, popChange, beastIndex, cascadeDistanceDelay, volumeRamp);
            };

            // Taking the maximum lets the latest-finishing beast set the total wait.
            waitTime = Mathf.Max(waitTime, GetWaitTime(cascadeDistanceDelay, _affectedBeasts.Count));
        }

        yield return new Delay(uiManager.T(waitTime));
    }

    /// <summary>
    /// Vertical offsets weigh 1.5 and horizontal offsets 0.75, so a beast above or below a source
    /// is reached later than one equally far to the side. For example, offsets (100, 40) become
    /// (75, 60), a magnitude of about 96, which gives a delay of 0.24 before T.
    /// </summary>
    private float GetBeastDistance(UIManager uiManager, UIBeast uiBeast) {
        float xWeight = 0.75f;
        float yWeight = 1.5f;

        float minDistance = Mathf.Infinity;

        foreach (var sourceUIBeast in _sourceUIBeasts) {
            Vector2 difference = new Vector2(
                Mathf.Abs(uiBeast.transform.position.x - sourceUIBeast.transform.position.x) * xWeight,
                Mathf.Abs(uiBeast.transform.position.y - sourceUIBeast.transform.position.y) * yWeight
            );

            minDistance = Mathf.Min(minDistance, difference.magnitude);
        }

        // Infinity remains only when there are no sources at all. The error is logged and 0 is
        // returned, so the hit fires without delay.
        if (float.IsPositiveInfinity(minDistance)) {
            Logging.LogError("Failed to find cascade source beast");
            return 0;
        }

        return minDistance;
    }
}
