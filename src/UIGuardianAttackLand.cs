/*
 * Throws a volley of boulders from the guardian at a beast and leaves an impact cloud where each
 * one lands. Attack splits the beast's popAfterLastCascade among _numBoulders boulders and spawns
 * them with staggered delays. It returns a Delay as long as the longest value any boulder's Init
 * reports. Update polls the live boulders, spawning a cloud for each one that finishes and
 * removing it from the list. Once the list empties, Update tells the latest cloud to dissolve.
 * Clear destroys any leftover boulders and the tracked cloud; it runs on enable and on game reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGuardianAttackLand : UIGuardianAttack {
    public GameObject _boulderPrefab;
    public GameObject _impactCloudPrefab;
    public bool _isPlaying = false;
    public int _numBoulders;
    public float _maxBoulderDelay;
    public List<UILandAttackBoulder> _boulders;
    public UILandAttackImpactClouds _impactClouds = null;
    [ContextMenuItem("Attack", "DebugAttack")]
    public UIBeast debugBeast;

    private void OnEnable() {
        Clear();
        if (GameManager.instance != null) {
            GameManager.instance.onResetGame += Reset;
        }
    }

    private void OnDisable() {
        if (GameManager.instance != null) {
            GameManager.instance.onResetGame -= Reset;
        }
    }

    void Reset() {
        Clear();
    }

    private void Update() {
        // Finished boulders are collected first and removed after the loop, because removing from
        // a List while enumerating it throws.
        if (_boulders.Count > 0) {
            List<UILandAttackBoulder> toRemove = new List<UILandAttackBoulder>();
            foreach (UILandAttackBoulder boulder in _boulders) {
                if (boulder.Finished) {
                    toRemove.Add(boulder);
                    // Each call overwrites _impactClouds, so Dissolve and Clear reach only the
                    // most recently spawned cloud.
                    InstantiateCloud(boulder.transform.position);
                }
            }
            foreach (UILandAttackBoulder boulder in toRemove) {
                _boulders.Remove(boulder);
            }
            if (_boulders.Count == 0) {
                // Runs once, on the frame the last boulder finishes. The outer Count check stops
                // it from repeating on later frames.
                _impactClouds.Dissolve();
            }
        }
    }

    public void DebugAttack() {
        Attack(debugBeast, debugBeast);
    }

    public override YieldInstruction Attack(UIBeast uiBeastToTarget, UIBeast uiBeastToKill, float duration = 1f) {
        _isPlaying = true;
        transform.localPosition = transform.localPosition.WithZ(-800.0f);
        Vector2 guardianPos = transform.position.xy();
        Vector2 beastPos = uiBeastToTarget.transform.position.xy();
        // The boulders get both the guardian's and the beast's positions, and only the targeted
        // beast sets the damage.
        float delay = FlingBoulders(new List<Vector2> { guardianPos, beastPos }, new List<UIBeast> { uiBeastToTarget });
        return new Delay(delay);
    }

    float FlingBoulders(List<Vector2> targets, List<UIBeast> uiBeasts) {
        // One counter per boulder, each starting at 0.
        List<int> numBoulderTargets = new List<int>(_numBoulders);
        for (int i = 0; i < _numBoulders; i++) {
            numBoulderTargets.Add(0);
        }
        // Damage is dealt one point at a time, from the last boulder backwards. Example: 4
        // boulders and 6 damage give [1,1,1,1] after the first pass and [1,1,2,2] after the
        // second. Zero damage leaves every count at 0.
        int remainingDamage = uiBeasts[uiBeasts.Count - 1].beast.popAfterLastCascade;
        while (remainingDamage > 0) {
            for (int j = numBoulderTargets.Count - 1; j >= 0; j--) {
                if (remainingDamage > 0) {
                    numBoulderTargets[j]++;
                    remainingDamage--;
                }
            }
        }
        _boulders = new List<UILandAttackBoulder>();
        // The first boulder launches at once with count 0. The second waits the full
        // _maxBoulderDelay with the last count, so the volley spans the whole window.
        float delay1 = InstantiateBoulderWithDelay(targets, uiBeasts, 0.0f, 0, numBoulderTargets[0]);
        float delay2 = InstantiateBoulderWithDelay(targets, uiBeasts, _maxBoulderDelay, 1, numBoulderTargets[_numBoulders - 1]);
        float longestDelay = Mathf.Max(delay1, delay2);
        // This loop uses counts 1 to _numBoulders - 2 with random delays inside the window.
        // Together with the two calls above, each count is used once.
        for (int i = 0; i < _numBoulders - 2; i++) {
            float launchDelay = UnityEngine.Random.Range(0.0f, _maxBoulderDelay);
            float boulderDelay = InstantiateBoulderWithDelay(targets, uiBeasts, launchDelay, i + 2, numBoulderTargets[i + 1]);
            longestDelay = Mathf.Max(boulderDelay, longestDelay);
        }
        // The returned Delay lasts until the slowest boulder's reported time.
        return longestDelay;
    }

    void Clear() {
        foreach (UILandAttackBoulder boulder in _boulders) {
            Destroy(boulder.gameObject);
        }
        if (_impactClouds != null) {
            Destroy(_impactClouds.gameObject);
        }
        _boulders.Clear();
        _isPlaying = false;
    }

    float InstantiateBoulderWithDelay(List<Vector2> targets, List<UIBeast> uiBeasts, float delay, int index, int damage) {
        UILandAttackBoulder boulder = Instantiate(_boulderPrefab, transform).GetComponent<UILandAttackBoulder>();
        // The index sets z to (index + 2) * 0.01, so index 0 sits at 0.02 and index 3 at 0.05,
        // giving each boulder its own depth.
        boulder.transform.position = boulder.transform.position.WithZ((index + 2) * 0.01f);
        _boulders.Add(boulder);
        return boulder.Init(GameManager.instance.uiManager, targets, uiBeasts, delay, damage);
    }

    void InstantiateCloud(Vector2 position) {
        _impactClouds = Instantiate(_impactCloudPrefab, transform).GetComponent<UILandAttackImpactClouds>();
        // A cloud keeps the boulder's x and y, at world z 0.1.
        _impactClouds.transform.position = new Vector3(position.x, position.y, 0.1f);
    }
}
