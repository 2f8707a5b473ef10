/*
 * One fragment of a fart cloud: an SVG image with random placement, size and rotation that can
 * fade out through its own ManualTween. The owning cloud drives it through ResetFragment,
 * StartTween, OverwriteParticle and FadeOut. The fragment itself only advances the fade in Update
 * and reacts to UI cancel.
 */
using System.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIFancyPranceFartFragment : MonoBehaviour
{
	public SVGImage _fragmentRenderer;
	public ManualTween _fragmentFadeTween;
	public SVGAsset _fartElement;
	public bool _fading;
	public bool Fading => _fading;

	public void StartTween(UIManager uiManager, SVGAsset fartElement)
	{
		_fartElement = fartElement;
		_fading = false;
		_fragmentRenderer.SetAlpha(1f);
	}

	public void FadeOut(float duration, SVGAsset fartElement)
	{
		_fartElement = fartElement;
		_fading = true;
		_fragmentFadeTween.Start(duration, 0f, 1f);
		// When the fade ends, the fragment is rerolled with the stored graphic at alpha 0. _fading
		// stays true, so the cloud never picks this fragment for thinning again.
		_fragmentFadeTween.onTweenEndOnce += () => ResetFragment(_fartElement);
	}
	
	public void ResetFragment(SVGAsset fartElement)
	{
		_fartElement = fartElement;
		_fragmentRenderer.SetAlpha(0f);
		_fragmentRenderer.vectorGraphics = fartElement;
		// Scale is between 0.1 and 1. Pieces larger than 0.75 are placed within radius 25 instead
		// of 50, which keeps big pieces near the centre.
		_fragmentRenderer.transform.localScale = Vector3.one * Random.Range(0.1f, 1f);
		float offsetZone = _fragmentRenderer.transform.localScale.x > .75f ? 25f : 50f;
		Vector2 randomOffset = Random.insideUnitCircle * offsetZone;
		_fragmentRenderer.transform.localPosition = new Vector3(randomOffset.x, randomOffset.y, 1f);
		_fragmentRenderer.transform.localRotation = Quaternion.Euler(Vector3.zero.WithZ(Random.value * 180f / 3.14f));
	}

	public void OverwriteParticle(SVGAsset fartElement)
	{
		_fragmentRenderer.vectorGraphics = fartElement;
		_fartElement = fartElement;
	}
	
    private void Start()
    {
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }

    private void Update()
    {
		if (_fragmentFadeTween.running)
		{
			float sample = _fragmentFadeTween.Update();
			// Taking the minimum with the current alpha means the alpha can only drop while the
			// fade runs, never rise.
			_fragmentRenderer.SetAlpha(Mathf.Min(_fragmentRenderer.color.a, sample));
		}
    }

	private void OnDestroy()
	{
		// GameManager.instance is checked because this handler may run during teardown, after the
		// game manager is gone.
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
		}
	}
	
    private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_fragmentFadeTween);
	}
}
