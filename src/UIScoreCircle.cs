/*
 * Shows a score as text plus a set of transforms whose scale follows per-layer curves. SetScore
 * either applies a value at once, or fires a pop trigger and starts a timer that writes the text
 * when it ends, along with a tween from the old score to the new one. Update advances both and
 * feeds the tween's value into SetLayersFromScore every frame.
 */
using UnityEngine;
using TMPro;

public class UIScoreCircle : MonoBehaviour
{
    [System.Serializable]
    public class Layer
    {
        public AnimationCurve scoreToSizeCurve;
        public Transform layerT;
    }

    public Animator animator;
    
    public int displayedScore;

    public TextMeshProUGUI text;
    public ManualTimer timer;
    public ManualTween tween;

    public float scoreFactor;

    [ContextMenuItem("Set Deco", "DebugSetLayersFromScore")]
    public float debugSetDeco;
    public Layer[] layers;

    public void SetScore(int score, bool animate = true)
    {
        // When the animator's object is inactive in the hierarchy, the new value is applied at
        // once, with no pop and no tween.
        if (animator.gameObject.activeInHierarchy == false)
        {
            animate = false;
        }
        if (animate)
        {
            if (score > displayedScore)
            {
                animator.SetTrigger("uppop");
            }
            else if(score < displayedScore)
            {
                animator.SetTrigger("downpop");
            }
        }
        

        // Cancels an earlier pending text update before a new timer is started.
        if (timer.running)
        {
            timer.Cancel(true);
        }

        if (animate)
        {
            timer.Start(GameManager.instance.uiManager.T(0.2f));

            // The handler captures this call's score, so the text jumps to the new value when the
            // timer ends, while the layers grow through the tween.
            timer.onTimerEndOnce += () => 
            {
                text.text = score.ToString();
            };
            tween.Start(GameManager.instance.uiManager.T(0.2f), displayedScore, score);

            // Layers start from the old value, and Update then moves them along the tween.
            SetLayersFromScore(displayedScore);
        }
        else
        {
            text.text = score.ToString();
            SetLayersFromScore(score);
        }

        // Updated at once even when the text changes later, so a following call tweens from this
        // score.
        displayedScore = score;
    }

    public void DebugSetLayersFromScore()
    {
        SetLayersFromScore(debugSetDeco);
    }

    public void SetLayersFromScore(float score)
    {
        foreach (Layer layer in layers)
        {
            // The curve is sampled at score divided by scoreFactor; e.g. score 30 with a
            // scoreFactor of 100 is evaluated at 0.3, and the resulting size is used on all three
            // axes.
            float size = layer.scoreToSizeCurve.Evaluate(score / scoreFactor);

            layer.layerT.localScale = new Vector3(size, size, size);
        }
    }

    public void Update()
    {
        if (timer.running)
        {
            timer.Update();
        }

        if (tween.running)
        {
            SetLayersFromScore(tween.Update());
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
