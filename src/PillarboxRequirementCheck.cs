/*
 * Destroys its own GameObject at start unless the screen is wider than 16:9, so 1920x1080 is
 * removed.
 */
using UnityEngine;

public class PillarboxRequirementCheck : MonoBehaviour
{

    void Start()
    {
        float desiredRatio = 16f / 9f;
        float currentRatio = (float)Screen.width / (float)Screen.height;

        if(currentRatio <= desiredRatio)
        {
            Destroy(this.gameObject);
        }
    }
    
}
