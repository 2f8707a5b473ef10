/*
 * Keeps a gold crown bobbing up and down and fades a white crown and glow layer in or out on
 * request, with matching sounds. Two tweens, one per direction, drive the same alpha setter from
 * Update, and starting either one cancels the other so they never both write alpha. Awake
 * subscribes to the UI cancel event and OnDestroy removes that subscription; on cancel both tweens
 * are passed to uiManager.ChangeDuration.
 */
using UnityEngine;

public class UIOmnibeastMarker : MonoBehaviour
{
    public SVGImporter.SVGRenderer _goldCrown;
    public SVGImporter.SVGRenderer _whiteCrown;
    public SVGImporter.SVGRenderer _glow;

    public ManualTween _startGlowTween;
    public ManualTween _endGlowTween;

    public float _crownBobAmplitude;
    public float _crownBobFrequency;

    public void StartGlow(BaseDurational.Duration duration)
    {
        _endGlowTween.Cancel(false);
        _whiteCrown.gameObject.SetActive(true);
        _goldCrown.gameObject.SetActive(true);
        _glow.gameObject.SetActive(true);
        _startGlowTween.Start(duration, 0, 1,null);
        GameManager.instance.sfxManager.PlayDefinitionWithName("OmnibeastCrownGlowIn",1f);
        GameManager.instance.sfxManager.PlayDefinitionWithName("OmnibeastCrownGlowLoop", 1f);
    }

    public void EndGlow(BaseDurational.Duration duration)
    {
        _startGlowTween.Cancel(false);
        // Deactivation waits for the fade tween to end, and the gold crown is left active.
        _endGlowTween.onTweenEndOnce += () =>
        {
            _whiteCrown.gameObject.SetActive(false);
            _glow.gameObject.SetActive(false);
        };
        _endGlowTween.Start(duration, 0, 1, null);
        // The loop sound started in StartGlow is stopped here by name.
        GameManager.instance.sfxManager.StopSoundEffect("OmnibeastCrownGlowLoop");
        GameManager.instance.sfxManager.PlayDefinitionWithName("OmnibeastCrownGlowOut", 1f);
    }

    public void Show()
    {
        _goldCrown.gameObject.SetActive(true);
        _whiteCrown.gameObject.SetActive(false);
        _glow.gameObject.SetActive(false);
    }

    public void Hide()
    {
        _goldCrown.gameObject.SetActive(false);
        _whiteCrown.gameObject.SetActive(false);
        _glow.gameObject.SetActive(false);
    }

    void Awake()
    {
        GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }

	void Update ()
	{
	    if (_startGlowTween.running)
	    {
	        float t = _startGlowTween.Update();
	        SetGlowT(t);
	    }

	    if (_endGlowTween.running)
	    {
	        float t = _endGlowTween.Update();
	        SetGlowT(t);
	    }

        // Position is replaced, not offset: x and z are zero and y follows a sine, so an amplitude
        // of 5 keeps y between -5 and 5.
        transform.localPosition = Vector3.zero.WithY(Mathf.Sin(Time.time * _crownBobFrequency) * _crownBobAmplitude);
    }

    void OnDestroy()
    {
        GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }

    void OnCancelUI()
    {
        GameManager.instance.uiManager.ChangeDuration(_startGlowTween);
        GameManager.instance.uiManager.ChangeDuration(_endGlowTween);
    }

    private void SetGlowT(float t)
    {
        // Both layers share one alpha, so t = 0.5 leaves each half transparent.
        _whiteCrown.SetAlpha(t);
        _glow.SetAlpha(t);
    }
}
