/*
 * On each enable, mirrors the object horizontally about half the time; repeated enables can flip
 * it back.
 */
using UnityEngine;

public class RandomlyFlip : MonoBehaviour {
    void OnEnable() {
        bool flip = Random.value > 0.5f;
        transform.localPosition = new Vector3(flip ? -transform.localPosition.x : transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        transform.localScale = new Vector3(flip ? -transform.localScale.x : transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
}
