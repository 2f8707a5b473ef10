/*
 * Starts the game from the main menu when the Amazon remote's play button is pressed.
 */
using UINavigation;

namespace ControllerBehaviours
{
    public class AmazonMainMenuControllerBehaviour:MainMenuControllerBehaviour
    {
        private AmazonRemote m_amazonRemote;
        public AmazonMainMenuControllerBehaviour(AmazonRemote m_amazonRemote)
        {
            this.m_amazonRemote = m_amazonRemote;
        }

        public override void Update()
        {

			if (m_amazonRemote.GetPlayButtonDown ())
			{  
                // Goes through the start button when it is active and enabled, so its own
                // activation runs. Otherwise it calls the UI manager's press-start handler
                // directly.
                if (m_StartButton.isActiveAndEnabled)
                {
                    m_StartButton.OnActivateElement ();
                }
                else
                {
                    GameManager.instance.uiManager.OnPressStart();
                }

			}

        }
    }
}
