/*
 * Plays one sound effect when a pointer presses this UI element and another when it clicks, both
 * through the shared GameManager's sfxManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
  public SoundEffectDefinition pointerDownSound;
  public SoundEffectDefinition pointerClickSound;
  
  public void OnPointerClick(PointerEventData eventData)
  {
    // Plays nothing unless the GameManager instance and its uiManager both exist.
    if(GameManager.instance != null && GameManager.instance.uiManager != null)
    {
      GameManager.instance.sfxManager.PlayEffect(pointerClickSound);
    }
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if(GameManager.instance != null && GameManager.instance.uiManager != null)
    {
      GameManager.instance.sfxManager.PlayEffect(pointerDownSound);
    }
  }
}
