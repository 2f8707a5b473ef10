/*
 * Lays out one big text with small text above it, below it or on both sides, choosing the layout
 * from how the small string splits into two parts. Text set before Start is buffered and applied
 * there, after Start has filled any unassigned over or under slots with the both layout's fields.
 */
using UnityEngine;
using TMPro;

public class UITextSandwich : MonoBehaviour {
    public TextMeshProUGUI _overBigText;
    public TextMeshProUGUI _overSmallText;
    public TextMeshProUGUI _underBigText;
    public TextMeshProUGUI _underSmallText;
    public TextMeshProUGUI _bothBigText;
    public TextMeshProUGUI _bothTopSmallText;
    public TextMeshProUGUI _bothBottomSmallText;

    /// <summary>
    /// Until Start runs, SetText and SetBigText only buffer their strings.
    /// </summary>
    bool _started = false;

    string _smallTextString;

    string _bigTextString;

    public void SetText(string smallTextString, string bigTextString) {
        if (_started) {
            SetAllText(smallTextString, bigTextString);
        } else {
            _smallTextString = smallTextString;
            _bigTextString = bigTextString;
        }
    }

    public void SetBigText(string bigTextString) {
        if (_started) {
            // Only the big fields shown by the last layout are updated, so the current layout is
            // kept.
            if (_overBigText.gameObject.activeSelf) {
                _overBigText.text = bigTextString;
            }

            if (_underBigText.gameObject.activeSelf) {
                _underBigText.text = bigTextString;
            }

            if (_bothBigText.gameObject.activeSelf) {
                _bothBigText.text = bigTextString;
            }
        } else {
            _bigTextString = bigTextString;
        }
    }

    void Start() {
        // A layout with no fields of its own falls back to the both layout's big text and its
        // matching small text.
        if (_overBigText == null && _overSmallText == null) {
            _overBigText = _bothBigText;
            _overSmallText = _bothTopSmallText;
        }
        if (_underBigText == null && _underSmallText == null) {
            _underBigText = _bothBigText;
            _underSmallText = _bothBottomSmallText;
        }
        _started = true;
        // Buffered text is applied only when both strings were set; a SetBigText call on its own
        // stays unapplied.
        if (_smallTextString != null && _bigTextString != null) {
            SetAllText(_smallTextString, _bigTextString);
        }
    }

    void SetAllText(string smallTextString, string bigTextString) {
        _overBigText.gameObject.SetActive(false);
        _overSmallText.gameObject.SetActive(false);
        _underBigText.gameObject.SetActive(false);
        _underSmallText.gameObject.SetActive(false);
        _bothBigText.gameObject.SetActive(false);
        _bothTopSmallText.gameObject.SetActive(false);
        _bothBottomSmallText.gameObject.SetActive(false);

        string smallTextA = null;
        string smallTextB = null;
        Localizer.SplitString(smallTextString, "beast", out smallTextA, out smallTextB);

            
        // Equal emptiness picks the both layout, whether both parts are empty or both are filled.
        // Only the second part empty shows the small text over; only the first part empty shows it
        // under. A null part counts as non-empty here, because it is compared with string.Empty.
        if ((smallTextA == string.Empty) == (smallTextB == string.Empty)) {
                _bothBigText.gameObject.SetActive(true);
                _bothTopSmallText.gameObject.SetActive(true);
                _bothBottomSmallText.gameObject.SetActive(true);
                _bothBigText.text = bigTextString;
                _bothTopSmallText.text = smallTextA;
                // The bottom receives smallTextB.
                _bothBottomSmallText.text = smallTextB;
            } else if (smallTextB == string.Empty) {
                _overBigText.gameObject.SetActive(true);
                _overSmallText.gameObject.SetActive(true);
                _overBigText.text = bigTextString;
                _overSmallText.text = smallTextA;
            } else if (smallTextA == string.Empty) {
                _underBigText.gameObject.SetActive(true);
                _underSmallText.gameObject.SetActive(true);
                _underBigText.text = bigTextString;
                _underSmallText.text = smallTextB;
            }
        }
}
