using UnityEngine;

/// <summary>
/// The DIY mode screen, from which the player writes tags for their own pieces.
/// </summary>
public class UIDIYMode : MonoBehaviour
{
    public GameObject content;

    public bool showing;

    public void Show()
    {
        showing = true;
        if (content != null) {
            content.SetActive(true);
        }
    }

    public void Hide()
    {
        showing = false;
        if (content != null) {
            content.SetActive(false);
        }
    }
}
