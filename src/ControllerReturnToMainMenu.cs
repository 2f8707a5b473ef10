using ControllerBehaviours;
using UnityEngine;

/// <summary>
/// Hands the back button to a behaviour made by the current controller, then drives that
/// behaviour's Update every frame.
/// </summary>
public class ControllerReturnToMainMenu : MonoBehaviour
{
    public UINavigation.UISelectableElement m_BackButton;
    private ReturnToMainMenuControllerBehaviour m_controllerBehaviour;

    void Awake()
    {
        
    }

    void Start()
    {
        if (UINavigation.UINavigationManager.Instance.CurrentController == null)
        {
            //could not find a controller , so dont need this script
            Logging.LogWarning("Deleteing remote controller script");
            // Removing only this component leaves the object's other scripts running; the removal
            // takes effect at the end of the frame, so Update may still run once without a behaviour.
            UnityEngine.GameObject.Destroy(this);
            return;
        }

        // Each controller builds its own behaviour, so this script needs no per-controller code.
        m_controllerBehaviour = UINavigation.UINavigationManager.Instance.CurrentController.CreateReturnToMainMenuControllerBehaviour(); 
        m_controllerBehaviour.Init(m_BackButton);
    }

    void Update()
    {
        m_controllerBehaviour?.Update();
    }

    private void OnEnable()
    {
    }
}
