/*
 * Passes the credits view, its scroll rect and the scroll and exit selectables to a behaviour
 * created by the active navigation controller, and forwards Update and enable events to it.
 */
using UINavigation;
using ControllerBehaviours;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreditsUINavigation : MonoBehaviour
{
    public UICredits m_credits;
    public ScrollRect m_Scrollarea;
    public UISelectableElement m_ScrollSelectable, m_ExitSelectable;
    
    private CreditsControllerBehaviour m_controllerBehaviour;

    void Start()
    {
        if (UINavigationManager.Instance.CurrentController == null)
        {
            Logging.LogWarning("Deleteing remote controller script");
            Destroy(this);
        }
        else
        {
            m_controllerBehaviour = UINavigationManager.Instance.CurrentController.CreateCreditsControllerBehaviour();
            m_controllerBehaviour.Init(m_credits, m_Scrollarea, m_ScrollSelectable, m_ExitSelectable);
            // Called here because Unity's first OnEnable runs before Start, when no behaviour
            // exists yet.
            m_controllerBehaviour.OnEnable();
        }
    }

    private void OnEnable()
    {
        // Later re-enables reach the behaviour through this check.
        if (m_controllerBehaviour != null)
        {
            m_controllerBehaviour.OnEnable();
        }
    }

    void Update()
    {
        // Without a controller there is no behaviour until the script is gone at the end of the frame.
        m_controllerBehaviour?.Update();
    }
}
