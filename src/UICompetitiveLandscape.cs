/*
 * Applies one region to every landscape layer, and each layer swaps its own art and scroll speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICompetitiveLandscape : MonoBehaviour
{
    public List<UICompetitiveLandscapeLayer> _layers;

    public void SetRegion(BeastModel.Element region)
    {
        foreach(var layer in _layers)
        {
            layer.SetRegion(region);
        }
    }
}
