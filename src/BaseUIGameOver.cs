/*
 * Game-over panel that sends its buttons to the GameManager and, on defeat, plays a screen shake
 * and a white flash that fade over three seconds. Its Update samples both tweens each frame while
 * they run, writing the shake magnitude and the flash alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseUIGameOver : MonoBehaviour
{
    public GameObject mainMenuButton;
    public GameObject playAgainButton;
    public GameObject moreFunButton;

    public Image white; // white flash image
    public Screenshake screenshake;

    public ManualTween screenshakeTween;
    public ManualTween whiteTween;

    public Camera _camera;

    // Events

    public void Replay()
    {
        GameManager.instance.sfxManager.StopAll(0.1f);
        GameManager.instance.BeginPlay();
    }

    public void MainMenu()
    {
        GameManager.instance.SetState(GameManager.State.MainMenu);
    }

    public void ShowMoreFun()
    {
        GameManager.instance.uiManager.OnPressShowStore();
    }

    public virtual void FireVictoryEvents()
    {

    }

    public virtual void FireDefeatEvents()
    {
        // Shake magnitude eases from 5 down to 0.7 over 3 seconds, while the flash goes from fully
        // opaque to transparent over the same time.
        screenshakeTween.Start(3f, 5f, 0.7f, null);
        white.gameObject.SetActive(true);
        white.SetAlpha(1f);
        whiteTween.Start(3f, 1f, 0f, null);
    }

    public virtual void Hide() {
        gameObject.SetActive(false);
    }

    protected virtual void ShowButtons()
    {
        mainMenuButton.SetActive(true);
        playAgainButton.SetActive(true);
        moreFunButton.SetActive(true);
    }

    protected virtual void HideButtons()
    {
        mainMenuButton.SetActive(false);
        playAgainButton.SetActive(false);
        moreFunButton.SetActive(false);
    }

    protected virtual void Update()
    {
        // Tweens are sampled only while running, because updating a stopped tween logs an error.
        // After a tween finishes, the last value written stays in place.
        if(screenshakeTween.running && screenshake != null)
        {
            screenshake.magnitude = screenshakeTween.Update();
        }

        if(whiteTween.running)
        {
            white.SetAlpha(whiteTween.Update());
        }
    }

    protected virtual void ShowStats() {}

    protected void ResetFlash()
    {
        white.gameObject.SetActive(false);

        if(screenshake != null)
        {
            screenshake.magnitude = 0f;
        }
    }
}
