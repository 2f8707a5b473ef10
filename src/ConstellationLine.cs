using UnityEngine;

/// <summary>
/// A line between two stars of a constellation, drawn along its x axis; it shows the given proportion of its length.
/// </summary>
public class ConstellationLine : MonoBehaviour
{
    public void SetShrinkPos(float proportion)
    {
        transform.localScale = transform.localScale.WithX(Mathf.Clamp01(proportion));
    }
}
