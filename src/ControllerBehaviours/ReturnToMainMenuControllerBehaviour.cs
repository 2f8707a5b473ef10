using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
    /// <summary>
    /// Base controller handling for screens with a back button, holding the button given to Init.
    /// </summary>
    public class ReturnToMainMenuControllerBehaviour : ControllerBehaviour
    {
        protected UISelectableElement m_BackButton { get; private set; }

        public ReturnToMainMenuControllerBehaviour()
        {
        }

        public void Init(UISelectableElement m_BackButton)
        {
            this.m_BackButton = m_BackButton;
        }
    }
}
