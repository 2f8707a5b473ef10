/*
 * Applies one alpha value to the main moon image and to every SVGImage under the success object.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class UIMoon : MonoBehaviour
{
    public SVGImage svgImage;
    public GameObject success;
    public bool succeeded = false;
    private SVGImage[] _successImages = null;

    /// <summary>
    /// Found on first use and cached, so images added later, or inactive at that moment, never get
    /// the alpha.
    /// </summary>
    private SVGImage[] successImages
    {
        get
        {
            if(_successImages == null)
            {
                _successImages = success.GetComponentsInChildren<SVGImage>();
            }

            return _successImages;
        }
    }
    public void SetAlpha(float alpha)
    {
        svgImage.SetAlpha(alpha);
        foreach (var successImage in successImages)
        {
            successImage.SetAlpha(alpha);
        }
    }
}
