/*
 * Base for events centred on one UI beast. FocusOnBeast keeps everything but that beast's block
 * hidden inside a using scope, moves the camera in, runs the subclass's OnFocus, and moves the
 * camera back. When skipping, the camera moves are cut or dropped.
 */
using System;
using System.Collections;

[Serializable]
public abstract class BaseFocusShowableEvent : BaseShowableEvent
{
    public readonly UIBeast _uiBeast;

    protected abstract IEnumerator OnFocus(UIManager uiManager, SfxManager sfxManager);

    public BaseFocusShowableEvent(UIBeast uiBeast)
    {
        _uiBeast = uiBeast;
    }

    protected IEnumerator FocusOnBeast(UIManager uiManager, SfxManager sfxManager)
    {
        // The scope returned by HideAllButForBlock is disposed when the block ends, before the
        // trailing 0.25 wait.
        using (uiManager.uiWorld.HideAllButForBlock(_uiBeast))
        {
            var focusDuration = uiManager.T(0.25f);

            // _skipping is checked separately before and after OnFocus, so a Skip issued during
            // OnFocus still turns the return into an instant cut.
            if (_skipping == false)
            {
                uiManager.worldCamera.LerpToBeast(_uiBeast, focusDuration, false);

                yield return new Delay(focusDuration);
                // The approach takes 0.25 for the lerp plus a 0.25 hold, both scaled.
                yield return new Delay(uiManager.T(0.25f));

            }

            var onFocusCoroutine = OnFocus(uiManager, sfxManager);
            while (onFocusCoroutine.MoveNext())
            {
                yield return onFocusCoroutine.Current;
            }

            var unfocusDuration = uiManager.T(0.25f);

            if (_skipping == false)
            {
                uiManager.worldCamera.LerpToMainScreen(unfocusDuration);
                yield return new Delay(unfocusDuration);
            }
            else
            {
                uiManager.worldCamera.CutToMainScreen();
            }
        }

        // This pause runs even when skipping.
        yield return new Delay(uiManager.T(0.25f));
    }
}
