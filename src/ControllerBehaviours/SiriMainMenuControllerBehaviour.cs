/*
 * Starts the game from the main menu when the Siri remote's play/pause button is pressed.
 */
using UINavigation;

namespace ControllerBehaviours
{
    public class SiriMainMenuControllerBehaviour:MainMenuControllerBehaviour
    {
        private SiriRemote m_siriRemote;
        public SiriMainMenuControllerBehaviour(SiriRemote m_siriRemote)
        {
            this.m_siriRemote = m_siriRemote;
        }

        public override void Update()
        {

            if (m_siriRemote.GetPlayPauseButtonDown())
            {
                // Goes through the start button when it is active and enabled. Otherwise it calls
                // the UI manager's press-start handler directly.
                if (m_StartButton.isActiveAndEnabled)
                {
                    m_StartButton.OnActivateElement();
                }
                else
                {
                    GameManager.instance.uiManager.OnPressStart();
                }

            }
        }
    }
}
