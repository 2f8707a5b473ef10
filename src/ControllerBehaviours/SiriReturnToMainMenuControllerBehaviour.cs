/*
 * On the Siri remote, the menu button acts as back by activating the back button of a screen that
 * returns to the main menu.
 */
using UnityEngine;
using UINavigation;

namespace ControllerBehaviours
{
    public class SiriReturnToMainMenuControllerBehaviour : ReturnToMainMenuControllerBehaviour
    {
        private SiriRemote m_SiriRemote;

        public SiriReturnToMainMenuControllerBehaviour(SiriRemote m_SiriRemote)
        {
            this.m_SiriRemote = m_SiriRemote;
        }


        public override void Update()
        {
            if (m_SiriRemote.GetMenuButtonDown())
            {
                // The press is ignored while the back button is hidden or disabled.
                if (m_BackButton.isActiveAndEnabled)
                {
                    m_BackButton.OnActivateElement();
                }
            }
        }
    }
}
