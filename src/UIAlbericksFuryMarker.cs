/*
 * Shows a ring of pips that counts down. Awake creates _totalPips copies of the prefab, spaces
 * them evenly around a circle and makes them all alive. Callers set or remove live pips, and
 * onMarkerFinished fires once every pip has finished dying. The GameManager's competitive collapse
 * start and cancel events drive a background glow fade and an expand or contract of the pip
 * parent. Each of these animations is a ManualTween stepped in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

public class UIAlbericksFuryMarker : MonoBehaviour
{
	public delegate void OnMarkerFinished();
	
	public UIAlbericksFuryPip  _pipPrefab;
	public Transform           _pipParentTransform;
	public SVGRenderer         _backgroundGlow;
	public ManualTween         _glowAppearTween;
	public ManualTween         _glowDisappearTween;
	public ManualTween         _expandTween;
	public ManualTween         _contractTween;
	public float               _pipParentContractedScale;
	public float               _pipParentExpandedScale;
	
	public int                          _totalPips;
	[Header("Internal")] 
	public List<UIAlbericksFuryPip>     _pips;
	
	public event OnMarkerFinished onMarkerFinished;
	
	// ------------------------------------------------ PUBLIC ------------------------------------------------
	public void SetPips(int pips)
	{
		for (int i = 0; i < _pips.Count; i++) 
		{
			var pip = _pips[i];
			if (i < pips) 
			{
				if (!pip.IsAlive()) 
				{
					pip.Live();
				}
			}
			else
			{
				if (pip.IsAlive()) 
				{
					pip.Die();
				}
			}
		}
	}

	public void DecreasePips()
	{
		// Last throws when no pip is alive, so call this only while GetPips is above zero. Dying
		// pips are skipped, so each call removes the next live pip.
		var pip = _pips.Where(p => p.IsAlive()).Last();
		pip.Die();
        GameManager.instance.sfxManager.PlayDefinitionWithName("AlbericksFuryCountdown", 1.0f);
	}

	public int GetPips()
	{
		return _pips.Where(p => p.IsAlive()).Count();
	} 
	
	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void SetScale(float scale)
	{
		transform.SetXYScale(scale);
	}

	public void SetPosition(Vector3 position)
	{
		transform.position = position;
	}

	public void SetPipsAlpha(float alpha)
	{
		foreach (var pip in _pips) 
		{
			pip.SetAlpha(alpha);
		}
	}
	
	// ------------------------------------------------ PRIVATE ------------------------------------------------
	void Awake()
	{
		// The glow stays invisible until a collapse starts.
		_backgroundGlow.SetAlpha(0.0f);
		
		GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse  += OnStartCompetitiveCollapse;
		GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnCancelCompetitiveCollapse;
		
		for (int i = 0; i < _totalPips; i++)
		{
			var pip = Instantiate(_pipPrefab, _pipParentTransform);
			pip.onPipFinished += OnPipFinished;
			pip.Live();
			_pips.Add(pip);
			// Each pip is turned i * 360 / _totalPips degrees about Z, so 8 pips sit 45 degrees
			// apart.
			pip.transform.localRotation = Quaternion.AngleAxis(i * 360.0f / _totalPips, Vector3.forward);
		}
	}
	

	void Update()
	{
		if (_glowAppearTween.running)
		{
			var value = _glowAppearTween.Update();
			_backgroundGlow.SetAlpha(value);
		}
		
		if (_glowDisappearTween.running)
		{
			var value = _glowDisappearTween.Update();
			_backgroundGlow.SetAlpha(value);
		}

		if (_expandTween.running)
		{
			var value = _expandTween.Update();
			SetPipParentScale(Mathf.Lerp(_pipParentContractedScale, _pipParentExpandedScale, value));
		}

		if (_contractTween.running)
		{
			var value = _contractTween.Update();
			// The contract tween also runs from 0 to 1, so the lerp endpoints are swapped to
			// shrink.
			SetPipParentScale(Mathf.Lerp(_pipParentExpandedScale, _pipParentContractedScale, value));
		}
			
	}

	private void OnPipFinished()
	{
		// A pip that has been revived, or is still dying, keeps the marker from finishing.
		if (_pips.All(p => p.IsDead()))
		{
			if (onMarkerFinished != null) 
			{
				onMarkerFinished ();
			}
		}
	}

	private void OnStartCompetitiveCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
	{
		// The opposite tweens are cancelled without events so they don't fight the new ones over
		// glow alpha and scale.
		_glowDisappearTween.Cancel(doEvents: false);
		_contractTween.Cancel(doEvents: false);
		_glowAppearTween.Start(0.3f, 0.0f, 1.0f);
		_expandTween.Start(0.2f, 0.0f, 1.0f);
	}
	
	private void OnCancelCompetitiveCollapse()
	{
		_glowAppearTween.Cancel(doEvents: false);
		_expandTween.Cancel(doEvents: false);
		_glowDisappearTween.Start(0.3f, 1.0f, 0.0f);
		_contractTween.Start(0.2f, 0.0f, 1.0f);
	}
	
	private void SetPipParentScale(float scale)
	{
		_pipParentTransform.transform.SetXYScale(scale);
	}

}
