using UnityEngine;

public class LimitCameraAspectRatio : MonoBehaviour
{
  // Start is called before the first frame update.
  void Start()
  {
    int xRatio = 16;
    int yRatio = 9;
    // Only screens wider than 16:9 are changed; narrower ones keep the full camera rect.
    if (Screen.width * yRatio > Screen.height * xRatio)
    {
      float desiredRatio = (float)xRatio / (float)yRatio;

      // Our algo results in a rectangle with x and y having the
      // same scale relative to the the screen
      Camera camera = GetComponent<Camera>();
      camera.ResetAspect();
      float currentRatio = (float)Screen.width / (float)Screen.height;
      // On a 21:9 screen (2.333) this gives 1.3125, so the width becomes about 0.762.
      float scaleheight = currentRatio / desiredRatio;
      float scalewidth = 1f / scaleheight;
      Rect rect = camera.rect;
      rect.width = scalewidth;
      rect.height = 1f;
      // Centres the viewport, leaving equal bars on the left and right.
      rect.x = (1f - scalewidth) / 2f;
      rect.y = 0;


      camera.rect = rect;
    }
  }
}
