/*
 * Toggleable overlay whose disable-cards button is hidden on every Show and revealed separately;
 * pressing that button asks cardManager to skip drawing and disable cards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPlayWithoutCardsOverlay : MonoBehaviour
{
    public GameObject _disableCardsButton;

    public void Show()
    {
        gameObject.SetActive(true);
        _disableCardsButton.SetActive(false);
    }
    
    public void ShowDisableCardsOption()
    {
        _disableCardsButton.SetActive(true);
    }
    
    public void HideDisableCardsOption()
    {
        _disableCardsButton.SetActive(false);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnDisableCardsPressed()
    {
        GameManager.instance.cardManager.SkipDrawUpAndDisableCards();
    }
}
