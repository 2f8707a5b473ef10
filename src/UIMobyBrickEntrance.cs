/*
 * Drives the brick's entrance: a banner fade, a three-leg move of the brick, and a star field it
 * forwards commands to. Init places the brick at the upper target and must run before any move,
 * since Update moves the stored brick. The legs run upper to intro, intro to lower, and lower back
 * to upper. Each leg is lerped between target transforms read every frame, so moving targets are
 * followed.
 */
using UnityEngine;
using SVGImporter;
using UnityEngine.UI;
using TMPro;

public class UIMobyBrickEntrance : MonoBehaviour
{
    public Transform _starTarget;
    public SVGRenderer _legendaryBanner;
    public TextMeshProUGUI _legendaryDescription;
    public Transform _upperMobyBrickTarget;
    public Transform _lowerMobyBrickTarget;
    public Transform _introMobyBrickTarget;
    public Vector3 _mobyBrickEntranceScale;
    public MobyBrickStarField _starField;
    public UIBeast _mobyBrick;

    [Header("Internal")]
    public ManualTween _fadeBannerTween;
    public ManualTween _mobyBrickPreIntroTween;
    public ManualTween _mobyBrickIntroTween;
    public ManualTween _mobyBrickPostIntroTween;

    public void Init(UIBeast mobyBrick)
    {
        // The brick starts at the upper target at entrance scale, ready for the first leg.
        _mobyBrick = mobyBrick;
        _mobyBrick.transform.position = _upperMobyBrickTarget.position;
        _mobyBrick.transform.localScale = _mobyBrickEntranceScale;
    }

    public Transform GetStarTarget()
    {
        return _starTarget;
    }

    /// <summary>
    /// First leg, upper to intro target; if legs overlap, whichever is updated later in Update sets
    /// the position that frame.
    /// </summary>
    public void MoveMobyBrickOnScreen(BaseDurational.Duration duration)
    {
        _mobyBrickPreIntroTween.Start(duration, 0f, 1f);
    }

    public void MoveMobyBrickOffScreen(BaseDurational.Duration duration)
    {
        _mobyBrickIntroTween.Start(duration, 0f, 1f);
    }

    public void MoveMobyBrickAboveScreen(BaseDurational.Duration duration)
    {
        _mobyBrickPostIntroTween.Start(duration, 0f, 1f);
    }

    public void ScaleUpMobyBrick()
    {
        _mobyBrick.transform.localScale = _mobyBrickEntranceScale;
    }

    public void ResetMobyBrickScale()
    {
        _mobyBrick.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Show and hide share one tween with swapped ends: show runs from 0 to 1 and hide from 1 to 0.
    /// </summary>
    public void ShowBanner(BaseDurational.Duration duration)
    {
        _fadeBannerTween.Start(duration, 0f, 1f);
    }

    public void HideBanner(BaseDurational.Duration duration)
    {
        _fadeBannerTween.Start(duration, 1f, 0f);
    }

    /// <summary>
    /// Must run before AccelerateStars or DecelerateStars so the stars have targets and respawn
    /// handlers.
    /// </summary>
    public void InitialiseStarfield()
    {
        _starField.InitialiseStars();
    }

    public void AccelerateStars(BaseDurational.Duration duration)
    {
        _starField.AccelerateStars(duration);
    }

    public void DecelerateStars(BaseDurational.Duration duration)
    {
        _starField.DecelerateStars(duration);
    }

    /// <summary>
    /// Swapped ends only affect star targets set afterwards.
    /// </summary>
    public void SwapStarDirection()
    {
        _starField.FlipDirection();
    }

    private void Start()
    {
        GameManager.instance.uiManager.onCancelUI += OnCancelUI;

        // Banner and description start hidden until ShowBanner fades them in together.
        _legendaryBanner.SetAlpha(0f);
        _legendaryDescription.SetAlpha(0f);
    }

    private void Update()
    {
        if (_fadeBannerTween.running)
        {
            float value = _fadeBannerTween.Update();
            _legendaryBanner.SetAlpha(value);
            _legendaryDescription.SetAlpha(value);
        }

        if (_mobyBrickPreIntroTween.running)
        {
            float value = _mobyBrickPreIntroTween.Update();
            _mobyBrick.transform.position = Vector3.Lerp(_upperMobyBrickTarget.position, _introMobyBrickTarget.position, value);
        }

        if (_mobyBrickIntroTween.running)
        {
            float value = _mobyBrickIntroTween.Update();
            _mobyBrick.transform.position = Vector3.Lerp(_introMobyBrickTarget.position, _lowerMobyBrickTarget.position, value);
        }

        if (_mobyBrickPostIntroTween.running)
        {
          float value = _mobyBrickPostIntroTween.Update();
          _mobyBrick.transform.position = Vector3.Lerp(_lowerMobyBrickTarget.position, _upperMobyBrickTarget.position, value);
        }
    }

    private void OnDestroy()
    {
        // The UI manager may already be gone when this object is destroyed, so the unsubscribe is
        // guarded.
        if (GameManager.instance.uiManager != null)
        {
            GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
        }
    }

    private void OnCancelUI()
    {
        // Each of the four tweens is handed to ChangeDuration when a UI cancel fires.
        GameManager.instance.uiManager.ChangeDuration(_fadeBannerTween);
        GameManager.instance.uiManager.ChangeDuration(_mobyBrickPreIntroTween);
        GameManager.instance.uiManager.ChangeDuration(_mobyBrickIntroTween);
        GameManager.instance.uiManager.ChangeDuration(_mobyBrickPostIntroTween);
    }
}
