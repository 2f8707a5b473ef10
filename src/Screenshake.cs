/*
 * Shakes the object by a random offset of magnitude each frame around the position captured in
 * Start. Setting magnitude to 0 or calling Reset puts it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class Screenshake : MonoBehaviour
{
  public Vector3 _startPos;
  public float magnitude;

  void Start()
  {
    _startPos = transform.localPosition;
  }

  void Update()
  {
    if (magnitude != 0)
    {
      // Integer Range excludes its max, so x jumps by -1, 0 or 1 times magnitude and y by only 0
      // or 1 times magnitude.
      transform.localPosition = _startPos 
                                + new Vector3((Random.Range(-1, 2)) * magnitude,
                                              Random.Range(0, 2) * magnitude,
                                              0);
    }
    else
    {
      transform.localPosition = _startPos;
    }
  }

  public void Reset()
  {
    magnitude = 0;
    transform.localPosition = _startPos;
  }
}
