/*
 * Shows a text label by activating its own object, and hides it by deactivating that object.
 */
using TMPro;
using UnityEngine;

public class UITutorialVolcanoOverlay : MonoBehaviour
{
    public TextMeshProUGUI label;

    public void Show(string text)
    {
        gameObject.SetActive(true);
        label.text = text;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
