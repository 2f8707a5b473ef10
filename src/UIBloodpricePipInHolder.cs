/*
 * Shows a pip as full or empty by swapping the SVG asset on its image when Init is called.
 */
using UnityEngine;
using SVGImporter;

public class UIBloodpricePipInHolder : MonoBehaviour
{
    public SVGAsset fullAsset;
    public SVGAsset emptyAsset;
    public SVGImage svgImage;

    public void Init(bool full)
    {
        svgImage.vectorGraphics = full ? fullAsset : emptyAsset;
    }
}
