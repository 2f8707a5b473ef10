/*
 * Shows a number in a TextMeshPro text. Pulse runs a 0.3-second tween, and while it runs each
 * frame scales the text to _normalScale plus _additionalScale times the tween value.
 */
using TMPro;
using UnityEngine;

public class UIGuardianScore : MonoBehaviour
{
    public TextMeshPro _text;
    public ManualTween _pulseTween;
    
    public float _additionalScale;
    public float _normalScale;
    
    public void Show(int value)
    {
        _text.text = value.ToString();
    }
    
    public void SetColor(Color color)
    {
        _text.color = color;
    }
    
    public void Pulse()
    {
        _pulseTween.Start(0.3f, 0f);
    }
    
    private void Update()
    {
        if (_pulseTween.running)
        {
            float dt = _pulseTween.Update();
            
            _text.transform.localScale = Vector3.one.WithXY(_normalScale + _additionalScale * dt, _normalScale + _additionalScale * dt);
        }
    }
}
