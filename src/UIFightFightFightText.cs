/*
 * Shows three stacked fight text lines, each revealed by its own Show call, and fades all three
 * together before deactivating them. Init must run before the lines are reused, because a fade
 * lowers their alpha and the Show methods don't restore it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIFightFightFightText : MonoBehaviour
{
	public TextMeshPro _topFightText;
	public TextMeshPro _middleFightText;
	public TextMeshPro _bottomFightText;

	public ManualTween _fightTextAppearTween = new ManualTween(EasingEquations.BackEaseOut);
	public ManualTween _fightTextFadeTween = new ManualTween(EasingEquations.CubicEaseOut);

	public void Init()
	{
		// Alpha is restored here because HideFightText leaves it lowered.
		_topFightText.SetAlpha(1f);
		_middleFightText.SetAlpha(1f);
		_bottomFightText.SetAlpha(1f);
		_topFightText.gameObject.SetActive(false);
		_middleFightText.gameObject.SetActive(false);
		_bottomFightText.gameObject.SetActive(false);
	}

	public void ShowTopFightText()
	{
		_topFightText.gameObject.SetActive(true);
	}

	public void ShowMiddleFightText()
	{
		_middleFightText.gameObject.SetActive(true);
	}

	public void ShowBottomFightText()
	{
		_bottomFightText.gameObject.SetActive(true);
	}

	public void HideFightText(float duration)
	{
		// Update sets alpha to 1 - t; the lines are switched off only when the tween ends.
		_fightTextFadeTween.Start(duration);
		_fightTextFadeTween.onTweenEndOnce += delegate
		{
			_topFightText.gameObject.SetActive(false);
			_middleFightText.gameObject.SetActive(false);
			_bottomFightText.gameObject.SetActive(false);
		};
	}

	private void Start()
	{
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
	}

	private void Update()
	{
		if (_fightTextFadeTween.running)
		{
			float t = _fightTextFadeTween.Update();
			_topFightText.SetAlpha(1f - t);
			_middleFightText.SetAlpha(1f - t);
			_bottomFightText.SetAlpha(1f - t);
		}
	}

	private void OnDestroy()
	{
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
		}
	}

	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_fightTextAppearTween);
		GameManager.instance.uiManager.ChangeDuration(_fightTextFadeTween);
	}
}
