using UnityEngine;

/// <summary>
/// The support ticket screen, one page shown at a time.
/// </summary>
public class UISendTicket : MonoBehaviour
{
    public enum Page
    {
        SendTicket,
        Sending,
        Sent,
        Failed
    }

    /// <summary>
    /// The page objects, in the order of Page.
    /// </summary>
    public GameObject[] pages;

    public Page currentPage;

    public void ShowPage(Page page)
    {
        currentPage = page;
        for (int i = 0; i < pages.Length; i++) {
            pages[i].SetActive(i == (int)page);
        }
    }

    /// <summary>
    /// Back to the screen it was opened from: settings once the base is connected, troubleshooting before.
    /// </summary>
    public void OnClickBack()
    {
        GameManager.instance.SetState(GameManager.instance.bluetooth.connected ? GameManager.State.AppSettings : GameManager.State.PreConnect);
    }
}
