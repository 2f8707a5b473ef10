/*
 * Maps a 0–1 collapse progress onto the volcano visuals: magma height, a stepped series of side
 * graphics with countdown sounds on each step, particle emitter width and screenshake strength.
 */
using TMPro;
using UnityEngine;
using SVGImporter;

public class UIVolcano : MonoBehaviour
{
    public bool debug;
    public float debugTime;

    public Transform magma;
    public float magmaStartY;
    public float magmaEndY;

    public SVGRenderer volcanoSides;
    public SVGAsset[] sideAssets;

    public TextMeshProUGUI skyText;

    public ParticleSystem particles;
    public AnimationCurve particlesWidthCurve;

    public Screenshake screenshake;
    public AnimationCurve screenshakeCurve;

    public UITutorialVolcanoOverlay tutorialVolcanoOverlay;

    public int tickI = -1;

    private void Start()
    {
    }

    private void Update()
    {
        if(debug)
        {
            SetTime(debugTime);
        }
    }

    public void SetTime(float time)
    {
        time = Mathf.Clamp01(time);

        magma.localPosition = new Vector3(
            magma.localPosition.x, 
            Mathf.Lerp(magmaStartY, magmaEndY, time), 
            magma.localPosition.z);

        // With 5 side assets, sideLerp = time*3, which gives step 0, 1 or 2, and 3 only at time 1.
        // Asset sideIndex+1 is shown, so sideAssets[0] is never chosen here.
        float sideLerp = time * (sideAssets.Length - 2);
        int sideIndex = Mathf.Clamp(Mathf.FloorToInt(sideLerp), 0, sideAssets.Length - 2);

        // Graphics and sounds change only when the step changes; because tickI is -1 after
        // OnEnable, the first call always counts as a change.
        if(sideIndex != tickI)
        {
            tickI = sideIndex;
            volcanoSides.vectorGraphics = sideAssets[sideIndex+1];

            GameManager.instance.sfxManager.PlayDefinitionWithName("CollapseCountdownTic_" + (sideIndex + 2));
            GameManager.instance.sfxManager.PlayDefinitionWithName("CollapseCountdownDebris");
        }

        // The shape module writes through to the particle system, so setting scale on this local
        // copy changes the emitter.
        var s = particles.shape;
        s.scale = new Vector3(particlesWidthCurve.Evaluate(time), 1, 1);

        screenshake.magnitude = screenshakeCurve.Evaluate(time);
    }

    public void SetSkyText(string text)
    {
        skyText.text = text;
    }

    public void OnDisable()
    {
        var s = particles.shape;
        s.scale = new Vector3(particlesWidthCurve.Evaluate(0), 1, 1);

        particles.Stop();
    }

    public void OnEnable()
    {
        var s = particles.shape;
        s.scale = new Vector3(particlesWidthCurve.Evaluate(0), 1, 1);

        particles.Play();

        // Makes the next SetTime treat its step as new and play the tick sounds.
        tickI = -1;
    }
}
