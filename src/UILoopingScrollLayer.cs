/*
 * Scrolls a horizontally tiled SVG layer. _offset advances by calculatedSpeed part widths per
 * second and wraps, and the root part is moved by the offset times the part width. Copies of the
 * root fill the space on both sides until the local x span from -731.5 to 731.5 is covered. Copies
 * are pooled in _duplicatedParts, and any not needed in a frame are deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UILoopingScrollLayer : MonoBehaviour {
  public float speed;
  public float speedMultiplier = 1f;
  public float calculatedSpeed {
    get {
      return speed * speedMultiplier;
    }
  }

  public SVGImporter.SVGRenderer _rootPart; // always first
  public float _partWidth;

  public float _offset;

  public List<GameObject> _duplicatedParts;

  public SVGImporter.SVGAsset GetLayerAsset() {
    return _rootPart.vectorGraphics;
  }

  public void SetLayerAsset(SVGImporter.SVGAsset asset) {
    _rootPart.vectorGraphics = asset;
    foreach (var part in _duplicatedParts) {
      part.GetComponent<SVGImporter.SVGRenderer>().vectorGraphics = asset;
    }
  }

  void Start() {
    // find extents of first
    _partWidth = _rootPart.vectorGraphics.bounds.extents.x * 2;
    _offset = 0f;

    SetPosition(0f);
  }

  void Update() {
    _offset += calculatedSpeed * Time.deltaTime;
    // C# % keeps the sign, so with a negative speed the offset stays between -1 and 0: for
    // example, -1.3 becomes -0.3.
    _offset = _offset % 1f;
    SetPosition(_offset);
  }

  void SetPosition(float postion) {
    float offset = postion * _partWidth;

    var localPosition = _rootPart.transform.localPosition;
    localPosition.x = offset;
    _rootPart.transform.localPosition = localPosition;
    float left = offset - _partWidth * 0.5f;
    float right = offset + _partWidth * 0.5f;

    int activationCount = 0;
    // Each pass extends the covered span by one part width, filling the left side first: a width
    // of 500 and an offset of 0.2 put the root at 100 (spanning -150 to 350), then copies at -400,
    // -900 and 600.
    while (left > -731.5f || right < 731.5f) {
      GameObject duplicated = null;
      if (_duplicatedParts.Count <= activationCount) {
        // New copies are cloned from the root under the same parent and kept for reuse.
        duplicated = Instantiate(_rootPart.gameObject, _rootPart.transform.parent);
        duplicated.transform.localPosition = _rootPart.transform.localPosition;
        _duplicatedParts.Add(duplicated);
      } else {
        duplicated = _duplicatedParts[activationCount];
        duplicated.SetActive(true);
      }

      float pos = 0;
      if (left > -731.5f) {
        pos = left - _partWidth * 0.5f;
        left -= _partWidth;
      } else {
        pos = right + _partWidth * 0.5f;
        right += _partWidth;
      }

      var newPos = duplicated.transform.localPosition;
      newPos.x = pos;
      duplicated.transform.localPosition = newPos;
      activationCount++;
    }
    for (int i = activationCount; i < _duplicatedParts.Count; ++i) {
      _duplicatedParts[i].SetActive(false);
    }
  }
}
