/*
 * Animates a stack's fabulousness from fabStart to fabEnd over increaseDuration seconds each time
 * doIt is switched on, and scales a mandala image along a curve as it goes. A rising edge of doIt
 * stores the start time and sets the private copy. Once progress passes 1, doIt is cleared, and
 * the run stops on the next frame.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class IncreaseFab : MonoBehaviour
{
    public bool doIt;

    private bool _doIt;

    private float startTime;

    public float increaseDuration = 0.7f;

    public int fabStart = 3;

    public int fabEnd = 21;

    public BeastImageStack stack;

    public AnimationCurve mandalaScale;

    public Animator animator;

    public Image flash;

    public Image mandala;

    private void Start()
    {
        animator.SetInteger("state", 2);
        animator.speed = UnityEngine.Random.Range(0.8f, 1.3f);
        stack.SetParts(stack.debugCreateFromBeastDefinition, fabStart);
        mandala.transform.localScale = Vector3.zero;
    }

    private void Update()
    {
        if (doIt && !_doIt)
        {
            startTime = Time.time;
            _doIt = true;
        }

        if (!doIt && _doIt)
        {
            _doIt = false;
        }

        if (_doIt)
        {
            float progress = (Time.time - startTime) / increaseDuration;
            if (progress > 1f)
            {
                doIt = false;
            }

            // Progress maps linearly onto the range, so with the defaults progress 0.5 gives 3 +
            // 0.5 * 18 = 12. Parts are rebuilt only when the floored value differs from the
            // stack's current level.
            float fabulousness = progress * (fabEnd - fabStart) + fabStart;
            if (Mathf.FloorToInt(fabulousness) != stack.fabulousness)
            {
                stack.SetParts(stack.debugCreateFromBeastDefinition, Mathf.FloorToInt(fabulousness));
            }

            float scale = mandalaScale.Evaluate(progress);
            mandala.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
