/*
 * Passes an alpha value to the SVGImage on this GameObject, fetched once and cached.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class StarSocket : MonoBehaviour {
    private SVGImage _img;
    /// <summary>
    /// Runs GetComponent only while the cached field is null, so later calls reuse it.
    /// </summary>
    private SVGImage img => _img == null ? _img = GetComponent<SVGImage>() : _img;

    public void SetAlpha(float a) {
        img.SetAlpha(a);
    }
}
