/*
 * Shows the skip button for a competitive collapse. It fades in when the running phase starts with
 * damage steps, takes clicks only once the fade-in ends, and fades out and hides when the collapse
 * is cancelled. Pressing it makes the competitive manager apply all remaining damage at once.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class SkipCollapseButton : MonoBehaviour {

    public SVGImage _skipButton;

    [Header("Internal")]
    public ManualTween _fadeInTween;
    public ManualTween _fadeOutTween;

    public void OnPressSkipCollapse()
    {
        GameManager.instance.collapseManager.competitiveCollapseManager.SkipCollapse();
    }

    void Start()
    {
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCollapseRunning += FadeInButton;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += FadeOutButton;
        GameManager.instance.onResetGame += Reset;

        Reset();
    }

    /// <summary>
    /// The fade-out uses the same 0 to 1 tween value, inverted for alpha.
    /// </summary>
    void Update()
    {
        if(_fadeInTween.running)
        {
            _skipButton.SetAlpha(_fadeInTween.Update());
        }

        if(_fadeOutTween.running)
        {
            _skipButton.SetAlpha(1f - _fadeOutTween.Update());
        }
    }

    void OnDestroy()
    {
        // The null check covers teardown after the game manager is already gone.
        if(GameManager.instance != null)
        {
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCollapseRunning -= FadeInButton;
            GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= FadeOutButton;
            GameManager.instance.onResetGame -= Reset;
        }
    }

    /// <summary>
    /// Transparent, inactive and not clickable; used at start, on game reset and at the end of the
    /// fade-out.
    /// </summary>
    void Reset()
    {
        _skipButton.SetAlpha(0f);
        _skipButton.gameObject.SetActive(false);
        _skipButton.raycastTarget = false;
    }

    /// <summary>
    /// Nothing is shown when there are no steps to skip.
    /// </summary>
    void FadeInButton(bool hasDamadeSteps)
    {
        if (hasDamadeSteps)
        {
            _skipButton.SetAlpha(0f);
            _skipButton.gameObject.SetActive(true);

            _fadeOutTween.Cancel(false);
            _fadeInTween.Start(GameManager.instance.uiManager.T(1), 0f, 1f);

            _fadeInTween.onTweenEnd += delegate
            {
                _skipButton.raycastTarget = true;
            };
        }
    }

    void FadeOutButton()
    {
        _skipButton.raycastTarget = false;

        _fadeInTween.Cancel(false);
        _fadeOutTween.Start(0.3f, 0f, 1f);

        _fadeOutTween.onTweenEnd += delegate
        {
            Reset();
        };
    }
}
