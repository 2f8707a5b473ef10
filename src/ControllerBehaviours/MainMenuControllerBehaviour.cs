using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
    /// <summary>
    /// Base controller handling for the main menu, holding the start button given to Init.
    /// </summary>
    public class MainMenuControllerBehaviour : ControllerBehaviour
    {
        protected UISelectableElement m_StartButton { get; private set; }

        public MainMenuControllerBehaviour()
        {
        }

        public void Init(UISelectableElement m_StartButton)
        {
            this.m_StartButton = m_StartButton;
        }
    }
}
