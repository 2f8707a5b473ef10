/*
 * Grows the mandala image from nothing to full size with a manual tween and collapses it at once
 * on hide; Update polls the tween each frame while it runs and applies its value as a uniform
 * scale.
 */
using static BaseDurational;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMandala : MonoBehaviour
{
    public ManualTween tween;
    public Image mandala;

    private void Update()
    {
        if (tween.running)
        {
            float t = tween.Update(Time.time);
            mandala.transform.localScale = new Vector3(t, t, t);
        }
    }

    public void Show(float duration)
    {
        tween.running = true;
        tween.start = 0f;
        tween.end = 1f;
        tween.startTime = Time.time;
        tween.duration = new Duration(duration, true);
        // The scale is zeroed right away so no frame shows the old size before the tween's first
        // update.
        float scale = 0f;
        mandala.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void Hide()
    {
        tween.running = false;
        float scale = 0f;
        mandala.transform.localScale = new Vector3(scale, scale, scale);
    }
}
