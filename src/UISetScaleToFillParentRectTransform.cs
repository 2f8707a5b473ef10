/*
 * Scales the object so its rect fills its parent's rect and centres it there. This happens every
 * frame in edit mode, and also in play mode unless onlyOnEnable limits it to enabling.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISetScaleToFillParentRectTransform : MonoBehaviour {

    public bool onlyOnEnable;
    public bool onlyUseWidth;

    void Update() {
        if (!onlyOnEnable || !Application.isPlaying) {
            Resize();
        }
    }

    void OnEnable() {
        Resize();
    }

    public void Resize() {
        Rect parentRect = transform.parent.GetRectTransform().rect;
        Rect myRect = gameObject.GetRectTransform().rect;
        if (onlyUseWidth) {
            // Width alone sets a uniform scale: a 200-wide parent and a 100-wide rect give scale 2
            // on all three axes.
            float w = parentRect.width / myRect.width;
            transform.localScale = new Vector3(w, w, w);
        } else {
            transform.localScale = new Vector3(parentRect.width / myRect.width,
                                               parentRect.height / myRect.height,
                                               1f);
        }
        transform.localPosition = parentRect.center;
    }

}
