/*
 * Scales all decoration elements together from one tween value. Show activates the object and runs
 * the grow tween, cancelling a running shrink. Hide cancels a running grow, runs the shrink tween,
 * and deactivates the object when that tween ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGuardianDecoration : MonoBehaviour {
    public List<UIGuardianDecorationElement> _elements;
    public ManualTween _growTween;
    public ManualTween _shrinkTween;

    public void Show() {
        gameObject.SetActive(true);
        if (_shrinkTween.running) {
            _shrinkTween.Cancel(false);
        }
        // Both tweens run for 0.5 seconds.
        _growTween.Start(0.5f, 0f, 1f);
    }

    public void Hide() {
        if (_growTween.running) {
            _growTween.Cancel(false);
        }
        _shrinkTween.Start(0.5f, 0f, 1f);
        _shrinkTween.onTweenEnd += () => {
            gameObject.SetActive(false);
        };
    }

    void Update() {
        if (_growTween.running) {
            float update = _growTween.Update();
            _elements.ForEach((UIGuardianDecorationElement element) => {
                element.transform.localScale = Vector3.one * update;
            });
        }
        // Elements follow whichever tween is running; if both ran, this one would be applied
        // second.
        if (_shrinkTween.running) {
            float update = _shrinkTween.Update();
            _elements.ForEach((UIGuardianDecorationElement element) => {
                element.transform.localScale = Vector3.one * update;
            });
        }
    }
}
