/*
 * Keeps an orthographic camera's size proportional to its transform's world x scale, and also runs
 * in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleCameraViewportBehaviour : MonoBehaviour
{
    private Camera _camera;
    private float _startRatio;

    void Start()
    {
      _camera = GetComponent<Camera>();
      // For example, size 5 at scale 1 gives a ratio of 5, so scale 2 later yields size 10.
      _startRatio = _camera.orthographicSize / transform.lossyScale.x;
    }

    void Update()
    {
        _camera.orthographicSize = _startRatio * transform.lossyScale.x;
    }
}
