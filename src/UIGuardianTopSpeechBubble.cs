/*
 * Showing activates the bubble and sets its text; hiding only deactivates it.
 */
using TMPro;
using UnityEngine;

public class UIGuardianTopSpeechBubble : MonoBehaviour
{
    public TMP_Text _text;
    
    public void Show(string speech)
    {
        gameObject.SetActive(true);
        
        _text.text = speech;
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
