/*
 * Plays a burst effect in which each explosion element grows to double size over 0.3s and then
 * fades out over 0.3s, driven from Update. If there is a target beast that is not extinct, the
 * burst is coloured by its element, or red when negative. That case also spawns _starValue stars
 * and registers a boost through FancyPranceManager. Without such a target, the burst is red and
 * nothing else happens.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public class UIFancyPranceExplosion : MonoBehaviour
{
	[Serializable]
	public struct ExplosionElement
	{
		public SVGRenderer renderer;
		public ManualTween growTween;
		public ManualTween fadeTween;
	}

	public List<ExplosionElement> _explosionElements;
	public ManualTween _starTween;
	public ParticleSystem _burstParticles;
	public Color _airColour;
	public Color _landColour;
	public Color _seaColour;
	public int _starValue;
	
	[Header("Internal")]
	public UIBeast _maybeTargetBeast;
	public List<Star> _stars;

	public void Explode(FancyPranceManager fancyPranceManager, UIBeast maybeTargetBeast, bool negative)
	{
		// The handler attached next chains the fade, starting it when each element's grow tween
		// ends.
		_explosionElements.ForEach(element => element.growTween.Start(0.3f, 0f, 1f));
		
		_explosionElements.ForEach(element =>
		{
			element.growTween.onTweenEnd += () =>
			{
				element.fadeTween.Start(0.3f, 1f, 0f);
			};
		});
			
		var burstMain = _burstParticles.main;
		// The burst stays white if the element matches none of the three cases.
		Color color = Color.white;
		
		if (maybeTargetBeast != null && !maybeTargetBeast.beast.extinct)
		{
			_maybeTargetBeast = maybeTargetBeast;
			
			switch (maybeTargetBeast.beast.element)
			{
				case BeastModel.Element.Air:
					color = _airColour;
					break;
				case BeastModel.Element.Land:
					color = _landColour;
					break;
				case BeastModel.Element.Sea:
					color = _seaColour;
					break;
			}
			
			// The star count uses the same _starValue that becomes the boost increase and the
			// override value below.
			for (int i = 0; i < _starValue; i++)
				GameManager.instance.uiManager.uiWorld.stars.CreateStar(transform.position, Star.Variety.Normal);

			burstMain.startColor = negative ? Color.red : color;
			// Passing null for the player makes the manager record the region as Air. Position 2
			// is passed as given.
			fancyPranceManager.AddBeastForBoost(null, _starValue, _maybeTargetBeast.beast.element.AsElementEffect(), 2, maybeTargetBeast.beast, _maybeTargetBeast.beast.element.AsElementEffect(), _starValue);
		}
		else
			burstMain.startColor = Color.red;
	}

	private void Start()
	{
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
		
		// Elements start at zero scale and stay invisible until Explode.
		_explosionElements.ForEach(element => element.renderer.transform.localScale = Vector3.zero);
	}

	private void Update()
	{
		_explosionElements.ForEach(element =>
		{
			if (element.growTween.running)
			{
				float t = element.growTween.Update();
				// Progress t from 0 to 1 maps to scale 0 to 2; for example, t=0.5 gives 1.
				element.renderer.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 2f, t);
			}

			if (element.fadeTween.running)
			{
				float t = element.fadeTween.Update();
				// The fade runs from 1 to 0 and is used directly as the alpha.
				element.renderer.SetAlpha(t);
			}
		});
	}
	
	private void OnDestroy()
	{
		GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
	}
	
	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_starTween);
	}
}
