/*
 * Turns a controller's main-button press into a click on this object: Update polls the current
 * controller each frame and fires the event. The event's listener invokes any Button's onClick and
 * replays pointer down, up and click on any EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UINavigation;

public class OnMainButtonPressed : MonoBehaviour
{

    public UnityEvent m_onTouchpadPressed;

    void Start()
    {
        m_onTouchpadPressed.AddListener(() =>
        {

            Button buttonComponent = GetComponent<Button>();
            if (buttonComponent != null)
            {
                buttonComponent.onClick.Invoke();
            }

            EventTrigger mouseEvents = GetComponent<EventTrigger>();
            if (mouseEvents != null)
            {
                // Down, then up, then click follows the order of a real pointer press, and each
                // call gets fresh event data for the current EventSystem.
                mouseEvents.OnPointerDown(new PointerEventData(EventSystem.current));
                mouseEvents.OnPointerUp(new PointerEventData(EventSystem.current));
                mouseEvents.OnPointerClick(new PointerEventData(EventSystem.current));
            }

        });
    }

    // Update is called once per frame
    void Update()
    {
        // Off a TV there is no controller and nothing to press.
        if(UINavigationManager.Instance.CurrentController != null && UINavigationManager.Instance.CurrentController.GetMainButtonDown())
        {
            m_onTouchpadPressed.Invoke();
        }
    }
}
