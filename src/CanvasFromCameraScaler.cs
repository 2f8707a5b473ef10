/*
 * Each frame, even in edit mode, sets this RectTransform's width to camera aspect times its
 * height, so 16:9 at height 1080 gives 1920.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CanvasFromCameraScaler : MonoBehaviour
{
  public Camera cam;
  public RectTransform rt { get{ return gameObject.GetRectTransform(); } }

  void Update()
  {
    if(cam != null) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cam.aspect * rt.rect.height);
  }
}
