/*
 * Rebuilds the row on each call: it destroys the stacks placed last time, places one stack per
 * beast at spacing steps from x 0, then shifts them all left by half the row's width so the row is
 * centred on this transform.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lines up the surviving beasts on the co-op victory screen, one image stack each, spacing apart.
/// </summary>
public class VictoryBeasts : MonoBehaviour
{
    public BeastImageStack beastPrefab;
    public float spacing = 150f;

    private readonly List<BeastImageStack> _placed = new List<BeastImageStack>();

    public void PlaceBeasts(IEnumerable<Beast> beasts)
    {
        foreach (var stack in _placed) {
            Destroy(stack.gameObject);
        }
        _placed.Clear();
        if (beastPrefab == null) {
            // Without a prefab the old row is still cleared, and nothing is placed.
            return;
        }
        foreach (var beast in beasts) {
            var stack = Instantiate(beastPrefab, transform, false);
            stack.transform.localPosition = new Vector3(_placed.Count * spacing, 0f, 0f);
            stack.SetParts(beast.definition, beast.definition.startChangeAfterPop);
            _placed.Add(stack);
        }
        // For example, three beasts with spacing 150 sit at 0, 150 and 300; the width is 300, so
        // they move to -150, 0 and 150.
        float width = (_placed.Count - 1) * spacing;
        foreach (var stack in _placed) {
            stack.transform.localPosition = stack.transform.localPosition.WithX(stack.transform.localPosition.x - width / 2f);
        }
    }
}
