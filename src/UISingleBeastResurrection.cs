/*
 * Plays one beast's resurrection sequence as a chain of ManualTimers. Init stores the managers and
 * beast and starts it: the rattle sound plays and a flash effect is spawned, the appear timer's
 * end triggers the flash and starts the flash timer, and the flash timer's end resurrects the
 * beast, fades the effect and swaps the rattle for the flash sound. Update advances whichever
 * timers are running, onCancelUI hands the timers to the UI manager's ChangeDuration, and
 * OnDestroy removes the spawned effect and the subscription.
 */
using UnityEngine;

public class UISingleBeastResurrection : MonoBehaviour
{
    public UIFromAshesFlash _fromAshes;
    public ManualTimer _appearTimer;
    public ManualTimer _flashTimer;
    public ManualTimer _disappearTimer;

    private UIManager _uiManager;
    private SfxManager _sfxManager;
    private UIBeast _uiBeast;
    private Beast _beast;

    public void Init(UIManager uiManager, SfxManager sfxManager, UIBeast uiBeast, Beast beast)
    {
        _uiManager = uiManager;
        _sfxManager = sfxManager;
        _uiBeast = uiBeast;
        _beast = beast;

        // Init must be called once after instantiation; the sequence begins inside it.
        ResurrectBeast();
    }

    /// <summary>
    /// Subscribes through GameManager.instance rather than the stored _uiManager; OnDestroy
    /// unsubscribes the same way.
    /// </summary>
    void Start()
    {
        GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }

    void Update()
    {
        if (_appearTimer.running)
        {
            _appearTimer.Update();
        }

        if (_flashTimer.running)
        {
            _flashTimer.Update();
        }

        if (_disappearTimer.running)
        {
            _disappearTimer.Update();
        }
    }

    void OnDestroy()
    {
        // _fromAshes refers to the spawned copy by then, since ResurrectBeast replaced the prefab
        // reference with it.
        Destroy(_fromAshes.gameObject);
        GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }

    private void ResurrectBeast()
    {
        _sfxManager.PlayDefinitionWithName("FromAshesRattleLoop");
        // Overwrites the prefab reference with the new child instance, so later calls act on the
        // copy.
        _fromAshes = Instantiate(_fromAshes, transform);
        _fromAshes.Appear(_uiManager.T(2.25f), _uiManager.T(1.25f));

        // Both end handlers are registered now, but the flash handler runs only after the appear
        // handler has started the flash timer.
        _appearTimer.Start(_uiManager.T(1));
        _appearTimer.onTimerEndOnce += () =>
        {
            _fromAshes.Flash(_uiManager.T(0.5f));
            _flashTimer.Start(_uiManager.T(0.5f));
        };
        _flashTimer.onTimerEndOnce += () =>
        {
            // Revives the beast's display and refreshes the score display while the flash effect
            // fades out.
            ResurrectBeast(_uiManager, _uiBeast, _beast);
            _fromAshes.Disappear(_uiManager.T(0.75f));
            _sfxManager.StopSoundEffect("FromAshesRattleLoop");
            _sfxManager.PlayDefinitionWithName("FromAshesFlash");
            // Nothing is attached to the end of this timer.
            _disappearTimer.Start(_uiManager.T(0.75f));
        };
    }

    private void ResurrectBeast(UIManager uiManager, UIBeast uiBeast, Beast beast)
    {
        // Restores the beast from its pop, returns it to idle, then passes pop and element to the
        // score display.
        uiBeast.Resurrect(beast.pop);
        uiBeast.PlayAnimationThenIdle("idle");
        uiManager.UpdateScoreDisplayAndBeast(beast.pop, beast.element, uiBeast);
    }

    private void OnCancelUI()
    {
        _uiManager.ChangeDuration(_appearTimer);
        _uiManager.ChangeDuration(_flashTimer);
        _uiManager.ChangeDuration(_disappearTimer);
    }
}
