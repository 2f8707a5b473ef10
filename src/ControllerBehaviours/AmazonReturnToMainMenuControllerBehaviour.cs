/*
 * Handles back navigation on screens that return to the main menu with the Amazon remote. Back or
 * X activates the back button, and the menu button jumps straight to the main menu state.
 */
using UnityEngine;
using UINavigation;

namespace ControllerBehaviours
{
    public class AmazonReturnToMainMenuControllerBehaviour : ReturnToMainMenuControllerBehaviour
    {
        private AmazonRemote m_AmazonRemote;

        public AmazonReturnToMainMenuControllerBehaviour(AmazonRemote m_AmazonRemote)
        {
            this.m_AmazonRemote = m_AmazonRemote;
        }

        public override void Update()
        {
            if (m_AmazonRemote.GetBackButtonDown() || m_AmazonRemote.GetXButtonDown())
            {
                // Presses are ignored while the back button is hidden or disabled.
                if (m_BackButton.isActiveAndEnabled)
                {
                    m_BackButton.OnActivateElement();
                }
            }

            // The jump to the main menu happens only while the game manager's bluetooth reports a
            // connection.
            if(m_AmazonRemote.GetMenuButtonDown() && GameManager.instance.bluetooth.connected)
            {
                GameManager.instance.SetState(GameManager.State.MainMenu);
            }
        }

    }
}
