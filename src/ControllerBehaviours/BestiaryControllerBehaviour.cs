/*
 * Stores the selectable element passed to Init in a public field and adds no per-frame logic to
 * the base behaviour.
 */
namespace ControllerBehaviours
{
    public class BestiaryControllerBehaviour : ControllerBehaviour
    {
        public UINavigation.UISelectableElement m_SwapToFabButton;

        public BestiaryControllerBehaviour()
        {
        }

        public void Init(UINavigation.UISelectableElement m_SwapToFabButton)
        {
            this.m_SwapToFabButton = m_SwapToFabButton;
        }
    }
}
