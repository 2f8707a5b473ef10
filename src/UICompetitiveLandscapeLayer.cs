/*
 * Swaps one landscape layer's art by region. Start remembers the layer's original asset and scroll
 * speed, and SetRegion uses the first substitution listed for the region, or restores those
 * originals when none matches. A layer drives either an SVGRenderer or a looping scroll layer, and
 * only the scroll layer takes a speed.
 */
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

public class UICompetitiveLandscapeLayer : MonoBehaviour
{
    [System.Serializable]
    public class AssetSubstitutions
    {
        public BeastModel.Element region;
        public SVGAsset svgAsset;
        public float scrollSpeed;
    }

    public SVGRenderer _maybeSVGRenderer;
    public UILoopingScrollLayer _maybeLoopingScrollLayer;
    public List<AssetSubstitutions> _substitutions;

    private SVGAsset _originalAsset;
    private float _originalScrollSpeed;

    public void SetRegion(BeastModel.Element region)
    {
        var substitution = _substitutions.FirstOrDefault(s => s.region == region);
        SVGAsset asset = null;
        float scrollSpeed = 0f;
        if(substitution != null)
        {
            asset = substitution.svgAsset;
            scrollSpeed = substitution.scrollSpeed;
        }
        else
        {
            // The originals are captured in Start, so a SetRegion call made before Start would
            // restore a null asset and a speed of zero.
            asset = _originalAsset;
            scrollSpeed = _originalScrollSpeed;
        }

        if(_maybeSVGRenderer != null)
        {
            _maybeSVGRenderer.vectorGraphics = asset;            
        }
        else
        {
            _maybeLoopingScrollLayer.SetLayerAsset(asset);
            _maybeLoopingScrollLayer.speed = scrollSpeed;
        }
    }

    void Start()
    {
        if(_maybeSVGRenderer != null)
        {
            _originalAsset = _maybeSVGRenderer.vectorGraphics;
        }
        else
        {
            _originalAsset = _maybeLoopingScrollLayer.GetLayerAsset();
            _originalScrollSpeed = _maybeLoopingScrollLayer.speed;
        }
    }
}
