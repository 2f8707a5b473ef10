/*
 * Opens and closes a masked reveal by tweening the uniform scale of a set of transforms between 0
 * and 1 over 0.3 seconds. Masks are enabled only while a tween runs. The content objects are
 * activated when opening starts and deactivated when closing ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialIris : MonoBehaviour {
    public ManualTween tweenOut;
    public ManualTween tweenIn;
    public Transform[] scaleTs;
    public Mask[] masks;
    public GameObject[] contents;
    public Image[] maskImages;

    public bool Showing {
        get {
            // The first transform stands for all of them, since SetScale gives them all the same
            // scale.
            return this.scaleTs[0].localScale.x > 0.1f;
        }
    }

    void Update() {
        // If both tweens run, the opening tween drives the scale.
        if (this.tweenIn.running) {
            this.SetScale(this.tweenIn.Update(Time.time));
        } else if (this.tweenOut.running) {
            this.SetScale(this.tweenOut.Update(Time.time));
        }
    }

    /// <summary>Animates iris open</summary>
    public void TweenIn(Action onEnd = null) {
        this.tweenIn.duration = new BaseDurational.Duration(0.3f, true);
        this.tweenIn.running = true;
        this.tweenIn.startTime = Time.time;
        // Starting from the current scale lets an interrupted close turn into an open without a
        // jump.
        this.tweenIn.start = this.scaleTs[0].localScale.x;
        this.tweenIn.end = 1f;
        // Each call adds one more end handler. Once the iris is fully open, the masks are switched
        // off so they no longer clip, and onEnd runs last.
        tweenIn.onTweenEndOnce += delegate {
            foreach (var mask in this.masks) {
                mask.enabled = false;
            }
            foreach (var mask in this.maskImages) {
                mask.enabled = false;
            }
            if (onEnd != null) {
                onEnd();
            }
        };
        foreach (var mask in this.masks) {
            mask.enabled = true;
        }
        foreach (var mask in this.maskImages) {
            mask.enabled = true;
        }
        foreach (var content in this.contents) {
            content.SetActive(true);
        }
    }

    /// <summary>Animates iris closed</summary>
    public void TweenOut(Action onEnd = null) {
        this.tweenOut.duration = new BaseDurational.Duration(0.3f, true);
        this.tweenOut.running = true;
        this.tweenOut.startTime = Time.time;
        this.tweenOut.start = this.scaleTs[0].localScale.x;
        this.tweenOut.end = 0.0f;
        // At the end, the content is hidden first, then the masks are disabled and onEnd runs.
        tweenOut.onTweenEndOnce += delegate {
            foreach (var content in this.contents) {
                content.SetActive(false);
            }
            foreach (var mask in this.masks) {
                mask.enabled = false;
            }
            foreach (var mask in this.maskImages) {
                mask.enabled = false;
            }
            if (onEnd != null) {
                onEnd();
            }
        };
        foreach (var mask in this.masks) {
            mask.enabled = true;
        }
        foreach (var mask in this.maskImages) {
            mask.enabled = true;
        }
    }

    public void CancelTweens() {
        this.tweenIn.Cancel();
        this.tweenOut.Cancel();
    }

    public void SetScale(float scale) {
        foreach (var t in this.scaleTs) {
            t.localScale = new Vector3(scale, scale, scale);
        }
    }
}
