using UnityEngine;
using UnityEngine.EventSystems;
using UINavigation;

/// <summary>
/// On an Apple TV, the remote's main button presses and releases this object's EventTrigger, as a
/// touch would.
/// </summary>
public class ActivateEventTriggerOnSiriRemoteButton : MonoBehaviour
{
    private bool _pressed;

    void Update()
    {
        var remote = UINavigationManager.Instance.CurrentController as SiriRemote;
        if (remote == null)
        {
            return;
        }
        bool pressed = remote.GetMainButton();
        if (pressed != _pressed)
        {
            _pressed = pressed;
            var eventData = new PointerEventData(EventSystem.current);
            if (pressed)
            {
                ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerDownHandler);
            }
            else
            {
                ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerUpHandler);
            }
        }
    }
}
