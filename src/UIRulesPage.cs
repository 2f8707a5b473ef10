/*
 * Plays the rules page entrance as a coroutine in three phases of about a second each. The rules
 * window grows to 50 times scale while moving to the origin, then the background and title fade
 * in, then the viewport mask fills to reveal the text. The buttons and scroll bar then appear, and
 * the window is put back to its starting transform and tweened out. Reset stops a running entrance
 * and restores that transform.
 */
using System.Collections;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIRulesPage : MonoBehaviour
{
    public UITutorialIris _rulesWindow;
    public SVGImage _rulesPageBackground;
    public GameObject _rulesContent;
    public GameObject _backToGameButton;

    public ScrollRect _scrollRect;
    public Image _viewportMask;
    public GameObject _scrollBarBackground;
    public GameObject _scrollBarHandle;

    public TextMeshProUGUI _titleText;

    public Vector3 _initialWindowSize;
    public Vector3 _initialWindowPos;

    private Coroutine _rulesPageCoroutine;

    public void OpenRulesPage()
    {
        // Everything revealed later is hidden first, so each phase starts from empty.
        _rulesPageBackground.SetAlpha(0);
        _titleText.SetAlpha(0);
        _viewportMask.fillAmount = 0f;
        _scrollBarBackground.SetActive(false);
        _scrollBarHandle.SetActive(false);
        _backToGameButton.SetActive(false);
        _rulesPageCoroutine = StartCoroutine(RulesPageEntrance());
    }

    public void Reset()
    {
        // Does nothing once the entrance has finished, since the coroutine clears its own handle.
        if (_rulesPageCoroutine != null)
        {
            StopCoroutine(_rulesPageCoroutine);
            _rulesPageCoroutine = null;
            _rulesWindow.transform.localScale = _initialWindowSize;
            _rulesWindow.transform.localPosition = _initialWindowPos;
        }
    }

    IEnumerator RulesPageEntrance()
    {
        float timer = 0;
        // Captured at the start of each entrance, so Reset and the final step restore the size
        // from before the growth.
        _initialWindowSize = _rulesWindow.transform.localScale;
        _initialWindowPos = _rulesWindow.transform.localPosition;
        while (timer <= 1)
        {
            _rulesWindow.transform.localScale = Vector3.Lerp(_initialWindowSize, Vector3.one * 50f, timer);
            _rulesWindow.transform.localPosition = Vector3.Lerp(_initialWindowPos, Vector3.zero, timer);
            // The timer advances by frame time, so each loop takes about one second at any frame
            // rate.
            timer += Time.deltaTime;
            yield return null;
        }
        _scrollRect.gameObject.SetActive(true);
        _scrollRect.viewport.anchorMin = Vector2.zero;
        _scrollRect.viewport.anchorMax = Vector2.one;

        _scrollRect.verticalNormalizedPosition = 1;
        timer = 0;
        while (timer <= 1)
        {
            _rulesPageBackground.SetAlpha(timer);
            _titleText.SetAlpha(timer);
            timer += Time.deltaTime;
            yield return null;
        }
        // The loop can stop with the timer just under 1, so the background is forced fully opaque.
        _rulesPageBackground.SetAlpha(1);
        
        timer = 0f;
        while (timer <= 1)
        {
            _viewportMask.fillAmount = timer;
            timer += Time.deltaTime;
            yield return null;
        }
        _backToGameButton.SetActive(true);
        _scrollBarBackground.SetActive(true);
        _scrollBarHandle.SetActive(true);
        _rulesWindow.transform.localScale = _initialWindowSize;
        _rulesWindow.transform.localPosition = _initialWindowPos;
        _rulesWindow.TweenOut(null);
        _rulesPageCoroutine = null;
    }
}
