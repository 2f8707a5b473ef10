/*
 * Holds the intro text and logo renderer and pins the object to its starting world position every
 * frame, undoing any movement after Update, including movement from a moving parent.
 */
using TMPro;
using UnityEngine;
using SVGImporter;

public class UIHotbellyLogo : MonoBehaviour
{
  public TextMeshPro _introText;
  public SVGRenderer _logo;

  [Header("Internal")]
  public Vector3 _initialPosition;

  public TextMeshPro introText { get { return _introText; } }
  public SVGRenderer logo { get { return _logo; } }

  private void Awake()
  {
    _initialPosition = transform.position;
  }

  private void LateUpdate()
  {
    transform.position = _initialPosition;
  }
}
