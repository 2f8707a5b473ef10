using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UINavigation;
using ControllerBehaviours;

/// <summary>
/// Hands menu input to the controller behaviour, starting from the start button. Removes itself
/// when no controller is connected.
/// </summary>
public class MainMenuUINavigation : MonoBehaviour
{
    public UIManager m_UIManager;
    public UISelectableElement m_StartButton;
    private MainMenuControllerBehaviour m_controllerBehaviour;

    void Awake()
    {
    }

    void Start()
    {
        if (UINavigationManager.Instance.CurrentController == null)
        {
            Logging.LogWarning("Deleteing remote controller script");
            Destroy(this);
        }
        else
        {
            m_controllerBehaviour = UINavigationManager.Instance.CurrentController.CreateMainMenuControllerBehaviour();
            m_controllerBehaviour.Init(m_StartButton);
        }
    }

    void Update()
    {
        // Start created the behaviour, unless no controller exists; the script is then destroyed
        // at the end of the frame.
        m_controllerBehaviour?.Update();
    }

    void OnEnable()
    {
    }
}
