/*
 * Holds nine SVG asset references in Unity-serialized public fields: land, air and sea, each in
 * empty, full and fullFab forms.
 */
using UnityEngine;

/// <summary>
/// A ScriptableObject that holds SVG assets.
/// </summary>
public class BestiaryAssets : ScriptableObject
{

    /// <summary>
    /// Unity saves these references with the asset.
    /// </summary>
    public SVGImporter.SVGAsset landEmpty;
    public SVGImporter.SVGAsset airEmpty;
    public SVGImporter.SVGAsset seaEmpty;
    public SVGImporter.SVGAsset landFull;
    public SVGImporter.SVGAsset airFull;
    public SVGImporter.SVGAsset seaFull;
    public SVGImporter.SVGAsset landFullFab;
    public SVGImporter.SVGAsset airFullFab;
    public SVGImporter.SVGAsset seaFullFab;

}
