/*
 * Shows a halo countdown around the guardian. Show resets the scales, sets the level to the number
 * of halo assets, and grows the dots, elements and halo in. While the halo is active, each new
 * turn step lowers the level by one: the halo shrinks, swaps to that level's art, and grows back.
 * Hide runs the hide tween on the same three parts, and Flash pulses the flash ring. Sounds mark
 * appearing, disappearing and each countdown step. Turn-step and cancel events are bound in Start
 * and removed in OnDestroy.
 */
using SVGImporter;
using UnityEngine;

public class UIGuardianInYourElement : MonoBehaviour {
    public SVGRenderer _dots;
    public SVGRenderer _elements;
    public SVGRenderer _halo;
    public SVGRenderer _haloFlash;
    public SVGAsset[] _haloLevels;
    public SVGAsset[] _haloFlashLevels;
    public int _currentLevel;
    public int _startLevel;
    public ManualTween _flashTween;
    public ManualTween _showTween;
    public ManualTween _hideTween;
    public ManualTween _decreaseLevelShrinkTween;
    public ManualTween _decreaseLevelGrowTween;
    public bool _isActive = false;

    public bool IsActive {
        get {
            return _isActive;
        }
    }

    public void Show(float duration) {
        if (!_isActive) {
            GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementHaloAppear");
        }
        // Reset clears _isActive, so the sound check above has to come first. Calling Show while
        // already active restarts from the top level without replaying the appear sound.
        Reset();
        _isActive = true;
        _showTween.Start(duration);
    }

    public void Hide() {
        // Only an active halo plays the hide tween and sound, so repeated Hide calls do nothing
        // audible.
        if (_isActive) {
            _hideTween.Start(1f);
            GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementHaloDisappear");
        }
        _isActive = false;
    }

    public void Flash() {
        _flashTween.Start(GameManager.instance.uiManager.T(0.25f));
        GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementStarAbsorb");
    }

    void Start() {
        GameManager.instance.turnStepManager.onNewTurnStep += OnNewTurnStep;
        GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }

    void Update() {
        if (_flashTween.running) {
            _haloFlash.transform.localScale = Vector3.one * _flashTween.Update();
        }
        if (_showTween.running) {
            float update = _showTween.Update();
            _elements.transform.localScale = Vector3.one * update;
            _dots.transform.localScale = Vector3.one * update;
            _halo.transform.localScale = Vector3.one * update;
        }
        // Show and hide write the same three scales. If both ran in one frame, the hide value
        // would win because it is applied second.
        if (_hideTween.running) {
            float update = _hideTween.Update();
            _elements.transform.localScale = Vector3.one * update;
            _dots.transform.localScale = Vector3.one * update;
            _halo.transform.localScale = Vector3.one * update;
        }
        if (_decreaseLevelShrinkTween.running) {
            _halo.transform.localScale = Vector3.one * _decreaseLevelShrinkTween.Update();
        }
        // Grow is applied after shrink, so its scale wins if both run in the same frame.
        if (_decreaseLevelGrowTween.running) {
            _halo.transform.localScale = Vector3.one * _decreaseLevelGrowTween.Update();
        }
    }

    void OnDestroy() {
        GameManager.instance.turnStepManager.onNewTurnStep -= OnNewTurnStep;
        GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }

    void Reset() {
        _isActive = false;
        // The top level equals the number of halo assets. Example: 3 assets start at level 3 and
        // use index 2.
        _startLevel = _haloLevels.Length;
        _elements.transform.localScale = Vector3.zero;
        _dots.transform.localScale = Vector3.zero;
        _haloFlash.transform.localScale = Vector3.zero;
        _halo.transform.localScale = Vector3.zero;
        // Here _currentLevel equals _startLevel, so SetLevel takes the else branch and sets the
        // art directly, without a tween.
        SetLevel(_startLevel);
    }

    void OnNewTurnStep(TurnStepManager.TurnStep turnStep) {
        if (_isActive) {
            // One level per turn step. Example: going from 3 to 2 starts the shrink, then swaps to
            // index 1 art and regrows when the shrink ends.
            _currentLevel--;
            SetLevel(_currentLevel);
        }
    }

    void SetLevel(int level) {
        _currentLevel = level;
        if (_currentLevel != _startLevel) {
            _decreaseLevelShrinkTween.Start(0.5f, 0f, 1f);
            if(_isActive) {
                GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementHaloCountdownDisappear");
            }
            // A single handler is kept attached across level changes; once the tween ends the level is
            // clamped to at least 1 so index 0 is the lowest used.
            _decreaseLevelShrinkTween.onTweenEnd -= OnDecreaseLevelShrinkEnd;
            _decreaseLevelShrinkTween.onTweenEnd += OnDecreaseLevelShrinkEnd;
        }
        else {
            _halo.vectorGraphics = _haloLevels[_currentLevel - 1];
            _haloFlash.vectorGraphics = _haloFlashLevels[_currentLevel - 1];
        }
    }

    void OnCancelUI() {
        // Only the show tween's duration is changed on cancel.
        GameManager.instance.uiManager.ChangeDuration(_showTween);
    }

    private void OnDecreaseLevelShrinkEnd() {
        if (_isActive) {
            // The level can drop to 0 or below between turn steps. It is pulled back to 1 only
            // here, when a shrink finishes.
            if (_currentLevel < 1) {
                _currentLevel = 1;
            }
            _halo.vectorGraphics = _haloLevels[_currentLevel - 1];
            _haloFlash.vectorGraphics = _haloFlashLevels[_currentLevel - 1];
            _decreaseLevelGrowTween.Start(1f, 0f, 1f);
            GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementHaloCountdownAppear");
        }
    }
}
