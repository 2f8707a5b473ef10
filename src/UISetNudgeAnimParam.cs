/*
 * Copies the nudge flag into the Animator's nudge parameter each time the object is enabled.
 */
using UnityEngine;

public class UISetNudgeAnimParam : MonoBehaviour {

    public bool nudge;

    void OnEnable() {
        GetComponent<Animator>().SetBool("nudge", nudge);
    }

}
