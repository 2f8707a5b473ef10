/*
 * Shows a planet icon with a moon that slides along a horizontal orbit. The moon tracks a size
 * value while live and is centred and hidden once passed.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIWeightCount : MonoBehaviour
{
    public float orbitRadius = 50f;

    public Image planet;
    public Image moon;

    public Sprite beforeLive;
    public Sprite live;
    public Sprite passed;

    public float normalScale;
    public float liveScale;

    public EaseType ease;

    public bool debugSizeBool;
    public float debugSize;
    public float easeOutcome;

    public void Init()
    {
        planet.overrideSprite = beforeLive;
        planet.transform.localScale = new Vector3(normalScale, normalScale, normalScale);
        // Starts the moon hidden at the left end of the orbit.
        SetMoonX(-orbitRadius);
        moon.SetAlpha(0);
    }

    public void Update()
    {
        if(debugSizeBool)
        {
            SetSize(debugSize, false);
            easeOutcome = Easing.EaseInOut(debugSize/2f, ease);
        }
    }

    public void SetSize(float size, bool over)
    {
        Logging.LogInfo(size);
        planet.overrideSprite = over ? passed : live;
        planet.transform.localScale = new Vector3(liveScale, liveScale, liveScale);
        // Size is halved before easing. If the ease maps 0 to 0 and 1 to 1, sizes 0 and 2 put the
        // moon at -orbitRadius and +orbitRadius.
        SetMoonX((Easing.EaseInOut(size/2f, ease) - 0.5f) * orbitRadius * 2f);
        moon.SetAlpha(1);
    }

    public void Pass()
    {
        // Centres and hides the moon, and puts the planet back at normal scale with the passed
        // sprite.
        SetMoonX(0f);
        planet.overrideSprite = passed;
        planet.transform.localScale = new Vector3(normalScale, normalScale, normalScale);
        moon.SetAlpha(0);
    }

    private void SetMoonX(float x)
    {
        Logging.LogInfo("set x " + x + " " + x/orbitRadius);
        Vector3 moonPosition = moon.transform.localPosition;
        moonPosition.x = x;
        moon.transform.localPosition = moonPosition;
    }
}
