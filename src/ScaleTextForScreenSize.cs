/*
 * Sets the object's uniform scale once at start by blending a screen-density factor with a fixed
 * normal scale.
 */
using UnityEngine;

public class ScaleTextForScreenSize : MonoBehaviour
{
    public bool overrideScale = false;
    public float dpi;
    public int overrideHeight;
    public float normalScale = 1;
    public float proportionFromScreenSize = 1;
    public float startScale = 1;

    public float scaleFactor
    {
        get
        {
            float dpi = Screen.dpi;
            if (this.overrideScale)
            {
                dpi = this.dpi;
            }
            // Any density outside 100 to 1000, including zero, falls back to 160.
            if (dpi < 100f || dpi > 1000f)
            {
                dpi = 160f;
            }
            int height = Screen.currentResolution.height;
            if (this.overrideScale)
            {
                height = this.overrideHeight;
            }
            // For example, 320 dpi at 1920 pixels tall gives about 0.167.
            return dpi / height;
        }
    }

    [ContextMenu("Reset Size")]
    private void Start()
    {
        // Mathf.Lerp clamps the proportion to 0..1, so 0 uses startScale times the factor and 1
        // uses normalScale.
        float scale = Mathf.Lerp(this.startScale * this.scaleFactor, this.normalScale, this.proportionFromScreenSize);
        base.transform.localScale = new Vector3(scale, scale, scale);
    }
}
