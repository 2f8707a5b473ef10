/*
 * Copies its timeScale field into Unity's global Time.timeScale every frame, overwriting other
 * changes.
 */
using UnityEngine;

public class TimeMachine: MonoBehaviour {
    public float timeScale = 1f;
    
    void Update() {
        Time.timeScale = timeScale;
    }
}
