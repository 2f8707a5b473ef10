/*
 * Shows a large text message with a glow and a scaled firefly while particles play. A ManualTween
 * runs from 0 to 1 to show the message and from 1 to 0 to hide it. Update advances the tween each
 * frame and sets alpha and scale from the curves. Show and the timed Hide return a yield
 * instruction that waits for the tween, so a coroutine can wait for either transition.
 */
using UnityEngine;

public class UIBigMessage : MonoBehaviour
{
    public TMPro.TextMeshPro message;
    public Transform fireflyT;
	public ParticleSystem particles;
    public SVGImporter.SVGRenderer glow;
    public ManualTween tween;
    public AnimationCurve messageCurve;
    public AnimationCurve glowCurve;
    public AnimationCurve fireflyScaleCurve;

    public YieldInstruction Show(string text, float comeInDuration) {
        gameObject.SetActive(true);

        // Sets the starting values from the curves at 0 before the tween runs, so the first frame
        // does not show leftover values from an earlier show.
        message.alpha = messageCurve.Evaluate(0);
        glow.SetAlpha(messageCurve.Evaluate(0));
        var scale = fireflyScaleCurve.Evaluate(0);
        fireflyT.localScale = new Vector3(scale,scale,scale);
        particles.Play();

        message.text = text;

        tween.Start(comeInDuration, 0, 1);
        return new WaitForTween(tween);
    }

    public YieldInstruction Hide(float duration) {
        particles.Stop();
        // Runs the same curves backwards from 1 to 0 and deactivates the object only when this
        // tween ends.
        tween.Start(duration, 1, 0);
        tween.onTweenEndOnce += () =>
        {
            gameObject.SetActive(false);
        };
        return new WaitForTween(tween);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Update() {
        if (tween.running) {
            var pct = tween.Update();
            message.alpha = messageCurve.Evaluate(pct);
            // The glow fades with messageCurve like the text; glowCurve is not read here.
            glow.SetAlpha(messageCurve.Evaluate(pct));
            var scale = fireflyScaleCurve.Evaluate(pct);
            fireflyT.localScale = new Vector3(scale,scale,scale);
        }
    }
}
