/*
 * Adds a child object that draws the spooky bone SVG over this bone, scaled up fourfold and offset
 * by -0.1 on z.
 */
using UnityEngine;
using SVGImporter;

public class ResurrectingBone : MonoBehaviour
{
    public SVGAsset spookyBoneAsset;

    public void MakeBoneSpooky()
    {
        var childBoneGO = new GameObject();
        var renderer = childBoneGO.AddComponent<SVGRenderer>();
        renderer.vectorGraphics = spookyBoneAsset;

        childBoneGO.transform.SetParent(gameObject.transform, false);
        childBoneGO.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
        childBoneGO.transform.localScale = new Vector3(4.0f, 4.0f, 0.0f);
    }
}
