/*
 * Declares a MonoBehaviour with empty Start and Update methods.
 */
using UnityEngine;

public class RegionScore : MonoBehaviour {

    void Start() {
    }

    void Update() {
    }
}
